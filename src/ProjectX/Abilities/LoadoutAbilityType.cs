namespace ProjectX.Abilities
{
    /// <summary>
    /// Enum to represent all loadout abilities.
    /// </summary>
    public enum LoadoutAbilityType
    {
        None,
        Shield,      // BLOCK   - Blocks an incoming attack
        Humiliate,   // STRIP   - Humiliate other player
        Disguise,    // SKIN    - Can't be seen as a quarry/hunter
        Flash,       // BOMB    - Throw a flash bang which stuns other players
        Teleport,    // MAP     - Disappear to another part of the level
        Reveal,      // REVEAL  - Reveal other players to local player

        /// <summary>
        /// Total is 7 because it counts None as well. Arrays sized by it therefore have a slot for
        /// None.
        /// </summary>
        Total
    };
}
