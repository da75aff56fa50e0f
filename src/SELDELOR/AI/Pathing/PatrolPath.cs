/*
 * Holds an ordered list of Waypoints and steps a patrolling caller along it. The caller keeps the
 * current index and direction and passes them by ref to GetNextWaypoint, so the path itself keeps
 * no per-agent state. At each end the path either wraps around or reverses, depending on loopPath.
 * In the editor it draws each segment with an arrowhead at its middle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELDELOR.AI.Pathing
{
    public class PatrolPath : MonoBehaviour
    {
        [SerializeField, Tooltip("Should the path loop around indefinitely? If not, the path will reverse itself at either end.")]
        bool loopPath;

        [HideInInspector]
        public List<Waypoint> waypoints = new List<Waypoint>();

        #region Gizmos
        static Color32 gizmoLineColour = new Color32(246, 255, 2, 255);
        const float gizmoArrowAngle = 20.0f;
        const float gizmoArrowSize = 0.25f;
        #endregion

        private void Awake()
        {
            // GetNextWaypoint returns list entries as they are, so a null here would reach the
            // caller as a null waypoint.
            if (waypoints.Contains(null))
                Debug.LogErrorFormat("PatrolPath {0} contains null entries: these must be removed!", name);
        }

        //this is gonna be pretty naive and throw away any alternate path a patrolling AI might have been on
        public void GetNextWaypoint(ref int currentWaypointIndex, ref bool reversePath, out Waypoint waypoint)
        {
            // Stays null when the list is empty, so callers must check it.
            waypoint = null;

            if (waypoints.Count == 0)
            {
                Debug.LogErrorFormat("GetNextWaypoint failed for path {0} because there are no waypoints set up!", name);
                return;
            }

            // A caller starts or restarts the path by passing -1, which gives index 0 going
            // forward.
            if (currentWaypointIndex < 0)//start path: parent start should set this -1 before reading out first waypoint
            {
                currentWaypointIndex = 0;
                reversePath = false;
            }
            else
            {
                //increment or decrement current waypoint index
                if (reversePath)
                    currentWaypointIndex--;
                else
                    currentWaypointIndex++;

                //check if we need to loop or reverse path
                if (currentWaypointIndex < 0)
                {
                    // Stepping below 0 while going backward: with 4 waypoints, looping wraps to
                    // index 3.
                    if (loopPath)
                    {
                        currentWaypointIndex = waypoints.Count - 1;
                    }
                    else
                    {
                        // Ping-pong turns forward and jumps to index 1 so waypoint 0 is not
                        // visited twice in a row; with a single waypoint, Min keeps it at 0.
                        reversePath = !reversePath;
                        currentWaypointIndex = Mathf.Min(1, waypoints.Count - 1);
                    }
                }
                else if (currentWaypointIndex >= waypoints.Count)
                {
                    if (loopPath)
                    {
                        currentWaypointIndex = 0;
                    }
                    else
                    {
                        reversePath = !reversePath;
                        // With 4 waypoints, stepping to 4 turns backward to index 2 so waypoint 3
                        // is not repeated; Max keeps one-waypoint paths at 0.
                        currentWaypointIndex = Mathf.Max(0, waypoints.Count - 2);
                    }
                }
            }
            //return valid waypoint
            waypoint = waypoints[currentWaypointIndex];
        }

        #region Gizmos
        void OnDrawGizmos()
        {
            if (waypoints == null || waypoints.Count == 0) return;
            for (int i = 1; i < waypoints.Count; i++)
            {
                Gizmos.color = gizmoLineColour;
                if (waypoints[i - 1] != null && waypoints[i] != null)
                {
                    Vector3 startPoint = waypoints[i - 1].transform.position;
                    Vector3 endPoint = waypoints[i].transform.position;
                    DrawPathBetween(startPoint, endPoint);
                }
            }
            //check if we need to close the loop
            if (loopPath && waypoints.Count > 2 && waypoints[0] != null && waypoints[waypoints.Count - 1] != null)
            {
                Vector3 startPoint = waypoints[waypoints.Count - 1].transform.position;
                Vector3 endPoint = waypoints[0].transform.position;
                DrawPathBetween(startPoint, endPoint);
            }
        }

        void DrawPathBetween(Vector3 startPoint, Vector3 endPoint)
        {
            // LookRotation of a zero vector gives no usable rotation, so equal points are not
            // drawn.
            if (startPoint == endPoint) return; //prevent errors w/ quaternion.lookrotation

            Gizmos.DrawLine(startPoint, endPoint);
            //draw indicator to show which point the path should start from

            Vector3 vecToTarget = (endPoint - startPoint) / 2.0f;
            Quaternion lookRotation = Quaternion.LookRotation(vecToTarget);
            // Rotating the direction by 180 ± 20 degrees gives two rays pointing back toward the
            // start, 0.25 units long from the midpoint. Together they form a chevron whose tip
            // points toward endPoint.
            Vector3 right = (lookRotation * Quaternion.Euler(0.0f, 180.0f + gizmoArrowAngle, 0.0f) * new Vector3(0.0f, 0.0f, 1.0f));
            Vector3 left = (lookRotation * Quaternion.Euler(0.0f, 180.0f - gizmoArrowAngle, 0.0f) * new Vector3(0.0f, 0.0f, 1.0f));

            Gizmos.DrawRay(startPoint + vecToTarget, right * gizmoArrowSize);
            Gizmos.DrawRay(startPoint + vecToTarget, left * gizmoArrowSize);
        }
        #endregion
    }
}
