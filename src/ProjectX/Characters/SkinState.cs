using UnityEngine;

namespace ProjectX.Characters
{
    /// <summary>
    /// Enumeration of character skin states. Representation of the availability of particular costumes to the local player.
    /// </summary>
    public enum SkinState
    {
        None,               // uninitialised state
        Available,          // skin can be used and is available to all players
        Unlocked,           // initialised and unlocked according to player
        Locked,             // initialised and unavailable to the player (requirement not met)
        Disabled,           // skin is disabled and cannot be accessed (should have this flag with a platform dependant tag to allow temporary disabling of sign-on or available states when they arent available)
        /// <summary>
        /// Total counts the states, including None, and is not a state. Unity stores enum fields as
        /// integers, so add new states just before it to keep saved values valid.
        /// </summary>
        Total
    };
}
