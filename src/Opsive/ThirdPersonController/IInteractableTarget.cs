namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IInteractableTarget allows for targets to receive interaction calls from an interactor.
    /// </summary>
    public interface IInteractableTarget
    {
        /// <summary>
        /// Returns true if the target object is ready to be interacted with.
        /// </summary>
        /// <returns>True if the target object is ready to be interacted with.</returns>
        bool IsInteractionReady();

        /// <summary>
        /// The object has been interacted with. Performs any actions that need to take place during the interaction.
        /// </summary>
        void Interact();
    }
}
