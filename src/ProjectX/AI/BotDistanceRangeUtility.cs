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
    /// Used to periodically (within limits) determine utility value for proximity of target within set range (quarry / hunter). !Requires bell-ish shaped graph!
    /// </summary>
    [TaskDescription("Used to periodically (within limits) determine utility value for proximity of target within set range (quarry / hunter). !Requires bell-ish shaped graph!")]
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class BotDistanceRangeUtility : UtilityAction
    {
        [Tooltip("The quarry we want to check if we're in the same sector as.")]
        public SharedGameObject TargetGO;
        [Tooltip("Distances capped above this value. Minimum distance is zero.")]
        public float MaxTargetRange = 85.0f;
        [Tooltip("Inner range: max distance giving max utility.")]
        public float UpperMaxUtilityRange = 30.0f;
        [Tooltip("Inner range: min distance giving max utility.")]
        public float LowerMaxUtilityRange = 12.0f;
        [Tooltip("Graph Inner range: max point giving max utility.")]
        public float UpperGraphMaxRange = 0.6f;
        [Tooltip("Graph Inner range: min point giving max utility.")]
        public float LowerMaxGraphRange = 0.4f;

        private float sqrMaxDistance;
        private float sqrMaxUtilRange;
        private float sqrMinUtilRange;
        private float currentUtility;

        public float CurrentUtility {
            get { return currentUtility; }
        }

        /// <summary>
        /// Component Awake
        /// </summary>
        public override void OnAwake()
        {
            //clamp utility ranges
            UpperMaxUtilityRange = Mathf.Clamp(UpperMaxUtilityRange, 0.0f, MaxTargetRange);
            // Clamping in this order keeps 0 <= Lower <= Upper <= MaxTargetRange, so the inner
            // band is never inverted.
            LowerMaxUtilityRange = Mathf.Clamp(LowerMaxUtilityRange, 0.0f, UpperMaxUtilityRange);
            //pre-cache sqr range distances
            sqrMaxDistance = MaxTargetRange * MaxTargetRange;
            // Squares are cached once here, so the range fields must be set before the task wakes;
            // changing them later has no effect on the distance tests.
            sqrMaxUtilRange = UpperMaxUtilityRange * UpperMaxUtilityRange;
            sqrMinUtilRange = LowerMaxUtilityRange * LowerMaxUtilityRange;
        }
        /// <summary>
        /// Set initial utility value.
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
            // Zeroing the ranges here only matters if OnAwake runs again afterwards, since the
            // cached squares keep their old values.
            TargetGO = null;
            MaxTargetRange = 0.0f;
            UpperMaxUtilityRange = 0.0f;
            LowerMaxUtilityRange = 0.0f;
            currentUtility = 0.0f;
        }

        /// <summary>
        /// Get utility on relative distance of target to this bot within the set ranges.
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
        /// Returns value [0.0, 1.0] placing the target's distance on the graph relative to the inner utility range.
        /// </summary>
        /// <returns></returns>
        float GetMyUtilityAsFloat()
        {
            //prepare default utility value outcome
            currentUtility = 0.5f;
            //check target
            if (TargetGO == null || TargetGO.Value == null) 
            {
                // With no target the score sits at 0.5, which is the middle of the bell rather
                // than its low end.
                return currentUtility;                 
            }
            //Calculate distance: Current game object position and target's position.
            float distance = Vector3.SqrMagnitude(TargetGO.Value.transform.position - transform.position);            
            //clamp checked distance
            distance = Mathf.Clamp(distance, 0.0f, sqrMaxDistance);
            //within the inner range keep the default value, else scale to the graph's lower or upper part
            if (distance >= sqrMinUtilRange && distance <= sqrMaxUtilRange)
            {
                // Inside the inner band the raw value stays at 0.5; the curve must peak between
                // LowerMaxGraphRange and UpperGraphMaxRange for this to score highest.
                return currentUtility;
            }
            else if (distance < sqrMinUtilRange)
            {
                // This is linear in squared distance, not in distance. With Lower 12, a target 6
                // away gives 36/144 = 0.25, times 0.4 = 0.1.
                currentUtility = distance / sqrMinUtilRange;
                currentUtility *= LowerMaxGraphRange;
            }
            else
            {
                
                // If MaxTargetRange equals UpperMaxUtilityRange there is no outer band, and the
                // guard below keeps the value at 0.5.
                float distRange = sqrMaxDistance - sqrMaxUtilRange;
                //test zero div error
                if (distRange <= 0.0f)
                {
                    return currentUtility;
                }
                
                // The outer side is mapped onto UpperGraphMaxRange to 1. With Max 85, Upper 30 and
                // a target 85 away, the result is 0.6 + 1 * 0.4 = 1.0.
                currentUtility = Mathf.Sqrt(distance - sqrMaxUtilRange) / Mathf.Sqrt(distRange);
                currentUtility = UpperGraphMaxRange + currentUtility * (1.0f - UpperGraphMaxRange);
            }

            //return crunched utility value [0.0f, 1.0];
            return currentUtility;
        }
    }
}
