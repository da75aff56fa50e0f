namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// The IUseableItem interface allows some other object to try to use the item, determine if the item can be 
    /// used, stop using the item or retrieve the name of the input that should be checked against for the item to use.
    /// </summary>
    public interface IUseableItem
    {
        /// <summary>
        /// Returns the name of the input that should cause the object to use.
        /// </summary>
        /// <param name="dualWield">Does the item use both hands?</param>
        /// <returns>The input which uses the item.</returns>
        string GetUseInputName(bool dualWield);

        /// <summary>
        /// Attempts to use the item.
        /// </summary>
        /// <returns>True if the item was used.</returns>
        bool TryUse();

        /// <summary>
        /// Can the item currently be used?
        /// </summary>
        /// <returns>True if the item can be used.</returns>
        bool CanUse();

        /// <summary>
        /// Is the item currently in use?
        /// </summary>
        /// <returns>True if the item is currently being used.</returns>
        bool InUse();

        /// <summary>
        /// Attempts to stop the use.
        /// </summary>
        void TryStopUse();

        /// <summary>
        /// Signals that the item has been used.
        /// </summary>
        void Used();
    }
}
