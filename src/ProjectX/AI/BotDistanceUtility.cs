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
    [TaskDescription("Used to periodically (within limits) determine utility value for seeking a target (quarry with sector).")]
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class BotDistanceUtility : UtilityAction
    {
        [Tooltip("The quarry we want to check if we're in the same sector as.")]
        public SharedGameObject TargetGO;
        /// <summary>
        /// The squared value is cached in OnAwake, so this must be set before the task wakes. A
        /// value of zero makes the division below 0/0 (NaN).
        /// </summary>
        public float MaxTargetRange = 85.0f;

        private float sqrMaxDistance;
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
            sqrMaxDistance = MaxTargetRange * MaxTargetRange;
        }

        /// <summary>
        /// Set initial utility value as zero [0.0f].
        /// </summary>
        public override void OnStart()
        {
            //set as min utility
            currentUtility = 0.0f;
        }

        /// <summary>
        /// Reset utility values.
        /// </summary>
        public override void OnReset()
        {
            TargetGO = null;
            currentUtility = 0.0f;
        }
        
        /// <summary>
        /// Get utility on relative distance of target to this bot within the max target range.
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
            //restrict for minimum.
            if (value < 0.0f) value = 0.0f;

            return GetUtilityFromCurve(value);
        }


        /// <summary>
        /// Returns value [0.0, 1.0] of the target's distance relative to the max target range, zero if no target.
        /// </summary>
        /// <returns></returns>
        float GetMyUtilityAsFloat()
        {
            //prepare default invalid utility value outcome
            currentUtility = 0.0f;
            //check target
            if (TargetGO == null || TargetGO.Value == null)
            {
                // With no target the raw value is 0, the same as a target standing on the bot.
                return currentUtility;
            }
            //Calculate squared distance: Current game object position and target's position.
            float distance = Vector3.SqrMagnitude( TargetGO.Value.transform.position - transform.position );            
            //clamp checked distance
            distance = Mathf.Clamp(distance, 0.0f, sqrMaxDistance);
            //distance relative to max target distance
            currentUtility = Mathf.Sqrt(distance) / Mathf.Sqrt( sqrMaxDistance );
            //return crunched utility value [0.0f, 1.0];
            return currentUtility;
        }
    }
}
