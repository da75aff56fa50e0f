namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IReloadableItem interface allows some other object to retrieve start reloading, stop reloading, or
    /// find out the correct input name to reload.
    /// </summary>
    public interface IReloadableItem
    {
        /// <summary>
        /// Returns the name of the input that should cause the object to start reloading.
        /// </summary>
        /// <returns>The input which reload the item.</returns>
        string GetReloadInputName();

        /// <summary>
        /// Attempts to start reloading the object.
        /// </summary>
        /// <returns>Returns false if the object could not reload.</returns>
        bool TryStartReload();

        /// <summary>
        /// Is the object currently reloading?
        /// </summary>
        /// <returns>Returns true if the object is currently reloading.</returns>
        bool IsReloading();

        /// <summary>
        /// Attempts to stop the reload.
        /// </summary>
        void TryStopReload();
    }
}
