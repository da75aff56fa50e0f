/*
 * Cycles localised hint terms from a UILoadingScreenHintsData asset on a TextMeshPro label, fading
 * each hint out and the next one in. Update runs a three-state machine. In None it waits until
 * hideHintTime. Off lowers alpha to zero and then picks a new hint. On raises alpha back to the
 * level the label had at Awake and schedules the next hide hintDisplayTime seconds later.
 */
using SELDELOR.UI.SceneManagement;
using SELDELOR.Utils;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.UI;
using TMPro;
using UnityEngine;

namespace SELDELOR.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class UILoadingScreenHint : MonoBehaviour
    {
        public bool debug = false;

        public enum FadeState
        {
            None,
            On,
            Off
        }

        [SerializeField]
        private UILoadingScreenHintsData hintsData;

        private TextMeshProUGUI textItem;
        private Localize textLoc;

        [SerializeField] 
        private float hintDisplayTime = 2;
        [SerializeField]
        private float hintFadeTime = 0.25f;

        private float hideHintTime;

        private int currentHint = 0;

        /// <summary>
        /// Alpha read from the label in Awake; fades never go above it.
        /// </summary>
        private float maxAlpha = 1;

        /// <summary>
        /// Starts at Off, so the first frames fade out the hint set in Awake and then pick another.
        /// </summary>
        FadeState hintFadeState = FadeState.Off;

        private void Awake()
        {
            textItem = GetComponent<TextMeshProUGUI>();
            maxAlpha = textItem.alpha;

            textLoc = GetComponent<Localize>();

            UpdateHintText();
            hideHintTime = Time.time + hintDisplayTime;
        }

        private void UpdateHintText()
        {
            // Advances by a random offset from 0 to Count-1 and then wraps once; with 5 hints,
            // current index 3 and offset 4, the index 7 becomes 2. An offset of 0 keeps the same
            // hint.
            currentHint += UnityEngine.Random.Range(0, hintsData.loadingHints.Count);

            if(currentHint >= hintsData.loadingHints.Count)
            {
                currentHint -= hintsData.loadingHints.Count;
            }

            if (textLoc != null)
            {
                textLoc.SetTerm(hintsData.loadingHints[currentHint]);
            }
        }

        private void FadeHintOn()
        {
            if (hintFadeTime > 0)
            {
                // Each frame adds a share of maxAlpha scaled by deltaTime, so a full fade takes
                // about hintFadeTime seconds; with maxAlpha 1, hintFadeTime 0.25 and a 0.02 s
                // frame, alpha rises by 0.08 per frame.
                textItem.alpha = Mathf.Clamp(textItem.alpha + maxAlpha * Time.deltaTime / hintFadeTime, 0, maxAlpha);
            }
            else
            {
                textItem.alpha = maxAlpha;
            }

            // Exact equality works because Clamp returns maxAlpha itself once the sum overshoots.
            if (textItem.alpha == maxAlpha)
            {
                hintFadeState = FadeState.None;
                hideHintTime = Time.time + hintDisplayTime;

                if (debug) Debug.LogFormat("full alpha, hide at {0}, current time is {1}", hideHintTime, Time.time);
            }
        }

        private void FadeHintOff()
        {
            if (hintFadeTime > 0)
            {
                textItem.alpha = Mathf.Clamp(textItem.alpha - maxAlpha * Time.deltaTime / hintFadeTime, 0, maxAlpha);
            }
            else
            {
                textItem.alpha = 0;
            }
            
            // The text is swapped only at zero alpha, so the change is never visible.
            if(textItem.alpha == 0)
            {
                if (debug) Debug.LogFormat("new hint starting to alpha in at {0}", Time.time);

                UpdateHintText();

                hintFadeState = FadeState.On;
            }
        }

        private void Update()
        {
            if (hintFadeState == FadeState.On)
            {
                FadeHintOn();
            }
            else if (hintFadeState == FadeState.Off)
            {
                FadeHintOff();
            }
            else
            {
                if (debug) Debug.LogFormat("waiting to hide at {0}, current time is {1}", hideHintTime, Time.time);

                if (Time.time >= hideHintTime)
                {
                    hintFadeState = FadeState.Off;
                    hideHintTime = 0;
                }
            }
        }
    }
}
