using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using SELDELOR.AI;
using SELDELOR.AI.Utility;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    /// <summary>
    /// Used to periodically (within limits) determine utility value for seeking a target.
    /// </summary>
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskCategory("EMS/Utility")]
    [TaskDescription("Used to periodically (within limits) determine utility value for seeking a target.")]
    public class BotBoolThenDistanceUtility : UtilityAction
    {
        /// <summary>
        /// This value is also used when the target is missing, not only when the bool is false.
        /// </summary>
        [Tooltip("If the bool check fails, what value should be sent to curve [0.0, 1.0].")]
        public float DefaultCurveValue;
        [Tooltip("If True, runs distance check. If False, returns zero utility")]
        public SharedBool BoolToCheck;
        [Tooltip("The quarry we want to check if we're in the same sector as.")]
        public SharedGameObject TargetGO;        
        [Tooltip("The min / max target range. Utility dependent on curve shape.")]
        public SharedFloat TargetRange;
        [Tooltip("Optional flag toggled TRUE if bool NOT null and < minimum utility range.")]
        public SharedBool OutOptionalFlagState = null;
        [Tooltip("Optional minimum utility range value if bool NOT null. Matches point on curve's x-axis with lowest y-axis value.")]
        public float OptionalMinimumUtilityRange = 0f;
        [Tooltip("Optional assign target to shared gameobject.")]
        public SharedGameObject OutOptionalSetTargetAsGO = null;

        private float sqrMinTargetDistance;
        private float currentUtility = 0.0f;
        public float CurrentUtility
        {
            get { return currentUtility; }
        }

        /// <summary>
        /// Component Awake
        /// </summary>

        public override void OnAwake()
        {
            //pre-cache sqr target distance
            sqrMinTargetDistance = TargetRange.Value * TargetRange.Value;
        }
        /// <summary>
        /// Set initial utility value.
        /// </summary>
        public override void OnStart()
        {
            //set as min utility
            currentUtility = DefaultCurveValue;
        }
        
        /// <summary>
        /// Reset utility values.
        /// </summary>
        public override void OnReset()
        {
            TargetGO = null;
            BoolToCheck = null;
            currentUtility = DefaultCurveValue;
            OutOptionalFlagState = null;
            OptionalMinimumUtilityRange = 0f;
            OutOptionalSetTargetAsGO = null;
        }


        /// <summary>
        /// Get utility on relative distance of target to this bot once the bool check passes.
        /// </summary>
        public override float GetUtility()
        {
            if (Disabled)
            {
                return 0f;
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
            //restrict for minimum.
            if (value < 0.0f) value = 0.0f;
            //check optional path if entered and we had a weak utility
            if (OutOptionalFlagState != null && currentUtility < OptionalMinimumUtilityRange)
            {
                //call return true / has-target-utility
                OutOptionalFlagState.Value = true;
                //assign game object if not nulls aren't passed
                if (OutOptionalSetTargetAsGO != null)
                {
                    // This copies TargetGO.Value even when the bool check failed, so the copy can
                    // be null.
                    OutOptionalSetTargetAsGO.Value = TargetGO.Value;
                }
            }
            //return value
            float posOut = GetUtilityFromCurve(value);         
                
            return posOut;
        }
        /// <summary>
        /// Returns value [0.0, 1.0] of the target's distance relative to the target range, else the default curve value.
        /// </summary>
        /// <returns></returns>
        float GetMyUtilityAsFloat()
        {            
            //prepare bool utility value for outcome
            currentUtility = DefaultCurveValue;
            //check bool state
            if (BoolToCheck == null || BoolToCheck.Value == false)
            {
                return currentUtility;
            }
            //check target
            if (TargetGO == null || TargetGO.Value == null)
            {                
                return currentUtility;
            }
            //Get sqr distance
            float distance = Vector3.SqrMagnitude(TargetGO.Value.transform.position - transform.position);
            //limit distance
            distance = Mathf.Clamp(distance, 0f, sqrMinTargetDistance);
            //distance relative to target distance
            currentUtility = Mathf.Sqrt(distance) / Mathf.Sqrt(sqrMinTargetDistance);
            return currentUtility;
        }
    }
}
