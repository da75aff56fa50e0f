/*
 * Utility action that scores choosing a vignette from a fixed raw value of 0.5, which is mapped
 * through the base class's utility curve; a disabled action scores 0.
 */
using UnityEngine;

using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using SELDELOR.AI.Utility;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using ProjectX.Abilities;
using ProjectX.Characters;

namespace ProjectX.AI
{
	[TaskCategory("EMS/Utility")]
	[TaskDescription("Used to periodically (within limits) determine utility value for choosing / seeking a vignette.")]
	public class BotVignetteUtility : UtilityAction
	{
		private float _currentUtility;

		public float CurrentUtility { get { return _currentUtility; } }

		public override void OnAwake()
		{
			base.OnAwake();
		}

		public override float GetUtility()
		{
			if (Disabled)
			{
				return 0f;
			}

			return GetUtility(GetMyUtilityAsFloat());
		}

		private float GetUtility(float value)
		{
			// The base result is discarded here; only the curve lookup below is returned.
			base.GetUtility();

			// Negative inputs are clamped to 0 before the curve lookup, which the fixed 0.5 never
			// reaches.
			if(value < 0)
			{
				value = 0;
			}

			return GetUtilityFromCurve(value);
		}

		private float GetMyUtilityAsFloat()
		{
			_currentUtility = 0.5f;
			
			return _currentUtility;
		}
	}
}
