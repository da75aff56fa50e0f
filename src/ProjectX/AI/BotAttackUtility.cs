/*
 * Scores attacking the quarry as 1 when the shared ArmQuarryAttack flag is set and 0 otherwise,
 * then passes that raw score through the inherited curve mapping. GetUtility returns 0 directly
 * when Disabled; otherwise GetMyUtilityAsFloat recomputes the raw score and caches it in
 * _currentUtility, and the private overload clamps it and calls GetUtilityFromCurve.
 */
using SELDELOR.AI.Utility;
using ProjectX.CoreGameLoop;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectX.Player;
using ProjectX.Weapons;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    /// <summary>
    /// A way to score whether a bot's quarry can be attacked.
    /// </summary>
    [TaskDescription("Used to periodically (within limits) determine utility value for attacking a target / quarry.")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskCategory("EMS/Utility")]
    public class BotAttackUtility: UtilityAction
    {
        [Tooltip("Is attacking quarry OK? Post-seek quarry behaviour.")]
        public SharedBool ArmQuarryAttack;

        private float _currentUtility;

        /// <summary>
        /// Holds the last raw 0 or 1 score, not the curve output.
        /// </summary>
        public float CurrentUtility
        {
            get { return _currentUtility; }
        }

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
            base.GetUtility();

            // Negative inputs are clamped to 0 before the curve lookup.
            value = value < 0f ? 0f : value;

            return GetUtilityFromCurve(value);
        }

        private float GetMyUtilityAsFloat()
        {   
            _currentUtility = ArmQuarryAttack.Value ? 1 : 0;
            return _currentUtility;
        }
    }
}
