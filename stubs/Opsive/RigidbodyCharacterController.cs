// Stand-in for the Third Person Controller library's RigidbodyCharacterController (the character's collider and input vector).
using UnityEngine;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// Holds the character's movement input and capsule collider. The game moves its characters with
    /// its own movement components, so this one only keeps the values abilities read and adjust.
    /// </summary>
    public class RigidbodyCharacterController : MonoBehaviour
    {
        private CapsuleCollider m_CapsuleCollider;

        /// <summary>The movement input of this frame (x sideways, z forward); abilities may scale it in Move.</summary>
        public Vector3 InputVector { get; set; }

        public CapsuleCollider CapsuleCollider
        {
            get
            {
                if (m_CapsuleCollider == null) { m_CapsuleCollider = GetComponent<CapsuleCollider>(); }
                return m_CapsuleCollider;
            }
        }
    }
}
