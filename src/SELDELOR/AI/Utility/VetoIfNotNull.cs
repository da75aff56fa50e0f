using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Vetos this action if the supplied GameObject is not null.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if the supplied GameObject is not null.")]
    public class VetoIfNotNull : VetoUtilityAction
    {
        [Tooltip("The GameObject to compare to null. If it is not null this task will veto this behaviour.")]
        public SharedGameObject objectToNullCheck;

        public VetoIfNotNull() : base(){}

        public override void OnAwake()
        {
            base.OnAwake();

            // Forced on so the veto always reaches the parent, whatever the inspector says.
            if (!canVeto) {
                canVeto = true;
            }
        }

        public override float GetUtility()
        {
            base.GetUtility();

            // Only a variable bound to a shared value is checked, so an unbound field never
            // vetoes. The flag was already cleared by base.GetUtility.
            if (objectToNullCheck.IsShared) {
                if (objectToNullCheck.Value != null) {
                    veto = true;
                }
            }

            return 0f;
        }
    }
}
