using BehaviorDesigner.Runtime;

namespace SELDELOR.AI.Utility 
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class GetUtility_Int : UtilityAction
    {
        [BehaviorDesigner.Runtime.Tasks.RequiredField()]
        public SharedInt intToEvaluate;

        public GetUtility_Int() : base() { }

        public override float GetUtility()
        {
            base.GetUtility();

            if (intToEvaluate == null) {
                return 0f;
            }

            // The int is widened to float and fed to the curve unscaled. With the default curve,
            // only 0 and 1 land on its keys.
            return GetUtilityFromCurve(intToEvaluate.Value);
        }
    }
}
