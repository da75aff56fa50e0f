namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IFlashlightUseable interface allows some other object to retrieve the correct flashlight name.
    /// </summary>
    public interface IFlashlightUseable
    {
        /// <summary>
        /// Returns the name of the input that should cause the object to toggle its flashlight.
        /// </summary>
        /// <returns>The input which toggles the flashlight.</returns>
        string GetToggleFlashlightInputName();

        /// <summary>
        /// Called when the object has received a signal to toggle its flashlight.
        /// </summary>
        void ToggleFlashlight();

        /// <summary>
        /// If a flashlight is attached to the object then activate it when the character is aiming.
        /// </summary>
        /// <param name="activate">Should the flashlight be active?</param>
        void ActivateFlashlightOnAim(bool activate);
    }
}
