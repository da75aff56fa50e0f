/*
 * Serializable band pairing a comparison range with a reward modifier. Its tooltips make the range
 * min-inclusive and max-exclusive, and the default modifier is 1.0.
 */
using UnityEngine;

namespace ProjectX.CoreGameLoop
{
    [System.Serializable]
    internal class RewardModifier
    {
        /// <summary>
        /// Defaults to 0, so an unedited band covers values from 0 up to but not including 100.
        /// </summary>
        [SerializeField]
        [Tooltip("Min inclusive value")]
        private float minCompareVal;
        [SerializeField]
        [Tooltip("Max exclusive value")]
        private float maxCompareVal = 100.0f;
        [SerializeField]
        [Tooltip("modifier for the reward")]
        private float modifierValue = 1.0f;

        #region Properties

        public float MinCompareVal
        {
            get { return minCompareVal; }
        }

        public float MaxCompareVal
        {
            get { return maxCompareVal; }
        }

        public float ModifierValue
        {
            get { return modifierValue; }
        }
        #endregion
    }
}
