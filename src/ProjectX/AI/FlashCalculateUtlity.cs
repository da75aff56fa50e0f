/*
 * Utility node that starts the character's flash ability once the summed utility of its children
 * reaches TriggerFlashValue. Each child execution re-evaluates utility, and a veto forces
 * minUtility. The XFlash ability is found on the first trigger, cached, and started on the server
 * only when it is not already active.
 */
using UnityEngine;

using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using SELDELOR.AI.Utility;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Math = BehaviorDesigner.Runtime.Tasks.Movement.Math;
using ProjectX.Abilities;

namespace ProjectX.AI
{
    [TaskDescription("Used to periodically (within limits) determine whether or not to use flash ability according to utility values based on various environmental conditions.")]
    [TaskCategory("EMS/Utility")]
	public class FlashCalculateUtlity : CalculateUtility
	{
		/// <summary>
		/// Compared with the clamped utility using &gt;=, so a maxUtility below this value prevents
		/// triggering.
		/// </summary>
		[TooltipAttribute("Utility value that triggers diguise")]
		public int TriggerFlashValue = 100;

		private CharacterAbilities charAbilities;
		private Ability ability;
		 
		public override void OnAwake()
		{
			base.OnAwake();

			transform = gameObject.transform;
		}

		public override void OnChildExecuted(TaskStatus childStatus)
		{			
			float utility = GetUtility();
			if(utility >= TriggerFlashValue)
			{
				StartFlashAbility();
			}
        }

		public override float GetUtility()
		{
			if (Disabled)
			{
				return minUtility;
			}

			float util = 0.0f;
			bool vetoed = false;

			// Summing stops at the first vetoing child; its utility is already added, but the veto
			// discards the total.
			for (int i = 0; i < children.Count; ++i)
			{
				util += children[i].GetUtility();

				VetoUtilityAction vetoAction = children[i] as VetoUtilityAction;

				if (vetoAction != null)
				{
					if (vetoAction.HasVetod())
					{
						vetoed = true;
						break;
					}
				}
			}

			if (vetoed)
			{
				debug_forceMaxUtility = false;
				util = minUtility;
			}
			else
			{
				util = Mathf.Clamp(util, minUtility, maxUtility);
			}

			_INFO_currentUtility = util;

			return util;
		}

		public override void OnReset()
		{
			base.OnReset();
		}

		private void StartFlashAbility()
		{
			if (ability == null)
			{
				// On failure the error is logged and nothing is cached, so each later trigger
				// searches again.
				charAbilities = gameObject.GetComponentInParent<CharacterAbilities> ();
				if(charAbilities == null)
				{
					Debug.LogErrorFormat (gameObject, "RunCharacterAbilityForDuration::ToggleAbility - {0} has no CharacterAbilities component. Cannot toggle {1}.", gameObject.name, "XDisguise");
					return;
				}

				// Only the first XFlash component is used; if none is found the ability stays
				// uncached.
				XFlash[] abilities = charAbilities.GetComponents<XFlash> ();
				if (abilities == null || abilities.Length == 0) {
					return;
				}

				ability = abilities [0];

				if (ability == null) {
					return;
				}
			}

			// While the ability is active, no new start request is sent.
			if (ability.IsActive)
			{
				return;
			}

			charAbilities.ServerTryStartAbility(ability, false);
		}
	}
}
