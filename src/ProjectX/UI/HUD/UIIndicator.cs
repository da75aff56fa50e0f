/*
 * Keeps a HUD marker on a canvas in step with a world object, the indicatee. The Indicatee setter
 * must run first, because it resolves the anchor transform that UpdateIndicator needs. Each
 * UpdateIndicator call projects that anchor into canvas space. When the anchor is off screen, the
 * marker moves to a circle of the given radius, placed by the target's horizontal bearing from the
 * local player plus the camera yaw. The call then eases scale by distance and alpha by line of
 * sight, using UINetworkManager.Instance.IndicatorData. Last, a subclass chooses which of the five
 * images to show.
 */
namespace ProjectX.UI.HUD
{
    using Camera = UnityEngine.Camera;
    using ProjectX.Player;
    using ProjectX.Networking;
    using SELDELOR.Utils;

    using UnityEngine;
    using UnityEngine.UI;

    
    public abstract class UIIndicator : MonoBehaviour
    {
        /// <summary>
        /// Shared by every indicator; when true, each ShowAll call is logged against the indicatee.
        /// </summary>
        public static bool debug = false;

        [Tooltip("Reference to Rays image if used.")]
        [SerializeField]
        private Image rays = null;
        [Tooltip("Reference to Background image if used.")]
        [SerializeField]
        private Image background = null;
        [Tooltip("Reference to Fill image if used.")]
        [SerializeField]
        private Image fill = null;
        [Tooltip("Reference to Icon image if used.")]
        [SerializeField]
        protected Image icon = null;
        [Tooltip("Reference to Pointer image if used.")]
        [SerializeField]
        private Image pointer = null;

        [Tooltip("Indicator Type.")]
        [SerializeField]
        private IndicatorType indicatorKind = IndicatorType.None;

        private uint playerID;

        [Tooltip("Indicatee Game Object.")]
        [SerializeField]
        private GameObject indicatee = null;

        private uint indicateeID;

        private RectTransform rectTransform = null;

        /// <summary>
        /// Anchor that UpdateIndicator projects and measures from. It stays null until Indicatee is
        /// given a non-null object, and UpdateIndicator returns false while it is null.
        /// </summary>
        private Transform indicateeWorldTransform = null;

        [Tooltip("True if this Indicator is Initialised.")]
        [SerializeField]
        private bool isInitialised = false;

        /// <summary>
        /// The current values are eased toward the target values a little on each call, so they
        /// carry state from frame to frame.
        /// </summary>
        private float currentScale = 1.0f;
        private float targetScale = 1.0f;
        private float currentAlpha = 1.0f;
        private float targetAlpha = 1.0f;

        public IndicatorType IndicatorKind
        {
            get { return indicatorKind; }
            set { indicatorKind = value; }
        }

        public uint PlayerID
        {
            get
            {
                return playerID;
            }
            set
            {
                playerID = value;
            }
        }

        public GameObject Indicatee
        {
            get { return indicatee; }
            // Anchor lookup order: first an Indicator component in the children whose IsUsable is
            // true, then a child named "Indicator", then the object's own transform with a
            // warning. OnIndicateeSet runs even when the value is null.
            set
            {
                indicatee = value;
                if (indicatee != null)
                {
                    Indicator indicatorComponent = indicatee.gameObject.GetComponentInChildren<Indicator>();
                    if (indicatorComponent != null && indicatorComponent.IsUsable)
                    {
                        indicateeWorldTransform = indicatorComponent.transform;
                    }
                    else
                    {
                        Transform subTransform = indicatee.transform.Find("Indicator");
                        if (subTransform != null)
                        {
                            indicateeWorldTransform = subTransform;
                        }
                        else
                        {
                            indicateeWorldTransform = indicatee.transform;
                            Debug.LogWarning("Couldn't find Indicator child or component so using position of: " + indicatee.name);
                        }
                    }
                }
                OnIndicateeSet();
            }
        }

        public uint IndicateeID
        {
            get { return indicateeID; }
            set { indicateeID = value; }
        }

        public bool IsInitialised
        {
            get { return isInitialised; }
            set { isInitialised = value; }
        }

