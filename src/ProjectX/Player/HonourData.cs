/*
 * Editor-created tuning asset for what happens to players who kill innocents. It sets the kill
 * count before a full stun, maximum stun and cooldown times, multipliers for two curves that map
 * stun stage to time, and warning behaviour below the kill threshold. Every field is private
 * behind a get-only property.
 */
using UnityEngine;

namespace ProjectX.Player
{
    [CreateAssetMenu(fileName = "HonourData", menuName = "ProjectX/Honour/HonourData", order = 1)]
    public class HonourData : ScriptableObject
    {
        [SerializeField]
        [Tooltip("Minimum kills before a player will be stunned.")]
        private int minInnocentKills = 2;

        [Tooltip("Maximum time a player can be stunned.")]
        [SerializeField]
        private int maxStunTime = 300;

        [Tooltip("Maximum time for cooldown to next stage after being stunned.")]
        [SerializeField]
        private int maxCooldownTime = 3000;

        /// <summary>
        /// stunMultiplier and cooldownMultiplier are ints, so these factors can only be whole
        /// numbers.
        /// </summary>
        [SerializeField]
        [Tooltip("Multiplier for Stun Time based on Stun Time Curve.")]
        private int stunMultiplier = 5;

        [SerializeField]
        [Tooltip("Multiplier for Cooldown Time based on Stun Cooldown Time Curve.")]
        private int cooldownMultiplier = 30;

        /// <summary>
        /// Both curves default to an ease-in-out from (0,0) to (100,100), which is symmetric, so
        /// stage 50 evaluates to 50. Multiplied by the default stunMultiplier of 5, that gives 250.
        /// </summary>
        [SerializeField]
        [Tooltip("X: Stun Stage, Y: Stun Time.")]
        private AnimationCurve stunTime = AnimationCurve.EaseInOut(0.0f, 0.0f, 100.0f, 100.0f);

        [SerializeField]
        [Tooltip("X: Stun Stage, Y: Stun Cooldown Time.")]
        private AnimationCurve stunCooldownTime = AnimationCurve.EaseInOut(0.0f, 0.0f, 100.0f, 100.0f);

        /// <summary>
        /// Per the tooltips, warn and warnAndStun are separate flags. With both true by default, a
        /// player below minInnocentKills is warned and stunned for warnStunTime, which is 4.0 by
        /// default.
        /// </summary>
        [SerializeField]
        [Tooltip("Set to true to warn player after killing an innocent but below Min Innocent Kills.")]
        private bool warn = true;

        [Tooltip("Set to true to stun player whilst warning them after they kill an innocent but haven't killed enough to be properly stunned.")]
        [SerializeField]
        private bool warnAndStun = true;

        [Tooltip("Time to stun player when they are being warned.")]
        [SerializeField]
        private float warnStunTime = 4.0f;

        #region Properties
        public int MinInnocentKills
        {
            get { return minInnocentKills; }
        }

        public int MaxStunTime
        {
            get { return maxStunTime; }
        }

        public int MaxCooldownTime
        {
            get { return maxCooldownTime; }
        }

        public int StunMultiplier
        {
            get { return stunMultiplier; }
        }

        public int CooldownMultiplier
        {
            get { return cooldownMultiplier; }
        }

        public AnimationCurve StunTime
        {
            get { return stunTime; }
        }

        public AnimationCurve StunCooldownTime
        {
            get { return stunCooldownTime; }
        }

        public bool Warn
        {
            get { return warn; }
        }

        public bool WarnAndStun
        {
            get { return warnAndStun; }
        }

        public float WarnStunTime
        {
            get { return warnStunTime; }
        }
        #endregion
    }
}
