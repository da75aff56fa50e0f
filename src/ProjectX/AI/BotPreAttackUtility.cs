using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using SELDELOR.AI;
using SELDELOR.AI.Utility;
using BehaviorDesigner.Runtime;
using ProjectX.Player;

namespace ProjectX.AI
{
    /// <summary>
    /// Used to periodically (within limits) determine utility value for option to attack a target / quarry.
    /// </summary>
    [TaskDescription("Used to periodically (within limits) determine utility value for option to attack a target / quarry.")]
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class BotPreAttackUtility : UtilityAction
    {
        [Tooltip("Is pre-attack assessment of quarry OK? Post-seek quarry behaviour.")]
        public SharedBool ArmPreQuarryAttack;


        float currentUtility = 0f;
        public float CurrentUtility
        {
            get { return currentUtility; }
        }
        /// <summary>
        /// Get utility from the pre-attack flag.
        /// </summary>
        public override float GetUtility()
        {                    
            if (Disabled)
            {
                return 0.0f;
            }
            return GetUtility(GetMyUtilityAsFloat());
        }
        /// <summary>
        /// Get utility from set utility value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        float GetUtility(float value)
        {
            base.GetUtility();
            //restrict to legal utility limits.
            if (value < 0.0f) value = 0.0f;
            return GetUtilityFromCurve(value);
        }
        /// <summary>
        /// Check if pre-attack flag has been triggered and return utility
        /// </summary>
        /// <returns></returns>
        float GetMyUtilityAsFloat()
        {
            //check flag has been set that we are pre-attacking
            currentUtility = ArmPreQuarryAttack.Value ? 1.0f : 0.0f;
            //flag as clamped pass value [0.0, 1.0] set as positive utility response
            return currentUtility;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override void OnReset()
        {
            ArmPreQuarryAttack = null;
            currentUtility = 0f;
        }
    }
}