        protected virtual void Awake()
        {
            // Caches the RectTransform moved by UpdateIndicator, then hides every image until the
            // first update picks which ones to show.
            rectTransform = GetComponent<RectTransform>();
            ShowAll(false);
        }

        public virtual void ShowAll(bool shouldShow)
        {
            if (debug) { Debug.LogFormat(indicatee, "ShowAll - Indicatee: {0}, Show: {1}", indicatee.name, shouldShow); }
            Show(shouldShow, shouldShow, shouldShow, shouldShow, shouldShow);
        }

        /// <summary>
        /// Each image is null-checked, so a prefab may leave out any of the five.
        /// </summary>
        protected void Show(bool showRays, bool showBackground, bool showFill, bool showIcon, bool showPointer)
        {
            if (rays) { rays.enabled = showRays; }
            if (background) { background.enabled = showBackground; }
            if (fill) { fill.enabled = showFill; }
            if (icon) { icon.enabled = showIcon; }
            if (pointer) { pointer.enabled = showPointer; }
        }

        protected abstract void ShowOnScreen();
        protected abstract void ShowOffScreen();
        

        protected virtual void OnIndicateeSet() { }

        /// <summary>
        /// Exponential ease: each call moves currentAlpha by the fraction deltaTime * AlphaSpeed
        /// toward the target. Example: current 1, target 0.4, deltaTime 0.02, speed 5 gives
        /// fraction 0.1, so the result is 0.94. Mathf.Lerp clamps that fraction to 1, so a large
        /// step snaps straight to the target. The alpha is written to each CanvasRenderer, which
        /// leaves the Image colours unchanged.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            targetAlpha = alpha;
            currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * UINetworkManager.Instance.IndicatorData.AlphaSpeed);

