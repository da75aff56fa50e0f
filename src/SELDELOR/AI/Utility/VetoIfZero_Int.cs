using BehaviorDesigner.Runtime.Tasks;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Vetos this action if the supplied integer is 0.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if the supplied integer is 0.")]
    public class VetoIfZero_Int : VetoUtilityAction
    {
        [BehaviorDesigner.Runtime.Tasks.RequiredField()]
        public BehaviorDesigner.Runtime.SharedInt valueToCheck;

        public VetoIfZero_Int() : base() { }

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

            // Only an exact 0 vetoes, and negative values do not.
            if (valueToCheck.Value == 0) {
                veto = true;
            }

            return 0;
        }
    }
}
