/*
 * Behavior tree action that, in one update, hands an object and a duration to the GuardManager
 * singleton's ignore list. It succeeds once the call is made. It fails with a logged error if the
 * object is null or no GuardManager instance exists.
 */
using BehaviorDesigner.Runtime.Tasks;
using SELDELOR.AI;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskDescription("Adds an object to the GameManager's dictionary of ignored objects for the supplied duration.")]
    public class AddIgnoredObject : Action
    {
        [RequiredField]
        public BehaviorDesigner.Runtime.SharedGameObject objectToIgnore;
        [Tooltip("How long (in seconds) this object should be ignored for.")]
        public BehaviorDesigner.Runtime.SharedFloat ignoreDuration;


        public override TaskStatus OnUpdate()
        {
            if (objectToIgnore.Value == null)
            {
                Debug.LogError("AddIgnoredObject::OnUpdate - cannot ignore a null object.");
                return TaskStatus.Failure;
            }

            // Checked after the null object, so a missing object is reported first when both
            // conditions hold.
            if (GuardManager.Instance == null)
            {
                Debug.LogError("AddIgnoredObject::OnUpdate - no GuardManager present in scene!");
                return TaskStatus.Failure;
            }

            // The duration is passed on unchecked; zero or negative values go through as given.
            GuardManager.Instance.StartIgnoringObject(objectToIgnore.Value, ignoreDuration.Value);
            return TaskStatus.Success;
        }
    }
}
