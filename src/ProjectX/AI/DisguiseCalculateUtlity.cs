/*
 * Utility node that starts the character's disguise ability once the summed utility of its
 * children reaches TriggerDisguiseValue. Each time a child runs, utility is re-evaluated. The
 * ability is found on the first trigger and then cached, and a start is requested on the server
 * only while it is not already active.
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
	[TaskDescription("Used to periodically (within limits) determine whether or not to use disguise ability according to utility values based on various environmental conditions.")]
	[TaskCategory("EMS/Utility")]
	public class DisguiseCalculateUtlity : CalculateUtility
	{
		/// <summary>
		/// Compared with the clamped utility using &gt;=, so with the default of 100 a maxUtility
		/// below 100 means the disguise never triggers.
		/// </summary>
		[TooltipAttribute("Utility value that triggers diguise")]
		public int TriggerDisguiseValue = 100;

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
			if(utility >= TriggerDisguiseValue)
			{
				StartDisguiseAbility();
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

			for (int i = 0; i < children.Count; ++i)
			{
				util += children[i].GetUtility();

				// A vetoing child ends the loop, so later children are not scored.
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

		private void StartDisguiseAbility()
		{
			if (ability == null)
			{
				// The search covers this object and its parents; on failure nothing is cached, so
				// the lookup repeats on the next trigger.
				charAbilities = gameObject.GetComponentInParent<CharacterAbilities> ();
				if(charAbilities == null)
				{
					Debug.LogErrorFormat (gameObject, "RunCharacterAbilityForDuration::ToggleAbility - {0} has no CharacterAbilities component. Cannot toggle {1}.", gameObject.name, "XDisguise");
					return;
				}

				// Only the first XDisguise component on the abilities object is used; if none is
				// found the ability stays uncached.
				XDisguise[] abilities = charAbilities.GetComponents<XDisguise> ();
				if (abilities == null || abilities.Length == 0) {
					return;
				}

				ability = abilities [0];

				if (ability == null) {
					return;
				}
			}

			// While the ability is active, repeated triggers send no further start requests.
			if (ability.IsActive)
			{
				return;
			}

			charAbilities.ServerTryStartAbility(ability, false);
		}
	}
}
