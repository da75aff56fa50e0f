using UnityEngine;

namespace SELDELOR.AI.Pathing
{
    /// <summary>
    /// A WaypointAction is something that can happen when a PatrollingAgent reaches a waypoint; they are things such as rotating to a certain direction or playing a certain animation.
    /// </summary>
    public abstract class WaypointAction : MonoBehaviour
    {
        /// <summary>
        /// Expressed as a percentage from 0 to 100, not as a 0 to 1 probability.
        /// </summary>
        [SerializeField, Range(0, 100), Tooltip("How likely is it that this action is performed? 0 = never performed, 100 = always performed.")]
        private float actionChance = 100f;

        /// <summary>
        /// Read-only for other code. The value is set in the inspector.
        /// </summary>
        public float ActionChance { get { return actionChance; } }


        /// <summary>
        /// Check to see if a given PatrollingAgent should perform this WaypointAction. For example, some actions might be agent-specific, so not every PatrollingAgent that visits the relevant waypoint will do them.
        /// </summary>
        /// <param name="agent">The PatrollingAgent to check against.</param>
        /// <returns>True if the given PatrollingAgent meets the conditions for preforming this WaypointAction, false if they shouldn't do them.</returns>
        public abstract bool CanPerformAction(PatrollingAgent agent);


        /// <summary>
        /// Begin performing this WaypointAction for the given PatrollingAgent.
        /// Only called if "CanPerformAction(PatrolligAgent)" returns true.
        /// </summary>
        /// <param name="agent">The given PatrollingAgent thatRetreived this WaypointAction from their PatrollingAgentWaypoint, and that should now perform the action.</param>
        public abstract void StartPerformingAction(PatrollingAgent agent);


        /// <summary>
        /// Are the given PatrollingAgent done performing this WaypointAction? Should they be able to move onto their next waypoint yet?
        /// Only called for agents who began performing this action.
        /// </summary>
        /// <param name="agent">The given PatrollingAgent that perfoming this WaypointAction.</param>
        /// <returns>True if the given PatrollingAgent has finished the action, false if they're still performing it.</returns>
        public abstract bool IsFinishedPerformingAction(PatrollingAgent agent);


        /// <summary>
        /// Stop performing this waypoint action for the given PatrollingAgent; perhaps they're moving onto next waypoint, or they got interupted.
        /// </summary>
        /// <param name="agent">The given PatrollingAgent that is currently performing this WaypointAction, but should stop.</param>
        public abstract void StopPerformingAction(PatrollingAgent agent);
    }
}
