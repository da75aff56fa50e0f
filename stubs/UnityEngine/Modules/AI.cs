// Stand-in for the Unity engine's navigation (UnityEngine.AI: NavMeshAgent, NavMesh, NavMeshPath, NavMeshObstacle), so the game's scripts run outside the engine; the world has no baked nav mesh, so no point is on it, no path is found and agents keep their settings and targets without moving.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }


    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }

        internal static NavMeshHit None => new NavMeshHit
        {
            position = Vector3.positiveInfinity, normal = Vector3.zero, distance = float.PositiveInfinity, mask = 0, hit = false
        };
    }

    [Serializable]
    public sealed class NavMeshPath
    {
        Vector3[] m_Corners = new Vector3[0];

        public NavMeshPath() { status = NavMeshPathStatus.PathInvalid; }

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; }

        public void ClearCorners() => m_Corners = new Vector3[0];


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
        static readonly float[] s_AreaCosts = BuildCosts();

        static float[] BuildCosts()
        {
            var c = new float[32];
            for (int i = 0; i < c.Length; i++) c[i] = 1f;
            c[2] = 2f;
            return c;
        }


        public static int GetAreaFromName(string areaName) => Array.IndexOf(s_BuiltInAreas, areaName);

        public static float GetAreaCost(int areaIndex) => areaIndex >= 0 && areaIndex < 32 ? s_AreaCosts[areaIndex] : 0f;
        public static void SetAreaCost(int areaIndex, float cost) { if (areaIndex >= 0 && areaIndex < 32) s_AreaCosts[areaIndex] = cost; }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = NavMeshHit.None;
            return false;
        }

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = NavMeshHit.None;
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            path.status = NavMeshPathStatus.PathInvalid;
            return false;
        }
    }

    // An agent off any nav mesh: it keeps what it is told, finds no path and does not move by itself.
    public class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        Vector3? m_NextPosition;
        NavMeshPath m_Path = new NavMeshPath();
        readonly Dictionary<int, float> m_AreaCosts = new Dictionary<int, float>();

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public Vector3 velocity { get; set; }

        public bool isOnNavMesh => false;
        public bool pathPending => false;
        public bool hasPath => false;
        public Vector3 desiredVelocity => Vector3.zero;

        // Off the nav mesh the distance to the goal is unknown.
        public float remainingDistance => float.PositiveInfinity;

        public Vector3 destination
        {
            get => m_Destination;
            set => SetDestination(value);
        }

        // The target is kept, but with no nav mesh there is no path to it.
        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_Path = new NavMeshPath();
            return false;
        }

        public NavMeshPath path
        {
            get => m_Path.Copy();
            set => m_Path = value != null ? value.Copy() : new NavMeshPath();
        }


        public void ResetPath() => m_Path = new NavMeshPath();

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);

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

        public void Move(Vector3 offset) => nextPosition = nextPosition + offset;

        public void SetAreaCost(int areaIndex, float areaCost) => m_AreaCosts[areaIndex] = areaCost;
        public float GetAreaCost(int areaIndex) => m_AreaCosts.TryGetValue(areaIndex, out float c) ? c : NavMesh.GetAreaCost(areaIndex);


        public bool FindClosestEdge(out NavMeshHit hit) => NavMesh.FindClosestEdge(transform.position, out hit, areaMask);
    }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 velocity { get; set; }
    }
}
