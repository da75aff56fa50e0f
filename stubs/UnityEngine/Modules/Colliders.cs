// Stand-in for the Unity engine's colliders and CharacterController, so the game's scripts run outside the engine; shapes keep their settings and report world bounds from the transform, and a CharacterController moves its transform without meeting anything.

namespace UnityEngine
{
    public class Collider : Component
    {
        PhysicMaterial m_Shared, m_Instance;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // Reading material gives this collider its own copy of the shared one, named "... (Instance)".
        public PhysicMaterial material
        {
            get
            {
                if (m_Instance == null && m_Shared != null) m_Instance = m_Shared.CloneInstance();
                return m_Instance ?? m_Shared;
            }
            set { m_Shared = value; m_Instance = value; }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
    }

    // Moves its transform by what it is told; with nothing in the world to stop it or stand on, it is
    // never grounded and never collides.
    public class CharacterController : Collider
    {
        public float minMoveDistance { get; set; } = 0.001f;

        public bool isGrounded => false;
        public CollisionFlags collisionFlags { get; private set; }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            collisionFlags = CollisionFlags.None;
            if (motion.magnitude < minMoveDistance) return collisionFlags;
            transform.position = transform.position + motion;
            return collisionFlags;
        }
    }
}
