/*
 * Shows a 0–100 exposure value as a row of score elements that fill in order, and toggles a
 * hidden-state label while the local player is in a vignette. Handlers are registered in Awake and
 * removed in OnDestroy, so events still arrive while the object is disabled. The score elements
 * are switched on once the server config is known. Every display update goes through
 * SetStealthHUDElements, which needs that config and keeps the last applied value for sound cues
 * and interpolation.
 */
using System.Collections;
using System.Collections.Generic;
using SELDELOR.Localisation;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using ProjectX.Player;
using ServerConfigList;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.UI
{
    public class UIStealth : MonoBehaviour
    {
        /// <summary>
        /// Filled from index 0 upward; each element covers an equal share of the 0–100 range.
        /// </summary>
        [SerializeField] private List<UIScoreElement> scoreElements;
        [SerializeField] private TextMeshProUGUI vignetteHiddenText;

        /// <summary>
        /// Last clamped value shown. It is compared against each new value to detect reaching
        /// exactly 0 or 100, and it is the start point of interpolation.
        /// </summary>
        private float currentStealthValue;
        private Coroutine             lerpCoroutine;
        
        private bool lerpToValue;

        #region Unity Callbacks
        private void Awake()
        {
            // Deactivate the vignetteHiddenText by default
            if (vignetteHiddenText != null)
            {
                vignetteHiddenText.enabled = false;
            }

            RegisterEvents();
        }

        private void OnDestroy()
        {
            UnregisterEvents();
        }
        #endregion


        #region Event Registeration
        private void RegisterEvents()
        {
            EventHandler.RegisterEvent<float, bool>(Events.GetEventIDString(EventID.ExposureValueChanged), OnStealthValueChanged);

            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnStartVignette);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), OnStopVignette);

            // If the config already exists the elements are shown now; otherwise this waits for
            // the sync event, whose handler then unregisters itself.
            if (ServerConfigManager.Instance.CurrentServerConfig != null)
            {
                OnServerConfigSynced();
            }
            else
            {
                EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnServerConfigSynced);
            }
        }

        private void UnregisterEvents()
        {
            EventHandler.UnregisterEvent<float, bool>(Events.GetEventIDString(EventID.ExposureValueChanged), OnStealthValueChanged);
            // Removed here as well because the handler only unregisters itself if the sync event
            // actually fired.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnServerConfigSynced);

            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnStartVignette);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), OnStopVignette);
        }
        #endregion


        #region Event Callbacks
        private void OnStealthValueChanged(float newStealthValue, bool useLerp)
        {
            // Coroutines cannot start on an inactive GameObject, so an inactive HUD always applies
            // the value directly.
            if (gameObject.activeInHierarchy && lerpToValue)
            {
                if (lerpCoroutine != null)
                {
                    StopCoroutine(lerpCoroutine);
                    lerpCoroutine = null;
                }

                StartCoroutine(InterpolateStealthElements(newStealthValue));
            }
            else
            {
                SetStealthHUDElements(newStealthValue);
            }
        }

        private void OnServerConfigSynced()
        {
            // Unregisters first so the activation runs once per sync.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnServerConfigSynced);

            for (int i = 0; i < scoreElements.Count; ++i)
            {
                scoreElements[i].gameObject.SetActive(true);
            }
        }

        private IEnumerator InterpolateStealthElements(float newStealthValue)
        {
            float startTime = Time.time;
            float startStealthValue = currentStealthValue;

            // Updates every frame for 0.25 seconds, then the write after the loop lands exactly on
            // newStealthValue regardless of frame timing.
            while (Time.time < startTime + 0.25f)
            {
                float newValue = Mathf.Lerp(startStealthValue, newStealthValue, Time.time - startTime);
                SetStealthHUDElements(newValue);

                yield return null;
            }

            SetStealthHUDElements(newStealthValue);
        }
        #endregion

        private void SetStealthHUDElements(float stealthValue)
        {
            if (ServerConfigManager.Instance == null)
            {
                Debug.LogError("UIStealth - SetStealthHUDElements - ServerConfigManager Instance is NULL!");
                return;
            }

            if (ServerConfigManager.Instance.CurrentServerConfig == null)
            {
                Debug.LogError("UIStealth - SetStealthHUDElements - ServerConfigManager.CurrentServerConfig is NULL!");
                return;
            }

            // Out-of-range input is logged and clamped rather than rejected, so values such as -5
            // or 130 display as 0 or 100.
            if (stealthValue < 0f || stealthValue > 100f)
            {
                Debug.LogWarningFormat("UIStealth::SetStealthHUDElements - stealthValue ({0}) is not within bounds; clamped!", stealthValue);
                stealthValue = Mathf.Clamp(stealthValue, 0.0f, 100f);
            }

            // Play audio cues when stealth is full and empty
            if (currentStealthValue != 100.0f && stealthValue == 100.0f)
            {
                // Stealth has just filled
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_STEALTHFULL, gameObject);
            }
            else if (currentStealthValue != 0.0f && stealthValue == 0.0f)
            {
                // Stealth is now empty
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_STEALTHEMPTY, gameObject);
            }

            // Stored after the cue checks so they compare against the previous value; a value held
            // at 100 posts the full cue only once.
            currentStealthValue = stealthValue;

            // We need to calculate the percentage of each individual driplet, and remember that we start at 0
            float dropletPercentage = 100.0f / scoreElements.Count; // max stealth / num score droplets
            // With 5 elements each covers 20: a value of 55 gives 2 full elements and a remainder
            // of 15, so element 2 is set to 15/20 = 0.75 and elements 3 and 4 are emptied.
            int numFullyFilled = (int)(stealthValue / dropletPercentage);
            // The remainder is truncated to whole units, so 40.5 with 20-unit elements leaves no
            // partial element and 59.5 shows 19/20.
            int fillPercentage = (int)(stealthValue % dropletPercentage);

            // We need to loop through, and make sure all of the indicies below are replaced
            int i = 0;
            for (i = 0; i < numFullyFilled; ++i)
            {
                scoreElements[i].SetFillPercentage(1.0f);
            }

            // At 100 with 5 elements numFullyFilled is 5 and the remainder 0, so every element is
            // full and this block is skipped.
            if (fillPercentage != 0)
            {
                scoreElements[i].SetFillPercentage(fillPercentage / dropletPercentage);
                i++;
            }

            // Loop through the rest of the score elements and set them to empty - if we didn't set any of the elements above
            if (i < scoreElements.Count)
            {
                for (int k = i; k < scoreElements.Count; ++k)
                {
                    // Only active elements are emptied, so ones still hidden before config sync
                    // are left untouched; the full and partial writes above do not check this.
                    if (scoreElements[k].gameObject.activeSelf)
                    {
                        scoreElements[k].SetFillPercentage(0.0f);
                    }
                }
            }
        }

        private void OnStartVignette(uint playerID, VignetteInteractable vignette)
        {
            // The label changes only for the local, human-controlled player; events for other
            // players or AI are ignored.
            XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();

            // Enable vignetteHiddenText if the player is the local one only.
            if (localPlayer != null && localPlayer.PlayerID == playerID && !localPlayer.IsAIControlled && vignetteHiddenText != null)
            {
                vignetteHiddenText.enabled = true;
            }
        }

        private void OnStopVignette(uint playerID, VignetteInteractable vignette)
        {
            XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();

            // Disable vignetteHiddenText if the player is the local one only.
            if (localPlayer != null && localPlayer.PlayerID == playerID && !localPlayer.IsAIControlled && vignetteHiddenText != null)
            {
                vignetteHiddenText.enabled = false;
            }
        }
    }
}
