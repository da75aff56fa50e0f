using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility 
{
    [TaskCategory("Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskDescription("Used to periodically (within limits) determine utility value for integer value within specified range. Range max must be > range min.")]
    public class IntInRangeUtility : UtilityAction
    {
        [Tooltip("Int value to check within specified range. Int normalized within range.")]
        public SharedInt ValueToCheck;
        [Tooltip("Min range value. Range normalized to [0, 1]")]
        public int MinRange = 0;
        [Tooltip("MaxRangeValue. Range normalized to [0, 1]")]
        public int MaxRange = 999;

        private float currentUtility = 0;
        public float CurrentUtility {
            get {
                return currentUtility;
            }
        }

        public IntInRangeUtility() : base() { }
        
        public override void OnReset()
        {
            ValueToCheck = null;
            MinRange = 0;
            MaxRange = 999;
            currentUtility = 0;
        }

        public override float GetUtility()
        {
            if (Disabled) {
                return 0;
            }

            // Stores the curve result, so CurrentUtility reports the score itself.
            currentUtility = GetUtility(GetMyUtilityAsFloat());

            return currentUtility;
        }

        private float GetUtility(float value)
        {
            base.GetUtility();

            if (value < 0) {
                value = 0;
            }

            return GetUtilityFromCurve(value);
        }

        private float GetMyUtilityAsFloat()
        {
            return NormalizeIntInRange();
        }

        private float NormalizeIntInRange()
        {
            // Rewrites the serialized MaxRange so the range is never zero or negative. For
            // example, 5 and 5 become 5 and 6.
            if(MaxRange <= MinRange)
                MaxRange = MinRange + 1;

            // An unbound value yields 0.
            if (ValueToCheck == null)
                return 0;

            int valueClamped = UnityEngine.Mathf.Clamp(ValueToCheck.Value, MinRange, MaxRange);

            int range = MaxRange - MinRange;

            // Example with the defaults: 500 gives 500 / 999 ≈ 0.5005. Values below MinRange give
            // 0 and values above MaxRange give 1.
            float normalized = (float)(valueClamped - MinRange) / range;

            return normalized;
        }

     
    }
}
