/*
 * Drives an exposure bar on a 0–100 scale from ExposureValueChanged events, either jumping
 * straight to a value or retargeting a single coroutine that moves the shown value toward it at
 * barFillPerSecond units per second. Every shown value passes through SetExposureHUDElements,
 * which clamps it, posts the full and empty sounds, fills the bar and switches the Normal/Exposed
 * animator state and descriptive term. Alongside, the reward modifier for the incoming value comes
 * from RewardManager and is shown with an "x" or "+" prefix, depending on the score calculation
 * type. GameEnd stops any animation and drops the bar to zero without interpolating.
 */
using SELDELOR.Utils;
using I2.Loc;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using TMPro;
using Opsive.ThirdPersonController;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectX.UI
{
    public class UIExposure : MonoBehaviour
    {
        /// <summary>
        /// Exposed is entered only when the shown value reaches 100; any lower value maps to
        /// Normal.
        /// </summary>
        public enum ExposureState
        {
            None,
            Normal,
            Exposed,
            Total,
        }

        [SerializeField]
        private Image exposureBar;

        [SerializeField]
        private Animator exposureAnim;

        [SerializeField]
        [TermsPopup]
        private string ExposedTerm;

        [TermsPopup]
        [SerializeField]
        private string ExposureBonusTerm;

        /// <summary>
        /// Exposure units per second on the 0–100 scale; at 20, an empty bar takes 5 seconds to
        /// fill.
        /// </summary>
        [SerializeField]
        private float barFillPerSecond = 20.0f;

        [SerializeField]
        private TextMeshProUGUI modifierTypeText;

        [SerializeField]
        private TextMeshProUGUI modifierValueText;

        [SerializeField]
        private CanvasGroup modifierGroup;

        [SerializeField]
        private Animator modifierAnimator;

        [SerializeField]
        private string thresholdAnimationName;

        /// <summary>
        /// Starts at 1, so a first lookup that also returns 1 leaves the modifier text and
        /// animation untouched.
        /// </summary>
        private float currentModifier = 1.0f;

        private int thresholdAnimationHash;

        [SerializeField]
        private Localize modifierDescriptiveText;

        /// <summary>
        /// The value the bar is currently showing, which can lag behind targetExposureValue while
        /// the coroutine runs.
        /// </summary>
        private float currentExposureValue;

        private float targetExposureValue;

        /// <summary>
        /// Non-null while an interpolation is running, which keeps a second coroutine from being
        /// started.
        /// </summary>
        private IEnumerator lerpCoroutine;

        /// <summary>
        /// Set from RewardManager once it can be read; while it is None, each modifier change reads
        /// the calculation type again.
        /// </summary>
        private RewardManager.ExposureScoreTypes currentScoreSetup = RewardManager.ExposureScoreTypes.None;

        private bool lerpToValue = true;
        /// <summary>
        /// The empty sound plays only if the bar falls to 0 from at least this value; for example,
        /// 1.5 → 0 stays silent but 3 → 0 plays it.
        /// </summary>
        private float minToReplayEmpty = 2.0f;
        /// <summary>
        /// Defaults to None, the first enum member, so the call in Awake to set Normal is not
        /// skipped by the same-state guard.
        /// </summary>
        private ExposureState exposureState;

        void Awake()
        {
            SetExposedState(ExposureState.Normal);

            thresholdAnimationHash = Animator.StringToHash(thresholdAnimationName);

            RegisterEvents();

            // Returns early if RewardManager has no instance yet; UpdateMultiplierElement retries
            // later while currentScoreSetup is None.
            UpdateExposureTypeForCurrentCalculationType();
        }

        void OnDestroy()
        {
            UnregisterEvents();

            if (lerpCoroutine != null)
            {
                StopCoroutine(lerpCoroutine);
                lerpCoroutine = null;
            }
        }

        void OnDisable()
        {
            // Unity stops coroutines on a deactivated object, so clear the handle and show the
            // target the animation was heading for.
            if (lerpCoroutine != null)
            {
                lerpCoroutine = null;
                SetExposureHUDElements(targetExposureValue);
            }
        }

        void RegisterEvents()
        {
            EventHandler.RegisterEvent<float, bool>(EventID.ExposureValueChanged.GetEventIDString(), OnExposureValueChanged);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(EventID.StartVignette.GetEventIDString(), OnStartVignette);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(EventID.StopVignette.GetEventIDString(), OnStopVignette);
            EventHandler.RegisterEvent(EventID.GameEnd.GetEventIDString(), OnGameEnd);
        }

        void UnregisterEvents()
        {
            EventHandler.UnregisterEvent<float, bool>(EventID.ExposureValueChanged.GetEventIDString(), OnExposureValueChanged);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(EventID.StartVignette.GetEventIDString(), OnStartVignette);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(EventID.StopVignette.GetEventIDString(), OnStopVignette);
            EventHandler.UnregisterEvent(EventID.GameEnd.GetEventIDString(), OnGameEnd);
        }

        void OnGameEnd()
        {
            // The coroutine is stopped first so that its next frame cannot overwrite the jump to
            // zero below.
            if (lerpCoroutine != null)
            {
                StopCoroutine(lerpCoroutine);
                lerpCoroutine = null;
            }
            OnExposureValueChanged(0, false);
        }

        void OnExposureValueChanged(float newExposureValue, bool useLerp)
        {
            // The comparison is against the value already shown, not the target.
            if (newExposureValue == currentExposureValue)
            {
                return;
            }

            // Uses the final value rather than the interpolated one, so the modifier updates at
            // once while the bar is still animating.
            UpdateMultiplierElement(newExposureValue);

            // Unity cannot start a coroutine on an inactive object, so an inactive HUD takes the
            // immediate path instead.
            if (useLerp && lerpToValue && gameObject.activeInHierarchy)
            {
                if (targetExposureValue != newExposureValue)
                {
                    targetExposureValue = newExposureValue;

                    // A running coroutine reads targetExposureValue on every frame, so changing
                    // the target above is enough to redirect it.
                    if (lerpCoroutine == null)
                    {
                        lerpCoroutine = InterpolateExposureElements();
                        StartCoroutine(lerpCoroutine);
                    }
                }
            }
            else
            {
                SetExposureHUDElements(newExposureValue);
            }
        }

        void UpdateMultiplierElement(float exposureValue)
        {
            float modifier = RewardManager.Instance.GetModifierForExposureValue(exposureValue);

            if (modifier != currentModifier)
            {
                if (modifierValueText != null)
                {
                    // A modifier of 0 hides the modifier group, and the first non-zero value after
                    // it shows the group again.
                    if (modifier == 0.0f)
                    {
                        modifierGroup.alpha = 0.0f;
                    }
                    else if (currentModifier == 0.0f)
                    {
                        modifierGroup.alpha = 1.0f;
                    }

                    // Shows at most one decimal place, so 2.0 appears as "2" and 1.5 as "1.5".
                    modifierValueText.text = modifier.ToString("0.#");

                    if (modifierAnimator != null)
                    {
                        modifierAnimator.Play(thresholdAnimationHash);
                    }
                    currentModifier = modifier;
                }

                if (currentScoreSetup == RewardManager.ExposureScoreTypes.None)
                {
                    UpdateExposureTypeForCurrentCalculationType();
                }
            }
        }

        void UpdateExposureTypeForCurrentCalculationType()
        {
            if (RewardManager.Instance == null)
            {
                return;
            }

            RewardManager.ExposureScoreTypes wantedCalculationScheme = RewardManager.Instance.ExposureScoreCalculation;

            // MultiplyWeapon shows "x" and AddWeapon shows "+"; any other scheme leaves the type
            // text as it was but is still recorded below.
            switch (wantedCalculationScheme)
            {
                case RewardManager.ExposureScoreTypes.MultiplyWeapon:
                    {
                        UpdateModifierType(true, "x");
                    }
                    break;

                case RewardManager.ExposureScoreTypes.AddWeapon:
                    {
                        UpdateModifierType(true, "+");
                    }
                    break;
 
            }

            currentScoreSetup = wantedCalculationScheme;
        }

        void UpdateModifierType(bool makeActive, string inText)
        {
            // Writes the active flag and text only when they differ from what is already set.
            if (modifierTypeText != null)
            {
                if (modifierTypeText.gameObject.activeSelf != makeActive)
                {
                    modifierTypeText.gameObject.SetActive(makeActive);
                }

                if (modifierTypeText.text != inText)
                {
                    modifierTypeText.text = inText;
                }
            }
        }

        IEnumerator InterpolateExposureElements()
        {
            while (targetExposureValue != currentExposureValue)
            {
                // MoveTowards never overshoots and lands exactly on the target, so the loop ends;
                // e.g. from 30 toward 80 with deltaTime 0.05, each step adds 1.
                float newValue = Mathf.MoveTowards(currentExposureValue, targetExposureValue, (Time.deltaTime * barFillPerSecond));

                SetExposureHUDElements(newValue);

                yield return null;
            }

            // Shows the target after the loop ends; clearing the handle afterwards lets the next
            // value change start a new coroutine.
            SetExposureHUDElements(targetExposureValue);

            lerpCoroutine = null;
        }

        void SetExposureHUDElements(float exposureValue)
        {
            if (exposureValue < 0.0f || exposureValue > 100.0f)
            {
                Debug.LogWarningFormat("UIExposure::SetExposureHUDElements - exposureValue ({0}) is not within bounds; clamped!", exposureValue);
                // Clamping happens before the sound checks, so a value of 105 counts as reaching
                // full.
                exposureValue = Mathf.Clamp(exposureValue, 0.0f, 100.0f);
            }

            // Both sound checks compare against the previous shown value, so they must run before
            // currentExposureValue is overwritten below.
            if (currentExposureValue != 100.0f && exposureValue == 100.0f)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_STEALTHFULL, gameObject);
            }
            else if (currentExposureValue >= minToReplayEmpty && exposureValue == 0.0f)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_STEALTHEMPTY, gameObject);
            }

            currentExposureValue = exposureValue;
            exposureBar.fillAmount = currentExposureValue / 100.0f;

            if (currentExposureValue >= 100.0f)
            {
                SetExposedState(ExposureState.Exposed);
            }
            else
            {
                SetExposedState(ExposureState.Normal);
            }
        }

        void SetExposedState(ExposureState newState)
        {
            // This is called every frame during interpolation, and the guard keeps the animation
            // and term from being restarted each time.
            if (newState == exposureState)
            {
                return;
            }

            exposureState = newState;
            bool isExposed = exposureState == ExposureState.Exposed;

            if (isExposed)
            {
                exposureAnim.Play("Exposed");
                modifierDescriptiveText.SetTerm(ExposedTerm);
            }
            else
            {
                exposureAnim.Play("Normal");
                modifierDescriptiveText.SetTerm(ExposureBonusTerm);
            }
        }

        void OnStartVignette(uint playerID, VignetteInteractable vignette)
        {
            if (PlayerManager.Instance != null)
            {
                XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
                // Only update text for the local player
                if (localPlayer != null && localPlayer.PlayerID == playerID && !localPlayer.IsAIControlled)
                {
                    if (exposureState != ExposureState.Exposed)
                    {
                        // Only update if the exposed state isn't yet shown
                        modifierDescriptiveText.SetTerm(ExposureBonusTerm);
                    }
                }
            }
        }

        void OnStopVignette(uint playerID, VignetteInteractable vignette)
        {
        }
    }
}
