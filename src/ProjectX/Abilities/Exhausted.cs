using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using UnityEngine;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Ability used by guards who responded to alert by p1 slowdown.
    /// </summary>
    public class Exhausted : CharacterAbility
    {
        /// <summary>
        /// Returning false keeps the character from moving while exhausted.
        /// </summary>
        public override bool Move()
        {
            return false;
        }
    }
}
