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
    /// Used to periodically (within limits) determine utility value for proximity to bot's exposed hunter(s) or quarry.
    /// </summary>
    [TaskDescription("Used to periodically (within limits) determine utility value for proximity to bot's exposed hunter(s) or quarry.")]
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class BotHunterUtility : UtilityAction
    {
        [Tooltip("Hunter's gameobject.")]
        public SharedGameObject ExposedHunterGO;
        [Tooltip("Check if bot's pre-attack has been armed -> break")]
        public SharedBool ArmPreQuarryAttack = null;
        [Tooltip("Check if bot's attack has been armed - break")]
        public SharedBool ArmQuarryAttack = null;
        [Tooltip("Allow for use with quarry - ignores valid test.")]
        public bool CheckQuarryInsteadOfHunter = false;
        /// <summary>
        /// These are read without null checks when CheckQuarryInsteadOfHunter is set, so both must
        /// be assigned in that mode.
        /// </summary>
        [Tooltip("Check quarry is valid.")]
        public SharedBool IsQuarryValid = null;
        [Tooltip("Random possibility of choosing to avoid hunter based on hunter-utility.")]
        public SharedBool IsQuarryExposed = null;
        [Tooltip("Suspected quarry's gameobject.")]
        public SharedGameObject QuarryGO = null;
        [Tooltip("Random possibility of choosing to avoid hunter based on hunter-utility.")]
        public SharedBool OutAvoidingHunter = null;

        [Tooltip("Maximum range hunter needs to be within.")]
        public float MaxProximity = 15.0f;
        [Tooltip("Minimum range where hunter utility is 100%.")]
        public float MinProximity = 5.0f;
                
        private float currentUtility = 0.0f;
        private float maxHunterProximity = 0.0f;
        private float minHunterProximity = 0.0f;
        private float range = 0.0f;
        public float CurrentUtility
        {
            get { return currentUtility; }
        }

        
        /// <summary>
        /// Unlike OnReset in the other tasks, this restores the proximity defaults instead of
        /// zeroing them, so range stays non-zero after Init.
        /// </summary>
        public override void OnReset()
        {
            ExposedHunterGO = null;
            ArmPreQuarryAttack = null;
            ArmQuarryAttack = null;
            OutAvoidingHunter = null;
            QuarryGO = null;
            IsQuarryValid = null;
            IsQuarryExposed = null;
            CheckQuarryInsteadOfHunter = false;
            MaxProximity = 15f;
            MinProximity = 5f;

        }
        /// <summary>
        /// Set internals.
        /// </summary>
        public override void OnStart()
        {
            Init();
        }



        /// <summary>
        /// Get utility on relative distance of hunter or quarry to this bot.
        /// </summary>
        public override float GetUtility()
        {
            // This task has no Disabled check and is scored even when disabled.
            currentUtility = GetUtility(GetMyUtilityAsFloat());
            return currentUtility;
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        void Init()
        {
            minHunterProximity = Mathf.Max(0f, MinProximity);
            // This forces the band to be at least 2 wide. With Min 5 and Max 4, max becomes 7 and
            // range becomes 2, so range cannot be zero after Init.
            maxHunterProximity = Mathf.Max(minHunterProximity + 2f, MaxProximity);
            range = maxHunterProximity - minHunterProximity;
            if (OutAvoidingHunter != null)
            {
                OutAvoidingHunter.Value = false;
            }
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
        /// Returns value [0.0, 1.0] of hunter or quarry proximity, zero if there is none to check.
        /// </summary>
        /// <returns></returns>
        float GetMyUtilityAsFloat()
        {
            //check hunter target stuff
            return NormaliseExposure();
        }

        /// <summary>
        /// Normalise exposure value to fit within delegate utility check
        /// </summary>
        /// <returns></returns>
        float NormaliseExposure()
        {
            //check range values are valid   
            if (range == 0f)
            {
                // Range is still zero only if Init has not run yet. This recomputes it and scores
                // 0 for this one tick.
                Init();
                return 0f;
            }
            //grab a new distance value from whichever hunter we've been a sked to check
            float DistanceToHunter = 0.0f;
            //check hunting instead of being hunted
            if (CheckQuarryInsteadOfHunter)
            {
                //check quarry valid
                if (QuarryGO == null || QuarryGO.Value == null)
                {
                    return 0f;
                }
                //check quarry is flagged valid
                if (!IsQuarryValid.Value)
                {
                    return 0f;
                }
                //check if exposed quarry
                if (!IsQuarryExposed.Value)
                {
                    return 0f;
                }
                //grab distance quarry to bot magnitude value
                DistanceToHunter = Vector3.Magnitude(QuarryGO.Value.transform.position - transform.position);
            }
            else
            {
                //check hunter already targeted, no point changing course, or we're already set to stop chasing which means attacking
                if (ExposedHunterGO == null || ExposedHunterGO.Value == null)
                {
                    return 0f;
                }
                //check other variables
                if (ArmPreQuarryAttack != null && ArmPreQuarryAttack.Value || ArmQuarryAttack != null && ArmQuarryAttack.Value)
                {
                    return 0f;
                }
                //grab distance hunter to bot magnitude value
                DistanceToHunter = Vector3.Magnitude(ExposedHunterGO.Value.transform.position - transform.position);
            }
            //if hunter within min proximity value, return a secure max utility value
            if (DistanceToHunter <= minHunterProximity)
            {
                // At or inside the minimum distance the raw value is 1, and just outside it the
                // value starts near 1 and falls with distance.
                return 1.0f;
            }
            //else we have to check if outside the max proximity value
            //...clamp to within range
            float currentDistanceToRange = Mathf.Clamp(DistanceToHunter - minHunterProximity, 0.0f, range);
            //..normalise
            float normalised = 1.0f - Mathf.Clamp01(currentDistanceToRange / range);

            //randomly choose to avoid the hunter based on the normalised value
            if (!CheckQuarryInsteadOfHunter && OutAvoidingHunter != null)
            {
                // The chance is about the normalised value, so a closer hunter is more likely to
                // set avoidance. Range(0, 100) returns whole numbers from 0 to 99, so 0.5 gives
                // about 50%.
                OutAvoidingHunter.Value = UnityEngine.Random.Range(0, 100) < (normalised * 100);
            }
            //grab the value match for the difference
            return normalised;
        }
    }
}
