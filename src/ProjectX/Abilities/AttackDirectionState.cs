namespace ProjectX.Abilities
{
    /// <summary>
    /// Enum to allow for easy description of the different FSM states available to the AttackDirectionState class.
    /// </summary>      
    public enum AttackDirectionState
    {
        None,               // default, no motion
        /// <summary>
        /// This is the only directional value. New directions go after it so existing numbers stay
        /// the same.
        /// </summary>
        AttackFromFront,
    }
}
