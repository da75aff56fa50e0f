/*
 * Shows a score board for a requested time by fading a CanvasGroup in, holding it, then fading it
 * out. A float event with the total active time starts the sequence. A new event stops any running
 * sequence and starts again from the current alpha. The fade-in and fade-out each take a fixed
 * ratio of the active time. Editor validation keeps the two ratios summing to at most 1, so the
 * hold time is not negative.
 */
using System.Collections;
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;


namespace SELDELOR.UI
{
    /// <summary>
    /// Handles the fading in/out of the score panel showing when the player dies
    /// </summary>
    public class UIScoreDeathControl : MonoBehaviour
    {
        [Tooltip("The canvas group that fades the score board in and out")]
        [SerializeField]
        CanvasGroup ScoreCanvasGroup = default;


        /// <summary>
        /// Handle to the most recently started fade, kept so that a later show request can stop it
        /// first.
        /// </summary>
        Coroutine fadingCoroutine = null;


        [Range(0f, 1f)]
        [Tooltip("What portion of the active time is spent fading in")]
        [SerializeField]
        float ratioFadeIn = 0.2f;

        [Range(1f, 0f)]
        [Tooltip("What portion of the active time is spent fading out")]
        [SerializeField]
        float ratioFadeOut = 0.2f;


        #region Event Function

        private void Awake()
        {
            EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.ShowHudScoreBoard), ShowScoreScreen);
        }


        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.ShowHudScoreBoard), ShowScoreScreen);
        }

        #endregion


        /// <summary>
        /// Starts the fading process
        /// </summary>
        /// <param name="activeTime"></param>
        void ShowScoreScreen(float activeTime)
        {
            if (fadingCoroutine != null)
            {
                StopCoroutine(fadingCoroutine);
                fadingCoroutine = null;
            }

            fadingCoroutine = StartCoroutine(FadeUpdate(activeTime));
        }


        /// <summary>
        /// Does the fading
        /// </summary>
        /// <param name="activeTime">Total time that the screen should be on for</param>
        /// <returns></returns>
        IEnumerator FadeUpdate(float activeTime)
        {
            // Example: an activeTime of 5 with both ratios at 0.2 gives 1 second of fade-in, 3 of
            // hold and 1 of fade-out.
            float fadeInTime = ratioFadeIn * activeTime;
            float fadeOutTime = ratioFadeOut * activeTime;
            float waitTime = activeTime - (fadeOutTime + fadeInTime);

            // The start time is taken before the one-frame wait, so that frame counts toward the
            // fade-in.
            double phaseStartTime = Time.time;

            // Wait 1 frame to allow the menu to open before updating
            yield return null;


            // Fade in
            if (fadeInTime > 0)
            {
                while (Time.time - phaseStartTime < fadeInTime)
                {
                    float currentProgress = (float)(Time.time - phaseStartTime) / fadeInTime;

                    // Alpha only rises here, so a restart while the board is already visible keeps
                    // its opacity instead of dropping back to the ramp.
                    if (ScoreCanvasGroup.alpha < currentProgress)
                    {
                        ScoreCanvasGroup.alpha = currentProgress;
                    }

                    yield return null;
                }
            }

            // Snaps to full opacity, which also covers a fade-in time of zero, where the loop is
            // skipped.
            if (ScoreCanvasGroup.alpha < 1)
            {
                ScoreCanvasGroup.alpha = 1;
            }


            // Wait
            yield return new WaitForSeconds(waitTime);


            // Fade out
            phaseStartTime = Time.time;

            if (fadeOutTime > 0)
            {
                while (Time.time - phaseStartTime < fadeOutTime)
                {
                    float currentProgress = 1f - (((float)(Time.time - phaseStartTime)) / fadeOutTime);

                    // Alpha only falls during the fade-out, which mirrors the fade-in guard.
                    if (ScoreCanvasGroup.alpha > currentProgress)
                    {
                        ScoreCanvasGroup.alpha = currentProgress;
                    }

                    yield return null;
                }
            }

            // Ends fully transparent even when the fade-out loop is skipped or stops just short of
            // zero.
            if (ScoreCanvasGroup.alpha > 0f)
            {
                ScoreCanvasGroup.alpha = 0f;
            }
        }


        private void OnValidate()
        {
            // The fade up/down ratio shouldn't go over 100%, so rescale
            if(ratioFadeIn + ratioFadeOut > 1f)
            {
                // Example: ratios of 0.8 and 0.4 overshoot by 0.2, so each drops by 0.1, to 0.7
                // and 0.3.
                float deltaOverload = ratioFadeIn + ratioFadeOut - 1f;
                ratioFadeIn -= deltaOverload * 0.5f;
                ratioFadeOut -= deltaOverload * 0.5f;
            }
        }
    }

}
