/*
 * Conditional that succeeds only when the character's Vignette ability can start and already
 * targets the vignette held in the shared variable.
 */
using UnityEngine;

using Opsive.ThirdPersonController;
using ProjectX.Abilities;

using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
	[TaskDescription("Checks to see whether or not this AI is already close enough to the desired Vignette to use it.")]
	[TaskCategory("ProjectX/Interactions")]
	public class CanUseVignette : Conditional
	{
		[TooltipAttribute("The vignette we want to try to use.")]
		public SharedVignetteInteractable vignetteToUse;

		public bool debug;
	
		public override TaskStatus OnUpdate()
		{
			if(vignetteToUse == null || vignetteToUse.Value == null)
			{
				return TaskStatus.Failure;
			}
			
			// The Vignette component is looked up on every update, and if it is absent the task
			// fails.
			Vignette vignette = Utility.GetComponentForType<Vignette>(gameObject);

			if(vignette != null && vignette.CanStartAbility () && vignette.TargetVignette == vignetteToUse.Value)
			{
				// The target is named by its parent object's name.
				if(debug) Debug.LogFormat(gameObject, "{0} is close enough to use {1}.", gameObject.name, vignette.TargetVignette.transform.parent.name);

				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}
	}
}
