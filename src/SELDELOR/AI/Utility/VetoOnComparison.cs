using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using static BehaviorDesigner.Runtime.Tasks.Basic.Math.FloatComparison;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Raises a veto when the selected comparison holds for any enabled pair. With no pair enabled,
    /// it never vetoes.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if the comparison fails.")]
    public class VetoOnComparison : VetoUtilityAction
    {
        // bools

        public bool compareBools = false;

        public SharedBool bool1;
        public SharedBool bool2;
        
        // ints

        public bool compareInts = false;

        public SharedInt int1;
        public SharedInt int2;

        // float

        public bool compareFloats = false;
        
        public SharedFloat float1;
        public SharedFloat float2;

        // comparison

        public Operation comparisonType = Operation.EqualTo;


        public VetoOnComparison() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            // Forced on regardless of the inspector value.
            if (!canVeto) {
                canVeto = true;
            }
        }

        public override float GetUtility()
        {
            // Clears the veto flag so an earlier result does not linger.
            base.GetUtility();

            switch (comparisonType) {

                case Operation.EqualTo:

                    // Enabled pairs are combined with OR, so ints 3 and 3 veto even if the floats
                    // differ. Float equality is exact.
                    if ((compareBools && bool1.Value == bool2.Value)
                        || (compareInts && int1.Value == int2.Value)
                        || (compareFloats && float1.Value == float2.Value)) {

                        veto = true;
                    }
                    break;
                
                case Operation.NotEqualTo:
                    if ((compareBools && bool1.Value != bool2.Value)
                        || (compareInts && int1.Value != int2.Value)
                        || (compareFloats && float1.Value != float2.Value)) {

                        veto = true;
                    }
                    break;

                case Operation.GreaterThan:
                    // Bools have no ordering. Ordered operations log once and turn compareBools
                    // off for good, leaving only ints and floats.
                    if (compareBools) {
                        Debug.LogFormat("Cannot perform a > comparison on bools!");
                        compareBools = false;
                    }
                    if ((compareInts && int1.Value > int2.Value)
                        || (compareFloats && float1.Value > float2.Value)) {

                        veto = true;
                    }
                    break;

                case Operation.GreaterThanOrEqualTo:
                    if (compareBools) {
                        Debug.LogFormat("Cannot perform a >= comparison on bools!");
                        compareBools = false;
                    }
                    if ((compareInts && int1.Value >= int2.Value)
                        || (compareFloats && float1.Value >= float2.Value)) {

                        veto = true;
                    }
                    break;

                case Operation.LessThan:
                    if (compareBools) {
                        Debug.LogFormat("Cannot perform a < comparison on bools!");
                        compareBools = false;
                    }
                    // Example: with compareInts on, int1 3 and int2 5 veto under LessThan.
                    if ((compareInts && int1.Value < int2.Value)
                        || (compareFloats && float1.Value < float2.Value)) {

                        veto = true;
                    }
                    break;

                case Operation.LessThanOrEqualTo:
                    if (compareBools) {
                        Debug.LogFormat("Cannot perform a <= comparison on bools!");
                        compareBools = false;
                    }
                    if ((compareInts && int1.Value <= int2.Value)
                        || (compareFloats && float1.Value <= float2.Value)) {

                        veto = true;
                    }
                    break;
            }

            return 0f;
        }
    }
}
