/*
 * Editor-created tuning asset for on-screen indicators. It sets a distance window that maps to a
 * scale window, interpolation speeds for scale and alpha, an off-screen scale override, and alpha
 * levels for when the indicator is or isn't in the local player's line of sight. All values are
 * read through get-only properties.
 */
using UnityEngine;

namespace ProjectX.Data
{
    [CreateAssetMenu(fileName = "IndicatorData", menuName = "ProjectX/UI/IndicatorData", order = 1)]
    public class IndicatorData : ScriptableObject
    {
        /// <summary>
        /// scaleDistMin, scaleDistMax, scaleMin and scaleMax all default to 0, so an unedited asset
        /// has an empty distance window and zero scale bounds. Nothing here makes either minimum
        /// stay at or below its maximum.
        /// </summary>
        [Range(0.0f, 100f)]
        [SerializeField]
        [Header("Scale")]
        [Tooltip("Minimum distance for scale changes.")]
        private float scaleDistMin;

        [Tooltip("Maximum distance for scale changes.")]
        [Range(0.0f, 100f)]
        [SerializeField]
        private float scaleDistMax;

        [Tooltip("Minimum possible value for scale.")]
        [Range(0f, 2f)]
        [SerializeField]
        private float scaleMin;

        [Tooltip("Maximum possible value for scale.")]
        [SerializeField]
        [Range(0f, 2f)]
        private float scaleMax;

        [Tooltip("Set to true to disable scale chaning when off screen.")]
        [SerializeField]
        private bool disableScaleOffScreen;

        /// <summary>
        /// Neither speed has a Range attribute; both default to 5.
        /// </summary>
        [Tooltip("Speed to interpolate changes to scale.")]
        [SerializeField]
        private float scaleSpeed = 5f;

        /// <summary>
        /// Per its tooltip this only applies when disableScaleOffScreen is true; unlike the scale
        /// bounds it has no Range limit.
        /// </summary>
        [SerializeField]
        [Tooltip("Scale to use when off screen when disableScaleOffScreen is true.")]
        private float offScreenScale = 1f;

        /// <summary>
        /// fadeLOS and fadeNotLOS have no Range attribute, so the inspector accepts values outside
        /// 0 to 1.
        /// </summary>
        [Tooltip("Alpha when Indicator in Line of Sight of Local Player.")]
        [SerializeField]
        [Header("Alpha")]
        private float fadeLOS = 1f;

        [SerializeField]
        [Tooltip("Alpha when Indicator not in Line of Sight of Local Player.")]
        private float fadeNotLOS = 0.5f;

        [SerializeField]
        [Tooltip("Speed to interpolate changes to alpha.")]
        private float alphaSpeed = 5f;

        #region Properties

        public float ScaleDistMin
        {
            get { return scaleDistMin; }
        }

        public float ScaleDistMax
        {
            get { return scaleDistMax; }
        }

        public float ScaleMin
        {
            get { return scaleMin; }
        }

        public float ScaleMax
        {
            get { return scaleMax; }
        }

        public float ScaleSpeed
        {
            get { return scaleSpeed; }
        }

        public bool DisableScaleOffScreen
        {
            get { return disableScaleOffScreen; }
        }

        public float OffScreenScale
        {
            get { return offScreenScale; }
        }

        public float FadeLOS
        {
            get { return fadeLOS; }
        }

        public float FadeNotLOS
        {
            get { return fadeNotLOS; }
        }

        public float AlphaSpeed
        {
            get { return alphaSpeed; }
        }
        #endregion
    }
}
