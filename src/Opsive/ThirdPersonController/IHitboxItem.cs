using UnityEngine;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IHitboxItem interface allows items to be notified by an attached hitbox whenever it collides with another object.
    /// </summary>
    public interface IHitboxItem
    {
        /// <summary>
        /// Called when the attached hitbox has collided with another object.
        /// </summary>
        /// <param name="other">The collider that the hitbox has hit.</param>
        void HitboxCollision(Collision other);
    }
}
