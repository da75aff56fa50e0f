using UnityEngine;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IInteractable interface allows for targets to set some details about themselves before the interaction.
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// Get the ID of the current interactable object.
        /// </summary>
        /// <returns>The ID of the interactable object.</returns>
        int GetInteractableID();

        /// <summary>
        /// Checks if it is possible to interact with the interactable object.
        /// </summary>
        /// <returns>True if the object can be interacted with.</returns>
        bool CanInteract();

        /// <summary>
        /// Does the interactable object require the interactor position to change the transform data of the interactor?
        /// </summary>
        /// <returns>True if the interactable object requires the interactor position to change the transform data of the interactor.</returns>
        bool RequiresTargetInteractorPosition();

        /// <summary>
        /// Return the rotation that the interactor should rotate to towards in order to align itself during the interaction.
        /// </summary>
        /// <returns>The interactor rotation.</returns>
        Quaternion GetTargetInteractorRotation();

        /// <summary>
        /// Return the position that the interactor should move towards in order to align itself during the interaction.
        /// </summary>
        /// <param name="interactorTransform">The transform of the interactor that is about to start the interaction.</param>
        /// <returns>The interactor position.</returns>
        Vector3 GetTargetInteractorPosition(Transform interactorTransform);

        /// <summary>
        /// The object has been interacted with. Performs any actions that need to take place during the interaction.
        /// </summary>
        void Interact();
    }
}
