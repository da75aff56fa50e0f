/*
 * Drives a NavMeshAgent along the PatrolPath of a PatrollingAgent using a small state machine:
 * Patrolling, PerformingWaypointAction, Sleeping and None. OnUpdate dispatches to the handler for
 * the current state. Every state change goes through SwitchState, which runs exit logic for the
 * old state and then enter logic for the new one. Position on the path (pathIndex, reversePath,
 * targetWaypoint) survives OnEnd, so a later OnStart resumes toward the same waypoint instead of
 * restarting. While the task is running it returns Running and never reports Success.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SELDELOR.AI.Pathing;
using ProjectX.Abilities;

namespace ProjectX.AI
{
    [TaskDescription("Used to instruct a PatrollingAgent to follow its assigned PatrolPath.")]
    [TaskCategory("ProjectX/Movement")]
    public class Patrol : Action
    {
        public SharedFloat patrolSpeed = 1;
        public SharedFloat rotationSpeed = 120;

        /// <summary>
        /// None has no update, enter or exit handler, so in this state the agent stays where it
        /// stopped until the task restarts.
        /// </summary>
        private enum PatrollingAgentState
        {
            None,
            Patrolling,
            PerformingWaypointAction,
            Sleeping,
        }

        /// <summary>
        /// Starts as None, the default enum value, so the first switch to Patrolling runs no exit
        /// handler.
        /// </summary>
        private PatrollingAgentState currentState;
        private PatrollingAgent patrollingAgent;
        private NavMeshAgent agent;

        // Patrolling
        private int pathIndex = -1;
        /// <summary>
        /// pathIndex and reversePath are passed by reference to the path's GetNextWaypoint, so the
        /// path itself advances them between calls. A pathIndex of -1 marks the start of the path.
        /// </summary>
        private bool reversePath;
        /// <summary>
        /// Kept after OnEnd; OnStart uses a non-null value here to choose ResumePatrol over
        /// StartPatrolling.
        /// </summary>
        private Waypoint targetWaypoint;
        private WaypointAction currentAction;
        /// <summary>
        /// Stores the agent's autoBraking from before the task started so OnEnd can restore it.
        /// </summary>
        private bool autoBrakingInitialValue;

        // Sleeping
        private CharacterAbilities guardAbilities;
        /// <summary>
        /// Both ability fields may be null; the sleep enter and exit handlers check them before
        /// use.
        /// </summary>
        private FallAsleep sleepAbility;

        public override void OnAwake()
        {
            base.OnAwake();

            // Missing components are only logged here; the task still runs with the null
            // references.
            patrollingAgent = gameObject.GetComponent<PatrollingAgent>();
            if (patrollingAgent == null)
            {
                Debug.LogErrorFormat("Patrol action present in BehaviourTree of {0} but there is no PatrollingAgent component!", gameObject.name);
            }

            agent = GetComponent<NavMeshAgent>();
            if (agent == null)
            {
                Debug.LogErrorFormat("Patrol action present in BehaviourTree of {0} but there is no NavMeshAgent component!", gameObject.name);
            }

            guardAbilities = Opsive.ThirdPersonController.Utility.GetComponentForType<CharacterAbilities>(gameObject);
            if (guardAbilities == null)
            {
                Debug.LogErrorFormat("Patrol action present in BehaviourTree of {0} but there is no CharacterAbilities component!", gameObject.name);
            }

            sleepAbility = Opsive.ThirdPersonController.Utility.GetComponentForType<FallAsleep>(gameObject);
            if (sleepAbility == null)
            {
                Debug.LogErrorFormat("Patrol action present in BehaviourTree of {0} but there is no FallAsleep component!", gameObject.name);
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            // Speeds are reapplied on every start, so changes to the shared values take effect
            // when the task next begins.
            agent.speed = patrolSpeed.Value;
            agent.angularSpeed = rotationSpeed.Value;

            // default to false whilst patrolling
            autoBrakingInitialValue = agent.autoBraking;
            // Without auto-braking the agent keeps its speed through each waypoint rather than
            // slowing to a halt as it approaches one.
            agent.autoBraking = false;

            if (targetWaypoint == null)
            {
                StartPatrolling();
            }
            else
            {
                ResumePatrol();
            }
        }

        private void StartPatrolling()
        {
            // Start from the beginning of the setup path.
            pathIndex = -1;
            // Together with pathIndex = -1, this makes the next GetNextWaypoint call start from
            // the beginning of the path in the forward direction.
            reversePath = false;

            targetWaypoint = null;
            currentAction = null;

            if (patrollingAgent.Path == null)
            {
                Debug.LogErrorFormat("{0} cannot StartPatrolling because they have no path!", gameObject.name);
                // Returning here leaves the state unchanged; OnUpdate then fails each frame
                // because Path is null.
                return;
            }

            if (GoToNextWaypoint())
            {
                SwitchState(PatrollingAgentState.Patrolling);
            }
            else
            {
                Debug.LogErrorFormat("{0} failed to start patrolling?", gameObject.name);
            }
        }

        private void ResumePatrol()
        {
            // The destination is sent again because OnEnd stopped the agent, and the agent may
            // have been moved since then.
            agent.SetDestination(targetWaypoint.transform.position);
            agent.isStopped = false;

            SwitchState(PatrollingAgentState.Patrolling);
        }

        /// <summary>
        /// Stops the patrol, returning the agent to 'None' state and resets agent.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();

            // if we were in a state, have tidy up stuff to perform
            if (currentAction != null)
            {
                // Cleans up an action that was interrupted mid-way. currentAction is nulled first,
                // so the exit handler that SwitchState runs below has nothing left to stop.
                currentAction.StopPerformingAction(patrollingAgent);
                currentAction = null;
            }

            agent.autoBraking = autoBrakingInitialValue;
            // isStopped can only be set on an agent placed on a NavMesh, so an agent that is off
            // the mesh is left alone.
            if (agent.isOnNavMesh)
            {
                agent.isStopped = true;
            }

            // Runs the exit handler of the current state. For example, ending while asleep stops
            // the FallAsleep ability.
            SwitchState(PatrollingAgentState.None);
        }

        /// <summary>
        /// Called each frame, updates the current patrol state.
        /// </summary>
        /// <returns>The BehaviourTree update TaskStatus</returns>
        public override TaskStatus OnUpdate()
        {
            // Checked every frame, so removing the path while patrolling fails the task on the
            // next update.
            if (patrollingAgent.Path == null)
            {
                return TaskStatus.Failure;
            }

            UpdateAgentState();

            return TaskStatus.Running;
        }

        /// <summary>
        /// Calls the appropriate update function for our current state.
        /// </summary>
        private void UpdateAgentState()
        {
            // None has no case, so a stopped patrol does nothing until the task restarts.
            switch (currentState)
            {
                case PatrollingAgentState.Patrolling:
                    UpdatePatrolling();
                    break;
                case PatrollingAgentState.PerformingWaypointAction:
                    UpdatePerformingWaypointAction();
                    break;
                case PatrollingAgentState.Sleeping:
                    UpdateSleeping();
                    break;
            }
        }

        /// <summary>
        /// Handles switching between states by performing exit/enter logic.
        /// </summary>
        /// <param name="newState"></param>
        private void SwitchState(PatrollingAgentState newState)
        {
            // The early return means a repeated request for the same state never reruns its enter
            // logic, such as restarting the sleep ability.
            if (currentState == newState)
            {
                return;
            }

            // Exit old state
            switch (currentState)
            {
                // Exit runs before currentState changes, so each exit handler still sees the state
                // it is leaving.
                case PatrollingAgentState.Patrolling:
                    ExitStatePatrolling();
                    break;
                case PatrollingAgentState.PerformingWaypointAction:
                    ExitStatePerformingWaypointAction();
                    break;
                case PatrollingAgentState.Sleeping:
                    ExitStateSleeping();
                    break;
            }

            // Change State
            currentState = newState;

            // Enter new State
            switch (currentState)
            {
                case PatrollingAgentState.Patrolling:
                    EnterStatePatrolling();
                    break;
                case PatrollingAgentState.PerformingWaypointAction:
                    EnterStatePerformingWaypointAction();
                    break;
                case PatrollingAgentState.Sleeping:
                    EnterStateSleeping();
                    break;
            }
        }

        #region Patrolling
        private void EnterStatePatrolling()
        {
        }

        /// <summary>
        /// Called each frame whilst we are travelling to Waypoints.
        /// </summary>
        private void UpdatePatrolling()
        {
            // remainingDistance is not reliable while the path is still being computed, so arrival
            // checks wait until it is ready.
            if (agent.pathPending)
            {
                return;
            }

            // Arrival test; for example, with stoppingDistance 0.5 a remainingDistance of 0.4
            // counts as arrived.
            if (agent.remainingDistance <= agent.stoppingDistance)
            {
                agent.isStopped = true;

                // Priority on arrival: a waypoint action comes first, then sleeping, then moving
                // on. The out parameter assigns currentAction on both branches.
                if (targetWaypoint.ShouldPerformAction(patrollingAgent, out currentAction))
                {
                    currentAction.StartPerformingAction(patrollingAgent);
                    SwitchState(PatrollingAgentState.PerformingWaypointAction);
                }
                else if (targetWaypoint.ShouldSleep())
                {
                    SwitchState(PatrollingAgentState.Sleeping);
                }
                else if (!GoToNextWaypoint())
                {
                    // When no next waypoint is found, the agent returns to the None state and
                    // stays stopped.
                    Debug.LogErrorFormat("{0} failed to got to the next waypoint, returning to None state.", gameObject.name);
                    SwitchState(PatrollingAgentState.None);
                }
            }
        }

        private void ExitStatePatrolling()
        {

        }
        #endregion

        #region PerformingWaypointAction
        private void EnterStatePerformingWaypointAction()
        {

        }

        /// <summary>
        /// Called each frame whilst we are performing the WaypointAction.
        /// </summary>
        private void UpdatePerformingWaypointAction()
        {
            // The action is polled each frame and stopped explicitly once it reports finished. The
            // exit handler then clears currentAction.
            if (currentAction.IsFinishedPerformingAction(patrollingAgent))
            {
                currentAction.StopPerformingAction(patrollingAgent);

                if (targetWaypoint.ShouldSleep())
                {
                    SwitchState(PatrollingAgentState.Sleeping);
                }
                else if (GoToNextWaypoint())
                {
                    SwitchState(PatrollingAgentState.Patrolling);
                }
                else
                {
                    Debug.LogErrorFormat("{0} failed to got to the next waypoint after performing a WaypointAction, returning to None state.", gameObject.name);
                    SwitchState(PatrollingAgentState.None);
                }
            }
        }

        private void ExitStatePerformingWaypointAction()
        {
            // Clearing the action here means OnEnd will not stop it a second time after a normal
            // finish.
            currentAction = null;
        }
        #endregion

        /// <summary>
        /// Tells the agent to go to sleep.
        /// </summary>
        private void EnterStateSleeping()
        {
            // The sleep ability is requested through CharacterAbilities, so the ability system may
            // decline to start it.
            if (guardAbilities != null && sleepAbility != null)
            {
                guardAbilities.ServerTryStartAbility(sleepAbility, false);
            }
        }

        /// <summary>
        /// Called each frame whilst the agent is sleeping.
        /// </summary>
        private void UpdateSleeping()
        {
            // if our ability has stopped we can get back to patrolling
            if (sleepAbility == null || !sleepAbility.IsActive)
            {
                // When the ability has ended, the patrol moves on to the next waypoint. If that
                // fails, the state stays Sleeping and it retries on every later frame.
                if (GoToNextWaypoint())
                {
                    SwitchState(PatrollingAgentState.Patrolling);
                }
            }
        }

        private void ExitStateSleeping()
        {
            if (guardAbilities != null && sleepAbility != null)
            {
                // Only an ability that is still active is stopped, such as when the task ends
                // mid-sleep; an ability that ended by itself is left alone.
                if (sleepAbility.IsActive)
                {
                    guardAbilities.ServerTryStopAbility(sleepAbility, true);
                }
            }
        }

        /// <summary>
        /// Gets the next Waypoint from the agent's Path and assigns it as the new target.
        /// </summary>
        /// <returns>True if successful in finding another waypoint, otherwise false.</returns>
        private bool GoToNextWaypoint()
        {
            // The path writes the new waypoint, index and direction; a null waypoint means none
            // was available.
            patrollingAgent.Path.GetNextWaypoint(ref pathIndex, ref reversePath, out targetWaypoint);
            if (targetWaypoint != null)
            {
                if (agent.SetDestination(targetWaypoint.transform.position))
                {
                    agent.isStopped = false;
                    return true;
                }
            }
            
            // Reached both when no waypoint came back and when the NavMeshAgent rejected the
            // destination.
            Debug.LogErrorFormat("{0} failed to find the next waypoint.", gameObject.name);
            return false;
        }
    }
}
