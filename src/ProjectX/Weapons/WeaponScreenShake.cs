/*
 * Serializable pair of timings for one screen shake, set in the inspector and exposed read-only;
 * WeaponSetData holds one for the attack animation and one for the death animation.
 */
using UnityEngine;

namespace ProjectX.Weapons
{
    /// <summary>
    /// Screen shake data for a Weapon.
    /// </summary>
    [System.Serializable]
    public class WeaponScreenShake
    {
        [Tooltip("The time in the animation that screen shake starts")]
        [SerializeField]
        protected float startTime;

        [Tooltip("The time screen shake lasts for")]
        [SerializeField]
        protected float duration;

        public float StartTime { get { return startTime; } }
        public float Duration { get { return duration; } }
    }
}
