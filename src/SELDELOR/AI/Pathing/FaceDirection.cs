/*
 * Turns each patrolling agent that reaches the waypoint toward one fixed yaw, then holds it there
 * for a set or random time. StartPerformingAction records the agent with an end time in
 * agentsAtWaypoint, the list every method shares. Update rotates every recorded agent each frame.
 * IsFinishedPerformingAction compares the current time with that agent's end time.
 * StopPerformingAction removes the agent's record, so Start must come before the other calls for a
 * given agent.
 */
using UnityEngine;
using System.Collections.Generic;
using SELDELOR.Utils;
using ProjectX.Player;

namespace SELDELOR.AI.Pathing
{
    /// <summary>
    /// WaypointActions that make characters rotate to face a certain direction.
    /// </summary>
    public class FaceDirection : WaypointAction
    {
        /// <summary>
        /// Per-agent record; the XCharacterMovement lookup runs once here, may yield null, and
        /// picks how UpdateAgents rotates that agent.
        /// </summary>
        private class AgentAtWaypoint
        {
            public PatrollingAgent agent;
            public float faceEndTime;
            public XCharacterMovement charMovement;

            public AgentAtWaypoint(PatrollingAgent agent, float faceEndTime)
            {
                this.agent = agent;
                this.faceEndTime = faceEndTime;
                charMovement = Opsive.ThirdPersonController.Utility.GetComponentForType<XCharacterMovement>(agent.gameObject);
            }
        }

        /// <summary>
        /// Yaw in degrees around world Y; 0 faces +Z and 90 faces +X under Quaternion.Euler.
        /// </summary>
        [SerializeField, Range(0, 360)]
        private float direction;
        [SerializeField]
        private bool useRandomDuration;
        /// <summary>
        /// Only used when the agent has no XCharacterMovement; at 360 and 60 frames per second the
        /// agent turns at most 6 degrees a frame.
        /// </summary>
        [SerializeField, Tooltip("How many degrees should PatrollingAgents rotate per second (rotation speed).")]
        private float degreesPerSecond = 360f;
        [SerializeField, Tooltip("The PatrollingAgent is done rotating when the angle is less than this value.")]
        private float rotationStoppingAngle = 0.5f;
        /// <summary>
        /// Fixed hold time, used only when useRandomDuration is false; otherwise a float in
        /// [minFaceDuration, maxFaceDuration] is drawn per agent.
        /// </summary>
        [SerializeField]
        private float faceDuration = 1f;
        [SerializeField]
        private float minFaceDuration = 0.5f;
        [SerializeField]
        private float maxFaceDuration = 3f;
        [SerializeField]
        private Color gizmoColour = Color.white;


        /// <summary>
        /// A List of each PatrollingAgent that is doing this waypoint action, and some data that is unique to them.
        /// </summary>
        private List<AgentAtWaypoint> agentsAtWaypoint = new List<AgentAtWaypoint>(2);


        public override bool CanPerformAction(PatrollingAgent agent)
        {
            // If this FaceDirection WaypointAction is on a WayPoint, ANY PatrollingAgent that reaches it should act.
            return true;
        }


        void Update()
        {
            UpdateAgents();
        }


        /// <summary>
        /// Updates each PatrollingAgent that is current doing this waypoint action.
        /// </summary>
        void UpdateAgents()
        {
            // Returns early when no agents are present, so the target rotation isn't built.
            if (agentsAtWaypoint.Count == 0) return;
            Quaternion faceRotation = Quaternion.Euler(0f, this.direction, 0f);

            for (int i = 0; i < agentsAtWaypoint.Count; i++)
            {
                AgentAtWaypoint data = agentsAtWaypoint[i];

                // Gradually rotate each agent to face this waypoint's direction
                if (Quaternion.Angle(data.agent.transform.rotation, faceRotation) < rotationStoppingAngle) continue;

                // With a movement component, the target is passed as a world direction built from
                // the same yaw, and this code doesn't use degreesPerSecond.
                if (data.charMovement != null)
                {
                    // FaceDirection takes a Vector3 direction, not an amount of rotation..
                    Vector3 lookDirection = new Vector3(0f, 0f, 1f);
                    lookDirection = MathUtils.RotateAroundY(lookDirection, this.direction * Mathf.Deg2Rad); // RotateAroundY uses radians.
                    data.charMovement.FaceDirection(lookDirection, false);
                }
                else
                {
                    // RotateTowards never overshoots, so the angle reaches under
                    // rotationStoppingAngle and the agent is then skipped.
                    data.agent.transform.rotation = Quaternion.RotateTowards(data.agent.transform.rotation, faceRotation, degreesPerSecond * Time.deltaTime);
                }

            }
        }


        /// <summary>
        /// The timer starts now and runs apart from the rotation, so an agent can finish before it
        /// fully faces the direction.
        /// </summary>
        public override void StartPerformingAction(PatrollingAgent agent)
        {
            float endTime;

            if (useRandomDuration)
                endTime = Time.time + Random.Range(this.minFaceDuration, this.maxFaceDuration);
            else
                endTime = Time.time + faceDuration;

            var agentData = new AgentAtWaypoint(agent, endTime);

            agentsAtWaypoint.Add(agentData);
        }


        public override bool IsFinishedPerformingAction(PatrollingAgent agent)
        {
            // Matches on instance ID and takes the first matching record.
            var data = agentsAtWaypoint.Find(item => item.agent.GetInstanceID() == agent.GetInstanceID());

            if (data == null)
            {
                Debug.LogWarningFormat("Checking to see if {0} has finished performing the FaceDirection WaypointAction, but they don't appear to be performing it at all?", agent.name);
                // An agent with no record counts as finished, so the caller moves on instead of
                // waiting.
                return true;
            }

            if (Time.time >= data.faceEndTime) return true;

            return false;
        }


        public override void StopPerformingAction(PatrollingAgent agent)
        {
            for (int i = 0; i < agentsAtWaypoint.Count; i++)
            {
                AgentAtWaypoint data = agentsAtWaypoint[i];

                // Removes only the first record for this agent, and the break leaves the loop
                // before the shifted indices matter.
                if (data.agent == agent)
                {
                    agentsAtWaypoint.RemoveAt(i);
                    break;
                }
            }
        }


        private void OnDrawGizmosSelected()
        {
            Gizmos.color = this.gizmoColour;
            Vector3 arrowDirection = new Vector3(0f, 0f, 1f);

            // At 0 the default +Z arrow already matches the yaw, so no rotation is needed.
            if (direction != 0f)
                arrowDirection = MathUtils.RotateAroundY(arrowDirection, direction * Mathf.Deg2Rad); // RotateAroundY uses radians.

            GizmoUtils.DrawArrow(transform.position, arrowDirection, 1f, this.gizmoColour, 0.25f);
        }
    }
}
