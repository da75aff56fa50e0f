using UnityEngine;
using System.Collections;

namespace SELDELOR.AI
{
    using UnityEngine;
    using System.Collections;
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;
    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

    /// <summary>
    /// Fails and interrupts its child once the child has run past timeLimit seconds, measured with
    /// Time.time from OnStart.
    /// </summary>
    [TaskIcon("{SkinColor}WaitIcon.png")]
    [TaskDescription("Interrupts its child task if its execution time exceeds the supplied time limit.")]
    public class TimeLimit : Decorator
    {
        [Tooltip("The maximum amount of time any child tasks can spend executing. Set <= 0 for no time limit.")]
        public SharedFloat timeLimit = 10;

        // the time when the child task started executing
        private float taskStartTime;
        // the current execution status of the child task
        private TaskStatus executionStatus;
        // has the time been exceeded?
        private bool timeExceeded;

        public override void OnStart()
        {
            base.OnStart();
            // reset the time exceeded variable on start
            timeExceeded = false;
            // With a limit of zero or less no coroutine starts, so timeExceeded stays false and
            // the child's status passes through unchanged.
            if (timeLimit.Value > 0) {
                // cache the start time if there is a time limit
                taskStartTime = Time.time;
                // start the coroutine that checks the time limit
                StartCoroutine("CheckTimeLimit");
            }
        }

        public override void OnEnd()
        {
            // reset the execution status on end
            executionStatus = TaskStatus.Inactive;
            // This guard must match the one in OnStart. If timeLimit changes while the task runs,
            // the coroutine may not be stopped and could interrupt a later run.
            if (timeLimit.Value > 0) {
                // the child task is no longer running (one way or another) so stop the coroutine
                StopCoroutine("CheckTimeLimit");
            }
        }

        // CanExecute returns true if the child task has never returned a status (Inactive) or returned a Running status
        public override bool CanExecute()
        {
            // After the child returns Success or Failure the decorator stops running it, so the
            // child runs to one result each activation.
            return executionStatus == TaskStatus.Inactive || executionStatus == TaskStatus.Running;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            // cache the execution status on child completion
            executionStatus = childStatus;
        }

        public override TaskStatus OverrideStatus()
        {
            // if the time has been exceeded then return failure
            if (timeExceeded) {
                // Failure overrides whatever status the interrupted child reported.
                return TaskStatus.Failure;
            }
            // Allows the child task to resume running if it returns running
            return executionStatus;
        }

        // Coroutine needs to be IEnumerator so we can yield it
        // Coroutines are kind of cool in the way that they run on the main thread
        // So even though they are not actual threads they can do some pseudo thread stuff
        private IEnumerator CheckTimeLimit()
        {
            // skip checking the time limit until the taskStartTime + timeLimit
            while (Time.time < taskStartTime + timeLimit.Value)
            {
                // Checks once per frame, so the interrupt lands on the first frame at or after the
                // deadline. With a start of 5 and a limit of 10, that is the first frame where
                // Time.time is 15 or more.
                yield return null;
            }
            // The time has been exceeded so interrupt the child task
            timeExceeded = true;
            // Sets the flag before interrupting so OverrideStatus already reports Failure while
            // the interrupt unwinds.
            BehaviorManager.instance.Interrupt(Owner, this);
        }
    }
}
