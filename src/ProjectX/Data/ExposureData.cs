/*
 * Editor-created tuning asset for the player exposure level: starting and reset levels, how long
 * the exposed state lasts, the cooldown rate while exposure is not rising, and a cap and rules
 * that apply while disguised. Every field is private and exposed through a get-only property, so
 * nothing outside the asset can change the values.
 */
using UnityEngine;

namespace ProjectX.Data
{
    [CreateAssetMenu(fileName = "ExposureData", menuName = "ProjectX/Exposure/ExposureData", order = 1)]
    public class ExposureData : ScriptableObject
    {
        [SerializeField]
        [Range(0.0f, 100.0f)]
        [Header("Exposure")]
        [Tooltip("Player exposure level at the start of a game (and on respawn)")]
        private float startingExposure = 0.0f;

        /// <summary>
        /// The range allows -1 because, per the tooltip, a negative value means keep the current
        /// exposure. The default is 0, so an unedited asset sets exposure to 0 when disguise is
        /// activated.
        /// </summary>
        [SerializeField]
        [Range(-1.0f, 100.0f)]
        [Header("Disaguise")]
        [Tooltip("Player exposure level when they activate the disguise ability- set less than 0 to keep current exposure")]
        private float disguisedStartingExposure;

        /// <summary>
        /// Limited to 99 in the inspector, so the reset level can never reach the top of the 0 to
        /// 100 range used by the other exposure levels.
        /// </summary>
        [Range(0.0f, 99.0f)]
        [SerializeField]
        [Tooltip("Player exposure level when exiting the exposed state")]
        private float resetExposure = 99.0f;

        [SerializeField]
        [Tooltip("Time (in seconds) player stays exposed for before resetting")]
        [Header("Time")]
        private float exposedTime = 1.0f;

        /// <summary>
        /// Works together with cooldownInterval: with the defaults of 0.5 and 0.2, five intervals
        /// pass per 1.0 of interval time, so exposure falls by 2.5 over that span.
        /// </summary>
        [SerializeField]
        [Tooltip("Exposure cooldown amount per cooldown interval (when not increasing)")]
        [Header("Cooldown")]
        private float cooldownAmount = 0.5f;

        [SerializeField]
        [Tooltip("Exposure cooldown interval")]
        private float cooldownInterval = 0.2f;

        [Range(0.0f, 100.0f)]
        [SerializeField]
        [Tooltip("Maximum exposure level allowed while disguised")]
        private float disguisedMaxExposure = 100.0f;
        
        [SerializeField]
        [Tooltip("Allow exposure changes while disguised")]
        private bool allowExposureChangesWhileDisguised = true;

        #region Properties
        public float StartingExposure
        {
            get { return startingExposure; }
        }

        public float ResetExposure
        {
            get { return resetExposure; }
        }

        public float ExposedTime
        {
            get { return exposedTime; }
        }

        public float CooldownAmount
        {
            get { return cooldownAmount; }
        }

        public float CooldownInterval
        {
            get { return cooldownInterval; }
        }

        public float DisguisedStartingExposure
        {
            get { return disguisedStartingExposure; }
        }

        public float DisguisedMaxExposure
        {
            get { return disguisedMaxExposure; }
        }

        public bool AllowExposureChangesWhileDisguised
        {
            get { return allowExposureChangesWhileDisguised; }
        }
        #endregion
    }
}
