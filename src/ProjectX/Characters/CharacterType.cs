namespace ProjectX.Characters
{
    /// <summary>
    /// Enumeration of character types.
    /// </summary>
    public enum CharacterType
    {
        None,
        Admiral,
        Assassin,
        Brute,
        Dodger,
        Doxy,
        Duchess,
        Prince,
        Tracker,
        Guard_Male,
        /// <summary>
        /// Total is 10, counting None and Guard_Male; it names no type.
        /// </summary>
        Total,
        /// <summary>
        /// A player character whose type the server picks at random when it starts.
        /// </summary>
        Random
    };
}
