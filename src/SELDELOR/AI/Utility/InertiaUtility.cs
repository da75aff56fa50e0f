namespace SELDELOR.AI.Utility
{
    using BehaviorDesigner.Runtime.Tasks;

    /// <summary>
    /// A simple Action used to add inertia to a task once it begins running, making the AI less likely to immediately switch to a different task.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("A simple Action used to add inertia to a task once it begins running, making the AI less likely to immediately switch to a different task.")]
    public class InertiaUtility : UtilityHelperAction
    {
        public float inertiaValue;

        public InertiaUtility() : base() { }

        /// <summary>
        /// Adds inertiaValue only while the parent CalculateUtility is running, and 0 without a
        /// registered parent. The value is not clamped here, only in the parent's total.
        /// </summary>
        public override float GetUtility()
        {
            if (parentTask != null) {
                if (parentTask.Running) {
                    return inertiaValue;
                }
            }

            return 0;
        }
    }
}
