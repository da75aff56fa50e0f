namespace ProjectX.Characters
{
    /// <summary>
    /// Enumeration of skin unlock criteria types in the SkinData ScriptableObject classes
    /// </summary>
    public enum SkinUnlockType
    {
        None,
        Achievement,
        DLC_Deluxe,
        /// <summary>
        /// Total is 3, counting None, and is not an unlock type.
        /// </summary>
        Total
    };
}
