/*
 * Marks a patrol stop. It holds the WaypointAction components on its object, collected in Awake,
 * and a separate sleep chance. ShouldPerformAction makes one roll and walks the actions' chances
 * as running totals, and ShouldSleep makes its own roll. Awake warns when the action chances add
 * up to more than 100 percent, because the part above 100 can never be picked.
 */
using System;
using UnityEngine;

namespace SELDELOR.AI.Pathing
{

    public class Waypoint : MonoBehaviour
    {
        WaypointAction[] possibleActions;

        #region Sleep
        [Header("Sleep"), SerializeField, Range(0, 100), Tooltip("Percentage chance (0% to 100%) of sleep occuring at this waypoint.")]
        float sleepChance;
        #endregion

        #region Gizmos
        static Color32 gizmoLineColour = new Color32(2, 255, 196, 255);
        static Color32 gizmoFillColour = new Color32(2, 255, 196, 150);
        #endregion

        private void Awake()
        {
            possibleActions = GetComponents<WaypointAction>();
            float totalChance = 0.0f;
            for (int i = 0; i < possibleActions.Length; ++i)
            {
                totalChance += possibleActions[i].ActionChance;
            }
            if (totalChance > 100.0f)
            {
                Debug.LogWarning("The action chance of all the WaypointAction components on " + name + " adds up to more than 100%. Please fix!", gameObject);
            }
        }

        public bool ShouldPerformAction(PatrollingAgent agent, out WaypointAction action)
        {
            action = null;

            if (possibleActions.Length == 0) return false;

            // One roll against running totals of the actions the agent can do. With A 30, B 50 and
            // C 20, and B not allowed, a roll of 45 misses A at 30 but hits C at 50. Skipped
            // actions shift later ones down, and a roll at or above the total returns false.
            float randomNumber = UnityEngine.Random.Range(0.0f, 100.0f);
            float currentChance = 0.0f;
            for (int i = 0; i < possibleActions.Length; ++i)
            {
                if (possibleActions[i].CanPerformAction(agent))
                {
                    currentChance += possibleActions[i].ActionChance;
                    if (randomNumber < currentChance)
                    {
                        action = possibleActions[i];
                        return true;
                    }
                }
            }
            return false;
        }

        public bool ShouldSleep()
        {
            // The check is needed because Random.Range can return exactly 0, which would pass the
            // <= test even when sleepChance is 0.
            if (sleepChance > 0.0f)
            {
                float randomNumber = UnityEngine.Random.Range(0.0f, 100.0f);
                if (randomNumber <= sleepChance)
                {
                    return true;
                }
            }
            return false;
        }


        #region Gizmos
        void OnDrawGizmos()
        {
            Gizmos.color = gizmoLineColour;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(0.5f, 0.05f, 0.5f));
            Gizmos.matrix = Matrix4x4.identity;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = gizmoFillColour;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.zero, new Vector3(0.5f, 0.05f, 0.5f));
            Gizmos.matrix = Matrix4x4.identity;
        }
        #endregion
    }
}
