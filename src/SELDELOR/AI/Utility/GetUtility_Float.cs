using BehaviorDesigner.Runtime;

namespace SELDELOR.AI.Utility 
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class GetUtility_Float : UtilityAction
    {
        public SharedFloat floatToEvaluate;

        public GetUtility_Float() : base() { }

        public override float GetUtility()
        {
            base.GetUtility();

            if (floatToEvaluate == null) {
                return 0f;
            }

            // The raw value reaches the curve unscaled, and the default curve's keys span only 0
            // to 1.
            return GetUtilityFromCurve(floatToEvaluate.Value);
        }
    }
}
