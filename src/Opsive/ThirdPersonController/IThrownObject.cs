using UnityEngine;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IThrownObject interface allows some other object to apply forces to the thrown object.
    /// </summary>
    public interface IThrownObject {
        /// <summary>
        /// Apply any throw forces to the object.
        /// </summary>
        /// <param name="originator">Specifies which object threw the object.</param>
        /// <param name="force">The amount of force to apply.</param>
        /// <param name="torque">The amount of torque to apply.</param>
        void ApplyThrowForce(GameObject originator, Vector3 force, Vector3 torque);
    }
}
