using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility 
{
    /// <summary>
    /// Used to periodically (within limits) determine utility value for provided value clamped within zero to specified 'max' range.
    /// </summary>
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskDescription("Used to periodically (within limits) determine utility value for provided value clamped within zero to specified 'max' range.")]
    public class ClampNormaliseUtility : UtilityAction
    {
        [Tooltip("Set the max value in range.")]
        public SharedFloat ClampToMax;
        [Tooltip("Set the value we wish to test within the specified range.")]
        public SharedFloat ValueToTest;

        /// <summary>
        /// Holds the normalised 0 to 1 input, not the curve result that GetUtility returns.
        /// </summary>
        float currentUtility = 0;
        public float CurrentUtility {
            get {
                return currentUtility;
            }
        }

        public ClampNormaliseUtility() : base() { }

        public override void OnStart()
        {
            currentUtility = 0;
            
        }
        public override void OnReset()
        {
            ClampToMax = null;
            ValueToTest = 0;
            
            currentUtility = 0;
        }

        public override float GetUtility()
        {
            if (Disabled) {
                return 0;
            }

           
            return GetUtility(GetMyUtilityAsFloat());
        }

        private float GetUtility(float value)
        {
            // Clears the veto flag before the curve is read.
            base.GetUtility();
            
            if (value < 0) {
                value = 0;
            }

            return GetUtilityFromCurve(value);
        }

        private float GetMyUtilityAsFloat()
        {
            currentUtility = 0;

            // An unbound value yields 0, which the curve then maps.
            if (ValueToTest == null || ClampToMax == null || ClampToMax.Value == 0) {

                return currentUtility;
            }
            else
            {

                // Example: ValueToTest 150 with ClampToMax 100 clamps to 100 and gives 1.
                // ValueToTest 30 with ClampToMax 60 gives 0.5.
                float ValueClamped = UnityEngine.Mathf.Clamp(ValueToTest.Value, 0, ClampToMax.Value);

                currentUtility = ValueClamped / ClampToMax.Value ;

                return currentUtility;
            }
        }

     
    }
}
