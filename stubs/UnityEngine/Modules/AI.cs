// Stand-in for the Unity engine's navigation (UnityEngine.AI: NavMeshAgent, NavMesh, NavMeshPath, NavMeshObstacle), so the game's scripts run outside the engine; the world has no baked nav mesh, so no point is on it, no path is found and agents keep their settings and targets without moving.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }


    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public int mask { get; set; }

        internal static NavMeshHit None => new NavMeshHit
        {
            position = Vector3.positiveInfinity, mask = 0
        };
    }

    [Serializable]
    public sealed class NavMeshPath
    {
        Vector3[] m_Corners = new Vector3[0];

        public NavMeshPath() { status = NavMeshPathStatus.PathInvalid; }

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; }

        internal NavMeshPath Copy()
        {
            return new NavMeshPath { m_Corners = (Vector3[])m_Corners.Clone(), status = status };
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Only the areas every project starts with; a baked nav mesh with more areas is not part of this world.
        static readonly string[] s_BuiltInAreas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName) => Array.IndexOf(s_BuiltInAreas, areaName);

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = NavMeshHit.None;
            return false;
        }
    }

    // An agent off any nav mesh: it keeps what it is told, finds no path and does not move by itself.
    public class NavMeshAgent : Behaviour
    {
        Vector3? m_NextPosition;
        NavMeshPath m_Path = new NavMeshPath();

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }

        public bool isOnNavMesh => false;
        public bool pathPending => false;
        public bool hasPath => false;
        public Vector3 desiredVelocity => Vector3.zero;

        // Off the nav mesh the distance to the goal is unknown.
        public float remainingDistance => float.PositiveInfinity;

        // With no nav mesh there is no path to the target.
        public bool SetDestination(Vector3 target)
        {
            m_Path = new NavMeshPath();
            return false;
        }

        public NavMeshPath path
        {
            get => m_Path.Copy();
            set => m_Path = value != null ? value.Copy() : new NavMeshPath();
        }


        public void ResetPath() => m_Path = new NavMeshPath();

        public Vector3 nextPosition
        {
            get => m_NextPosition ?? transform.position;
            set
            {
                m_NextPosition = value;
                if (updatePosition) transform.position = value;
            }
        }

        // Puts the agent (and its transform) at the position; there is no nav mesh there, so it reports failure.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_NextPosition = newPosition;
            m_Path = new NavMeshPath();
            velocity = Vector3.zero;
            return false;
        }

        public void SetAreaCost(int areaIndex, float areaCost) { }
    }

    public class NavMeshObstacle : Behaviour
    {
    }
}
