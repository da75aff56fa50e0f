using BehaviorDesigner.Runtime;

namespace SELDELOR.AI.Utility 
{
    /// <summary>
    /// Feeds a shared bool to the curve as 1 or 0. When canVeto is on and the value matches a veto
    /// flag, it vetoes with -100 instead.
    /// </summary>
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class GetUtility_Bool : UtilityAction
    {
        [BehaviorDesigner.Runtime.Tasks.RequiredField()]
        public SharedBool boolToEvaluate;
        public bool vetoIfTrue;
        public bool vetoIfFalse;

        public GetUtility_Bool() : base() { }

        public override float GetUtility()
        {
            base.GetUtility();

            if (boolToEvaluate == null) {
                return 0f;
            }

            if (canVeto) {

                if (vetoIfTrue) {
                    if (boolToEvaluate.Value) {
                        veto = true;
                        return -100f;
                    }
                }

                // With both flags set, every value vetoes.
                if (vetoIfFalse) {
                    if (!boolToEvaluate.Value) {
                        veto = true;
                        return -100f;
                    }
                }
            }

            return GetUtilityFromCurve(boolToEvaluate.Value);
        }
    }
}
