namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The ILaserSightUseable interface allows some other object to retrieve the correct laser sight name.
    /// </summary>
    public interface ILaserSightUseable
    {
        /// <summary>
        /// Returns the name of the input that should cause the object to toggle its ILaserSight.
        /// </summary>
        /// <returns>The input which toggles the laser sight.</returns>
        string GetToggleLaserSightInputName();

        /// <summary>
        /// Called when the object has received a signal to toggle its laser sight.
        /// </summary>
        void ToggleLaserSight();

        /// <summary>
        /// If a laser sight is attached to the object then activate it when the character is aiming.
        /// </summary>
        /// <param name="activate">Should the laser sight be active?</param>
        void ActivateLaserSightOnAim(bool activate);
    }
}
