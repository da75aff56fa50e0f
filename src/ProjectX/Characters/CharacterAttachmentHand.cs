namespace ProjectX.Characters
{
    /// <summary>
    /// Enumeration of player attachment hands, i.e. which hand can hold a particular weapon-prop type.
    /// </summary>
    public enum CharacterAttachmentHand
    {
        None,
        Left,
        Right,
        /// <summary>
        /// Total is 3, counting None, and is not a usable hand.
        /// </summary>
        Total
    };
}
