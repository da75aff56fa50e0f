using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;

namespace ProjectX.AI
{
    /// <summary>
    /// Runs the child only when the conditional succeeds; when it fails, this node reports success
    /// so the surrounding sequence keeps going.
    /// </summary>
    [TaskIcon("{SkinColor}ConditionalEvaluatorIcon.png")]
    [TaskDescription("Evaluates the specified conditional task. If the conditional task returns success then the child task is run and the child status is returned. If the conditional task does not return success then the child task is not run and a ***success*** status is immediately returned.")]
    public class ConditionalEvaluatorSuccess : ConditionalEvaluator
    {
        /// <summary>
        /// If the conditional task failed, return success.
        /// </summary>
        public override TaskStatus OverrideStatus()
        {
            return TaskStatus.Success;
        }

        /// <summary>
        /// If the conditional task failed then override the status. Do nothing by default.
        /// </summary>
        /// <param name="status">The current status of the task.</param>
        /// <returns>The new status of the conditional evaluator task.</returns>
        public override TaskStatus OverrideStatus(TaskStatus status)
        {
            // Only a failed conditional is turned into success. Otherwise the child's status
            // passes through unchanged.
            if (conditionalTaskFailed) {
                return TaskStatus.Success;
            }

            return status;
        }
    }
}
