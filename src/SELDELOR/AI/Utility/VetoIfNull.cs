using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Vetos this action if the supplied GameObject is null.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if the supplied GameObject is null.")]
    public class VetoIfNull : VetoUtilityAction
    {
        [Tooltip("The GameObject to compare to null. If it is null this task will veto this behaviour.")]
        public SharedGameObject objectToNullCheck;

        public VetoIfNull() : base(){}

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

            // Unbound variables are skipped, so only a bound shared GameObject that is null
            // vetoes. The flag was already cleared by base.GetUtility.
            if (objectToNullCheck.IsShared) {
                if (objectToNullCheck.Value == null) {
                    veto = true;
                }
            }

            return 0f;
        }
    }
}
