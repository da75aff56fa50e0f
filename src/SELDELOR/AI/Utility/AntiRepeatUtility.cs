using BehaviorDesigner.Runtime.Tasks;
using System.Collections;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// The AntiRepeatUtility is used to prevent a Utility from becoming the highest priority again for a period of time after it has run.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("The AntiRepeatUtility is used to prevent a Utility from becoming the highest priority again for a period of time after it has run.")]
    public class AntiRepeatUtility : UtilityHelperAction
    {
        [Tooltip("How much time (in seconds) needs to pass before this task can be re-run.")]
        public float minTimeBetweenRepeats = 20f;

        /// <summary>
        /// Time the parent last stopped running. 0 means it has not finished a run yet, so no veto
        /// applies.
        /// </summary>
        private float lastRunTime;

        private bool wasRunning;

        public AntiRepeatUtility() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            StartCoroutine(CheckParentTask());
        }

        public override float GetUtility()
        {
            veto = false;

            // Only vetoes when canVeto is set. Example: a run that ended at 50 s with a 20 s
            // minimum is vetoed until 70 s.
            if (canVeto && lastRunTime != 0) {

                if (UnityEngine.Time.timeSinceLevelLoad < lastRunTime + minTimeBetweenRepeats) {
                    veto = true;
                    return -100;
                } 
            }

            return 0;
        }

        private IEnumerator CheckParentTask()
        {
            while (true) {
                // Polls once per frame and records the time the parent goes from running to
                // stopped. Needs RegisterParent from a CalculateUtility parent.
                yield return null;

                if (parentTask != null) {

                    if (wasRunning) {
                        if (!parentTask.Running) {
                            lastRunTime = UnityEngine.Time.timeSinceLevelLoad;
                        }
                    }

                    wasRunning = parentTask.Running;
                }
            }
        }
    }
}