            SetImageAlpha(rays, currentAlpha);
            SetImageAlpha(background, currentAlpha);
            SetImageAlpha(fill, currentAlpha);
            SetImageAlpha(icon, currentAlpha);
            SetImageAlpha(pointer, currentAlpha);
        }
        private void SetImageAlpha(Image img, float alpha)
        {
            if(img != null)
            {
                img.canvasRenderer.SetAlpha(alpha);
            }
        }

        /// <summary>
        /// Same easing as SetAlpha, driven by ScaleSpeed. The scale is applied to x and y of each
        /// image, and z is held at 1.
        /// </summary>
        private void SetScale(float scale)
        {
            targetScale = scale;
            currentScale = Mathf.Lerp(currentScale, targetScale, Time.deltaTime * UINetworkManager.Instance.IndicatorData.ScaleSpeed);

            SetImageScale(rays, currentScale);
            SetImageScale(background, currentScale);
            SetImageScale(fill, currentScale);
            SetImageScale(icon, currentScale);
            SetImageScale(pointer, currentScale);
        }
        private void SetImageScale(Image img, float scale)
        {
            if(img != null)
            {
                Vector3 tempScale = img.transform.localScale;
                tempScale = new Vector3(scale, scale, 1.0f);
                img.transform.localScale = tempScale;
            }
        }

        /// <summary>
        /// Returns true only when the anchor is on screen. A missing anchor, player, manager or
        /// IndicatorData also returns false, before anything is moved.
        /// </summary>
        public virtual bool UpdateIndicator(XPlayer localPlayer, Camera camera, RectTransform canvasTransform, float offScreenRadius, float screenPercentForOnScreen)
        {
            if (indicateeWorldTransform == null || localPlayer == null)
            {
                return false;
            }

            if(UINetworkManager.Instance == null || UINetworkManager.Instance.IndicatorData == null)
            {
                return false;
            }

            bool isOnScreen = false;
            Vector3 updatedPosition = CameraUtils.WorldToCanvasPosition(canvasTransform, camera, indicateeWorldTransform.position, out isOnScreen, screenPercentForOnScreen);
            if (!isOnScreen)
            {                
                // y is zeroed so only the horizontal bearing counts. Vector3.Angle from world +Z
                // is unsigned (0 to 180), so it is negated for targets on the +X side. Example: a
                // target due east gives 90, then -90. With a camera yaw of 90 the total is 0, the
                // same angle as a target dead ahead of an unrotated camera.
                Vector3 direction = indicateeWorldTransform.position - localPlayer.transform.position;
                direction.y = 0.0f;
                float a = Vector3.Angle(new Vector3(0.0f, 0.0f, 1.0f), direction);
                if (direction.x > 0.0f)
                {
                    a *= -1;
                }

                updatedPosition.x = 0.0f;
                updatedPosition.y = offScreenRadius;
                updatedPosition.z = 0.0f;
                updatedPosition = MathUtils.RotateAroundZ(updatedPosition, (a + camera.transform.rotation.eulerAngles.y) * Mathf.Deg2Rad);
            }
            // Zeroed for on-screen results too, so the marker always stays in the canvas plane.
            updatedPosition.z = 0.0f;
            rectTransform.localPosition = updatedPosition;

            // Squared limits are compared with sqrMagnitude, so no square root is needed.
            float scaleDistMinSQR = (UINetworkManager.Instance.IndicatorData.ScaleDistMin * UINetworkManager.Instance.IndicatorData.ScaleDistMin);
            float scaleDistMaxSQR = (UINetworkManager.Instance.IndicatorData.ScaleDistMax * UINetworkManager.Instance.IndicatorData.ScaleDistMax);
            // If off screen - deactivate the scaling;
            if (!isOnScreen && UINetworkManager.Instance.IndicatorData.DisableScaleOffScreen)
            {
                SetScale(UINetworkManager.Instance.IndicatorData.OffScreenScale);
            }
            else if (scaleDistMinSQR > 0.0f || scaleDistMaxSQR > 0.0f)
            {
                float sqrMagToIndicatee = (indicateeWorldTransform.position - localPlayer.transform.position).sqrMagnitude;
                if (sqrMagToIndicatee >= scaleDistMaxSQR)
                {
                    SetScale(UINetworkManager.Instance.IndicatorData.ScaleMin);
                }
                else if (sqrMagToIndicatee <= scaleDistMinSQR)
                {
                    SetScale(UINetworkManager.Instance.IndicatorData.ScaleMax);
                }
                else
                {
                    // Convert distance to a 0-1 range
                    float scale = UINetworkManager.Instance.IndicatorData.ScaleMax - ((sqrMagToIndicatee - scaleDistMinSQR) / (scaleDistMaxSQR - scaleDistMinSQR));
                    scale = Mathf.Clamp(scale, UINetworkManager.Instance.IndicatorData.ScaleMin, UINetworkManager.Instance.IndicatorData.ScaleMax); 
                    SetScale(scale);
                }
            }

            // Alpha is only updated when the local player has a CharacterSight; otherwise the last
            // eased alpha stays.
            AI.CharacterSight sightComponent = Opsive.ThirdPersonController.Utility.GetComponentForType<AI.CharacterSight>(localPlayer.gameObject);
            if(sightComponent != null)
            {
                if(sightComponent.CanSee(indicateeWorldTransform.gameObject, false, false))
                {
                    SetAlpha(UINetworkManager.Instance.IndicatorData.FadeLOS);
                }
                else
                {
                    SetAlpha(UINetworkManager.Instance.IndicatorData.FadeNotLOS);
                }
            }


            // Runs after position, scale and alpha are set. It must come before the pointer check,
            // because the subclass decides whether the pointer is enabled.
            if (isOnScreen)
            {
                ShowOnScreen();
            }
            else
            {
                ShowOffScreen();
            }

            // Signed angle between canvas up and the marker's position. Example: a marker at (r,
            // 0) gives 90, negated to -90, which turns an up-drawn pointer to face right, outward
            // from the centre.
            if (pointer && pointer.enabled)
            {
                float a = Vector3.Angle(new Vector3(0.0f, 1.0f, 0.0f), updatedPosition);
                if (updatedPosition.x > 0.0f)
                {
                    a *= -1;
                }

                pointer.rectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, a);
            }

            return isOnScreen;
        }
    }
}
