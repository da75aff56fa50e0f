namespace SELDELOR.AI.Utility
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskDescription("Vetos this action if the supplied Vector3 is (0, 0, 0).")]
    public class VetoIfZero_Vector3 : VetoUtilityAction
    {
        [BehaviorDesigner.Runtime.Tasks.RequiredField()]
        public BehaviorDesigner.Runtime.SharedVector3 vectorToCheck;

        public VetoIfZero_Vector3() : base() { }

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
            base.GetUtility();

            // Each component is compared exactly with 0, so a vector with any non-zero component,
            // however tiny, does not veto.
            if (vectorToCheck.Value.x == 0) {
                if (vectorToCheck.Value.y == 0) {
                    if (vectorToCheck.Value.z == 0) {

                        veto = true;
                    }
                }
            }

            return 0;
        }
    }
}
