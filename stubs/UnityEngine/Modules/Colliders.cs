// Stand-in for the Unity engine's colliders and CharacterController, so the game's scripts run outside the engine; shapes keep their settings and report world bounds from the transform, and a CharacterController moves its transform without meeting anything.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        PhysicMaterial m_Shared, m_Instance;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody>() : null;

        public PhysicMaterial sharedMaterial
        {
            get => m_Shared;
            set { m_Shared = value; m_Instance = null; }
        }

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

        // World-space box around the shape; empty when the collider is off.
        public Bounds bounds
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                return ComputeBounds();
            }
        }

        internal virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);

        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f;
            Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
                Vector3 w = t.TransformPoint(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal static Bounds CapsuleBounds(Transform t, Vector3 center, float radius, float height, int direction)
        {
            Vector3 s = t.lossyScale;
            float sx = Math.Abs(s.x), sy = Math.Abs(s.y), sz = Math.Abs(s.z);
            float axisScale = direction == 0 ? sx : direction == 2 ? sz : sy;
            float sideScale = direction == 0 ? Math.Max(sy, sz) : direction == 2 ? Math.Max(sx, sy) : Math.Max(sx, sz);
            float r = radius * sideScale;
            float half = Math.Max(height * axisScale * 0.5f - r, 0f);
            Vector3 axis = t.TransformDirection(direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            Vector3 c = t.TransformPoint(center);
            Vector3 p1 = c + axis * half, p2 = c - axis * half;
            Vector3 ext = new Vector3(r, r, r);
            Vector3 min = Vector3.Min(p1, p2) - ext, max = Vector3.Max(p1, p2) + ext;
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds ComputeBounds() => BoxBounds(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Bounds ComputeBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, 2f * r, 2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds ComputeBounds() => CapsuleBounds(transform, center, radius, height, direction);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds ComputeBounds()
        {
            if (sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
            Bounds b = sharedMesh.bounds;
            return BoxBounds(transform, b.center, b.size);
        }
    }

    // Moves its transform by what it is told; with nothing in the world to stop it or stand on, it is
    // never grounded and never collides.
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool detectCollisions { get; set; } = true;

        public bool isGrounded => false;
        public CollisionFlags collisionFlags { get; private set; }
        public Vector3 velocity { get; private set; }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            collisionFlags = CollisionFlags.None;
            if (motion.magnitude < minMoveDistance)
            {
                velocity = Vector3.zero;
                return collisionFlags;
            }
            transform.position = transform.position + motion;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? motion / dt : Vector3.zero;
            return collisionFlags;
        }

        internal override Bounds ComputeBounds() => CapsuleBounds(transform, center, radius, height, 1);
    }
}
