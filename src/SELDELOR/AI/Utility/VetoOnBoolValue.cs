using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Vetos this action if the supplied bool value matches condition [true | false].
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if the supplied bool value matches condition [true | false].")]
    public class VetoOnBoolValue : VetoUtilityAction
    {
        [Tooltip("The bool to compare to true or false. If condition is met, this task will veto this behaviour.")]
        public SharedBool boolToCheck;
        public bool vetoIfTrue = true;

        public VetoOnBoolValue() : base() { }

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
            // Clears the veto flag before this evaluation.
            base.GetUtility();

            // Only a bound shared variable is checked, so an unbound one never vetoes.
            if (boolToCheck.IsShared) {

                // vetoIfTrue picks which value vetoes: true by default, false when cleared.
                if (vetoIfTrue) {
                    if (boolToCheck.Value) {
                        veto = true;
                    }
                }
                else if (!vetoIfTrue) {
                    if (!boolToCheck.Value) {
                        veto = true;
                    }
                }
            }

            return 0f;
        }
    }
}
