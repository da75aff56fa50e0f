using SELDELOR.Localisation;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.PlayerXP;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ProjectX.UI
{
    /// <summary>
    /// Animates an XP bar towards a target as XP popups are shown, tracking level boundaries,
    /// divider lines and a delayed level-up animation.
    /// </summary>
    public class UIXPBar : MonoBehaviour
    {
        [SerializeField] private Image xPBar;
        [SerializeField] private Image xPBacking;
        [SerializeField] private TextMeshProUGUI currentLevelText;
        [SerializeField] private TextMeshProUGUI bottomXPText;
        [SerializeField] private TextMeshProUGUI topXPText;
        [SerializeField] private TextMeshProUGUI xpPercentageText;
        [SerializeField] private Image xpBarlinePrefab;
        [SerializeField] private TextMeshProUGUI[] newLevelTexts;
        [SerializeField] private Animator animator;
        [SerializeField] private float levelUpDelay = 0.5f;

        [SerializeField] private float xpPerDivider = 1000.0f;
        [SerializeField] private bool xpBarDividers = true;

        private float currentXP;
        private float targetXP;
        private int   currentLevel;
        private int   xpForThisLevel;
        private int   xpToNextLevel;

        private bool hasLeveledUp;
        private bool hasStartedGainAudio;

        private Coroutine lerpCoroutine;
        private Coroutine delayLevelUpCoroutine;

        private List<Image> dividerLines = new List<Image>();
        /// <summary>
        /// Very large default so a bar started before any popup has set a rate jumps to the target
        /// in one frame.
        /// </summary>
        private float XPPerSecond = 1000000000;

        private void Awake()
        {
            EventHandler.RegisterEvent<XPRewardType, int>(Events.GetEventIDString(EventID.XPAward), OnXPAward);
            EventHandler.RegisterEvent<int, float>(Events.GetEventIDString(EventID.XPPopupShown), OnXPPopupShown);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.XPPopupsComplete), OnXPPopupsComplete);
        }

        private void OnEnable()
        {
            // Coroutines stop when the object is disabled, so a pending gain is resumed when it is
            // enabled again.
            lerpCoroutine = null;
            if (currentXP != targetXP && lerpCoroutine == null)
            {
                if (!hasStartedGainAudio)
                {
                    AkSoundEngine.PostEvent(AK.EVENTS.PLAY_SCOREBARGAIN, gameObject);
                    hasStartedGainAudio = true;
                }
                lerpCoroutine = StartCoroutine(InterpolateXPBar());
            }
        }

        private void OnDestroy()
        {
            if (lerpCoroutine != null)
            {
                StopCoroutine(lerpCoroutine);
                lerpCoroutine = null;
            }

            if (delayLevelUpCoroutine != null)
            {
                StopCoroutine(delayLevelUpCoroutine);
                delayLevelUpCoroutine = null;
            }

            if (hasStartedGainAudio)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_SCOREBARSTOP, gameObject);
                hasStartedGainAudio = false;
            }

            EventHandler.UnregisterEvent<XPRewardType, int>(Events.GetEventIDString(EventID.XPAward), OnXPAward);
            EventHandler.UnregisterEvent<int, float>(Events.GetEventIDString(EventID.XPPopupShown), OnXPPopupShown);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.XPPopupsComplete), OnXPPopupsComplete);
        }

        /// <summary>
        /// Objective awards set the bar immediately without animation; the first award fills in the
        /// level fields because currentLevel starts at 0 and marks no level-up.
        /// </summary>
        private void OnXPAward(XPRewardType type, int newXP)
        {
            if (type == XPRewardType.None)
            {
                UpdateXPBar(newXP);
                // Aligns the target with the new value so the next popup animates from here.
                targetXP = currentXP;

                hasLeveledUp = false;
            }
        }

        private void OnXPPopupShown(int awardedXP, float popupDisplayTime)
        {
            // Snaps the start to the previous target so an unfinished animation does not shift
            // where this award begins.
            currentXP = targetXP;
            targetXP += awardedXP;

            // Calculate the xp per second, e.g. if the popup for 3 seconds and awards 1,000 xp, we want to progress through that xp in that time.
            if (popupDisplayTime != 0)
            {
                XPPerSecond = (awardedXP / popupDisplayTime);
            }
            else
            {
                XPPerSecond = awardedXP;
            }

            // State is updated even while hidden, so OnEnable can animate the difference later.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!hasStartedGainAudio)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_SCOREBARGAIN, gameObject);
                hasStartedGainAudio = true;
            }

            // Calculating the xp bar progress will be done in the InterpolateXPBar method
            if (lerpCoroutine != null)
            {
                StopCoroutine(lerpCoroutine);
            }

            lerpCoroutine = StartCoroutine(InterpolateXPBar());
        }

        private void OnXPPopupsComplete()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (hasStartedGainAudio)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_SCOREBARSTOP, gameObject);
                hasStartedGainAudio = false;
            }

            if (lerpCoroutine != null)
            {
                StopCoroutine(lerpCoroutine);
                lerpCoroutine = null;
            }
            // Forces the final value so the bar is exact even if the animation was cut short.
            UpdateXPBar(targetXP);

            if (hasLeveledUp)
            {
                // We've leveled up - we should lock the bar at max for a delay and the popup another
                hasLeveledUp = false;

                if (delayLevelUpCoroutine != null)
                {
                    StopCoroutine(delayLevelUpCoroutine);
                }
                // hasLeveledUp is set by UpdateXPBar during the animation; the animation is
                // delayed while the bar is shown at its final value.
                delayLevelUpCoroutine = StartCoroutine(ShowLevelUp(levelUpDelay));
            }
        }

        private void UpdateXPBar(float newXPValue)
        {
            // Set the value
            currentXP = newXPValue;

            // Update our level text
            if (currentLevelText != null)
            {
                var baseText = LocalisationManager.GetLocalisedString("Results/PlayerLevel");
                if (baseText != null)
                {
                    currentLevelText.text = string.Format(baseText, currentLevel);
                }
            }

            // Are we over our top xp?
            if (currentXP >= xpToNextLevel)
            {
                bool previouslyLeveledUp = false;
                // A level of 0 means the bounds have not been set yet, so this crossing is setup
                // rather than a level-up.
                if (currentLevel > 0)
                {
                    previouslyLeveledUp = true;
                }

                // We need to get our current level
                currentLevel = PlayerXPManager.Instance.GetPlayerLevel(Mathf.FloorToInt(currentXP));

                // Recalculate next/prev level
                xpForThisLevel = PlayerXPManager.Instance.GetXPToUnlockLevel(currentLevel);
                xpToNextLevel = PlayerXPManager.Instance.GetXPToUnlockLevel(currentLevel + 1);

                // This should always have value - we are recalulating this cap every time we hit our cap
                if (bottomXPText != null)
                {
                    bottomXPText.text = currentLevel.ToString();
                }

                // This should always have value - we are recalulating this cap every time we hit our cap
                if (topXPText != null)
                {
                    topXPText.text = (currentLevel + 1).ToString();
                }

                // Update the XP bar lines to be correct when our xp is outside our bar boundaries
                if (xpBarDividers)
                {
                    UpdateXPBarlines();
                }

                // Update the text fields with the new player level
                if (newLevelTexts != null)
                {
                    for (int i = 0; i < newLevelTexts.Length; ++i)
                    {
                        if (newLevelTexts[i] != null)
                        {
                            newLevelTexts[i].text = currentLevel.ToString();
                        }
                    }
                }

                // We only want to update this level up popup if we just leveled up
                if (previouslyLeveledUp)
                {
                    hasLeveledUp = true;
                }
            }

            // Set xp bar progress
            float xpForLevel = xpToNextLevel - xpForThisLevel;
            if (xpForLevel > 0)
            {
                // Progress within the current level; e.g. bounds 2000 and 5000 with 3500 XP fill
                // the bar to 0.5.
                xPBar.fillAmount = (currentXP - (float)xpForThisLevel) / (float)xpForLevel;
            }
            else
            {
                // If we have no xp for this level, fill the bar
                xPBar.fillAmount = 1.0f;
            }

            // Update the xp percentage text
            if (xpPercentageText != null)
            {
                xpPercentageText.text = string.Format("{0}/{1}", Mathf.Floor(currentXP) - xpForThisLevel, xpToNextLevel - xpForThisLevel);
            }
        }

        private void UpdateXPBarlines()
        {
            // Work out number of fills we should have.
            float xpBarTotal       = xpToNextLevel - xpForThisLevel;
            // Dividers mark each xpPerDivider inside the level; a 3000-XP level with 1000 per
            // divider needs 2 lines, because the bar's right edge stands for the last one.
            int   expectedNumFills = Mathf.CeilToInt(xpBarTotal / xpPerDivider) - 1;

            // We have three outcomes here - we need to create more - or we need to destroy some - or we need to do nothing.
            if (expectedNumFills < 0)
            {
                // If this is less than zero, it just means we don't have a single xpPerDivider available.
                // We will just set this to 0 so we don't destroy anything, or loop through anything below.
                expectedNumFills = 0;
            }

            if (expectedNumFills > dividerLines.Count)
            {
                // We need to instantiate (expectedNumFills - currentNumFills) gameobjects
                // Instantiate the new lines
                while (expectedNumFills > dividerLines.Count)
                {
                    // Create the image and set its parent transform
                    var dividerInst = Instantiate(xpBarlinePrefab);
                    // Parenting to the backing rather than the bar keeps the lines visible
                    // whatever the fill amount, and the resets below undo the prefab's own
                    // transform.
                    dividerInst.rectTransform.SetParent(xPBacking.rectTransform);

                    // Reset everything to be 0/1
                    dividerInst.rectTransform.localPosition = Vector3.zero;
                    dividerInst.rectTransform.localRotation = Quaternion.identity;
                    dividerInst.rectTransform.localScale = Vector3.one;

                    // Add to our list
                    dividerLines.Add(dividerInst);
                }
            }
            else if (expectedNumFills < dividerLines.Count)
            {
                // Destroy (currentNumFills - expectedNumFills) from the back of the list
                for (int i = dividerLines.Count - 1; i >= expectedNumFills; --i)
                {
                    if (dividerLines[i] != null)
                    {
                        Destroy(dividerLines[i].gameObject);
                    }
                    dividerLines.RemoveAt(i);
                }
            }

            // Now we can set the positions;
            float rectWidth = xPBar.rectTransform.rect.width;
            // Positions assume the bar's pivot is centred; each line sits one step further right,
            // e.g. width 300 over 3000 XP puts lines at -50 and +50.
            float xPerDividerNorm = -0.5f * rectWidth; // -0.5x to push to far left
            float xPerDividerPos = (rectWidth / xpBarTotal) * xpPerDivider;
            for (int i = 0; i < dividerLines.Count; ++i)
            {
                var localPos = dividerLines[i].rectTransform.localPosition;
                xPerDividerNorm += xPerDividerPos;
                localPos.x = xPerDividerNorm;
                dividerLines[i].rectTransform.localPosition = localPos;
            }
        }

        private IEnumerator InterpolateXPBar()
        {
            // We should interpolate the xpBar
            while (targetXP != currentXP)
            {
                // MoveTowards never overshoots the target, so the loop ends with an exact equality
                // check.
                float newValue = Mathf.MoveTowards(currentXP, targetXP, Time.deltaTime * XPPerSecond);
                UpdateXPBar(newValue);

                yield return null;
            }

            // Just set the value to our target directly
            UpdateXPBar(targetXP);
            // Cleared so OnEnable can tell that no animation is running.
            lerpCoroutine = null;
        }

        private IEnumerator ShowLevelUp(float delay)
        {
            // Delay before playing the animation
            yield return new WaitForSeconds(delay);
            if (animator != null)
            {
                // Play the actual animation
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_LEVELUP, this.gameObject);
                animator.Play("LevelUp");
            }

            delayLevelUpCoroutine = null;
        }
    }
}
