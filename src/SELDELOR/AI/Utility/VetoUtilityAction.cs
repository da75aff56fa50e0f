using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Base for tasks that can veto the parent CalculateUtility. A veto counts only while canVeto
    /// is set.
    /// </summary>
    public abstract class VetoUtilityAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        [Tooltip("Whether or not this Action can trigger a veto on its parent CalculateUtility Action.")]
        public bool canVeto;

        protected bool veto;

        protected VetoUtilityAction() : base() { }

        public override float GetUtility()
        {
            // Subclasses call this first to clear the previous evaluation's veto.
            veto = false;

            return 0;
        }

        public bool HasVetod()
        {
            if (canVeto) {
                if (veto) return true;
            }

            return false;
        }

        public override TaskStatus OnUpdate()
        {
            if (canVeto) {
                if (veto) {
                    // Failure stops the enclosing Sequence at this child.
                    return TaskStatus.Failure;
                }
            }

            return TaskStatus.Success;
        }
    }
}
