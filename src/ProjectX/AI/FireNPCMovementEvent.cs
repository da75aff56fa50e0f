/*
 * Behavior tree action that maps the chosen movement kind to an EventID and fetches the matching
 * EnvironmentEvent from EnvironmentEventManager. It then broadcasts that event with this task's
 * GameObject as the sender, finishing in a single update. If no event is registered for the ID, it
 * logs an error and fails without broadcasting.
 */
using BehaviorDesigner.Runtime.Tasks;
using SELDELOR;
using SELDELOR.AI;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskDescription("Fires an event for the supplied EventID.")]
    [TaskCategory("ProjectX")]
    public class FireNPCMovementEvent : Action
    {
        public enum NPCMovementEvent
        {
            Walk,
            FastWalk,
            Run
        }

        public NPCMovementEvent eventType;


        public override TaskStatus OnUpdate()
        {
            // This local shadows the field of the same name, so the field has to be read through
            // this.
            EventID eventType = GetEventIDForMovementEvent(this.eventType);

           
            // Fire an event for this NPC, with information regarding its new movement state.
            var movementEvent = ProjectX.EventSystem.EnvironmentEventManager.Instance.GetEnvironmentEventForEventID(eventType);
            if (movementEvent == null)
            {
                Debug.LogErrorFormat(this.gameObject, "No Event registered with the GameEventManager for {0}.", eventType.ToString());
                return TaskStatus.Failure;
            }

           
            // The event name is the EventID's text, so listeners must register under that same
            // string with a GameObject and EnvironmentEvent signature.
            EventHandler.ExecuteEvent<GameObject, EnvironmentEvent>(eventType.ToString(), this.gameObject, movementEvent);


            return TaskStatus.Success;
        }

        private EventID GetEventIDForMovementEvent(NPCMovementEvent moveEvent)
        {
            switch (moveEvent)
            {
                case NPCMovementEvent.Walk:
                    return EventID.NPCWalking;
                case NPCMovementEvent.FastWalk:
                    return EventID.NPCFastWalking;
                case NPCMovementEvent.Run:
                    return EventID.NPCRunning;
                // Reached only by a value outside the enum, such as one produced by a cast; it
                // logs an error and falls back to NPCWalking, so OnUpdate goes on and fires the
                // walking event rather than failing.
                default:
                    {
                        Debug.LogErrorFormat(this.gameObject, "FireNPCMovementEvent::GetEventID - No event associated with {0}!", moveEvent.ToString());
                        return EventID.NPCWalking;
                    }
            }
        }
    }
}
