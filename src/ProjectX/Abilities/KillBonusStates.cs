/*
 * Holds boolean flags about conditions around an attacker and a victim, plus one float, as public
 * fields that other code sets and reads directly. The clear methods reset the flags in two groups,
 * attacker and victim, and ClearAll runs both groups.
 */
using UnityEngine;

namespace ProjectX.Abilities
{
    public class KillBonusStates
    {
        public bool attackerInVignette = false;
        public bool attackerDisguised = false;
        public bool hunterNear = false;

        public bool victimInVignette = false;
        public bool victimExposed = false;
        public bool victimFlashed = false;
        public bool victimRevealed = false;

        /// <summary>
        /// Neither clear method resets this value, so it keeps whatever was last assigned.
        /// </summary>
        public float exposureVal = 0f;

        public KillBonusStates()
        {
            
        }

        public void ClearAll()
        {
            ClearAttackerStates();
            ClearVictimStates();
        }
        
        public void ClearAttackerStates()
        {
            attackerInVignette = false;
            attackerDisguised = false;
            hunterNear = false;
        }

        public void ClearVictimStates()
        {
            victimInVignette = false;
            victimExposed = false;
            victimFlashed = false;
            victimRevealed = false;
        }
    }
}
