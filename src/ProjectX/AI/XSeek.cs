/*
 * Seek-based movement task that adds three things. It pauses while canMove is false. It optionally
 * detects changes to the seek speed and fires a matching walk, fast-walk or run event. It skips
 * destination updates while the target has moved less than targetUpdateDistance. Target()
 * substitutes an OffsetPosition point when the target has one. lastDestination links
 * SetDestination with OnEnd, which clears it so the next run always sends a fresh destination.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using ProjectX.Player;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.AI;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskDescription("Same as Seek in BD Movement Pack, except it will prevent the agent from moving if CanMove is false.")]
    [TaskCategory("ProjectX/Movement")]
    public class XSeek : Seek
    {
        [RequiredField]
        public SharedBool canMove;
        [Tooltip("Set true to monitor external speed updates")]
        public bool checkForSpeedUpdates = false;
        [Tooltip("Walk Speed")]
        public SharedFloat WalkSpeed;
        [Tooltip("Fast Walk Speed")]
        public SharedFloat FastWalkSpeed;
        public SharedFloat targetUpdateDistance = 0.3f;

        /// <summary>
        /// Vector3.zero here means no destination has been sent yet, so the first call always goes
        /// through.
        /// </summary>
        private Vector3 lastDestination;
        /// <summary>
        /// Starts equal to speed in OnStart, so no speed event fires at the start of a run, only
        /// when speed changes during it.
        /// </summary>
        private float currentSpeed;
        private OffsetPosition targetOffset;

        public override void OnStart()
        {
            base.OnStart();
            currentSpeed = speed.Value;
           
            if (target.Value != null)
            {
                // The offset component is looked up once here, for the target assigned at start.
                targetOffset = Utility.GetComponentForType<OffsetPosition>(target.Value);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!canMove.Value)
            {
                // Running is kept while halted, so the seek resumes by itself when canMove turns
                // true again.
                Stop();
                return TaskStatus.Running;
            }

            if (checkForSpeedUpdates)
            {
                EventID newEvent = EventID.Idle;
                //  if we have a speed update, fire off an event
                if (currentSpeed != speed.Value)
                {
                    // For example, with WalkSpeed 2 and FastWalkSpeed 4, a new speed of 3 fires
                    // FastWalking and a speed of 5 fires Running.
                    if (speed.Value <= WalkSpeed.Value)
                    {
                        newEvent = EventID.Walking;
                    }
                    else if (speed.Value <= FastWalkSpeed.Value)
                    {
                        newEvent = EventID.FastWalking;
                    }
                    else newEvent = EventID.Running;

                    EnvironmentEvent env = Singleton<EnvironmentEventManager>.Instance.GetEnvironmentEventForEventID(newEvent);

                    XPlayer player = this.transform.gameObject.GetComponent<XPlayer>();
                    // The event is fired only when this object has an XPlayer, but the new speed
                    // below is applied either way.
                    if (player != null)
                    {
                        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(newEvent), player, env);
                    }
                    currentSpeed = speed.Value;
                    // The speed is applied to the NavMeshAgent only here, so without
                    // checkForSpeedUpdates later changes to speed do not reach the agent in this
                    // task.
                    navMeshAgent.speed = currentSpeed;
                }
            }

            return base.OnUpdate();
        }

        public override void OnEnd()
        {
            // Resetting the sentinel forces the next run to send its first destination
            // immediately.
            lastDestination = Vector3.zero;
            base.OnEnd();
        }

        protected override bool SetDestination(Vector3 destination)
        {
            bool updateDestination = false;
            if (lastDestination == Vector3.zero)
            {
                updateDestination = true;
            }
            else if (Vector3.SqrMagnitude(destination - lastDestination) >= (targetUpdateDistance.Value * targetUpdateDistance.Value))
            {
                // Squared lengths avoid a square root; for example, with a threshold of 0.3, a
                // move of 0.2 gives 0.04, which is below 0.09, so the old destination is kept.
                updateDestination = true;
            }
            
            if (updateDestination)
            {
                lastDestination = destination;
                return base.SetDestination(destination);
            }

            // With the path unchanged the agent is only unstopped. Returning true tells the base
            // Seek that the destination is still valid.
            navMeshAgent.isStopped = false;
            return true;
        }

        protected override Vector3 Target()
        {
            if (targetOffset != null)
            {
                // The offset point from the OffsetPosition component is used in place of the base
                // target position.
                return targetOffset.GetOffsetPosition();
            }
            else
            {
                return base.Target();
            }
        }
    }
}
