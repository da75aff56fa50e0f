/*
 * Queues XP reward types announced through the XPAward event and shows them one at a time in an
 * animated panel, each for popupDisplayTime seconds. OnXPAward appends to xpRewardList and calls
 * ShowPopup, which proceeds only while the panel is hidden. ShowPopup takes the first reward the
 * PlayerXPManager can describe, fills in the localised name and amount, shows the panel and sets
 * hideTime. The HidePopup coroutine hides the panel once hideTime passes, shows the next queued
 * reward once the panel is hidden again, and raises XPPopupsComplete when the queue is empty and
 * the panel is hidden. Deactivation stops the coroutine, so OnEnable restarts it.
 */
using SELDELOR.Localisation;
using SELDELOR.Utils;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.PlayerXP;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectX.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIXPPopup : MonoBehaviour
    {
        [SerializeField]
        private Localize XPAwardName;
        [SerializeField]
        private TextMeshProUGUI XPAwardAmoutText;
        [SerializeField]
        private SELDELOR.UI.UIAnimatedPanel animatedPanel;
        [SerializeField]
        private float popupDisplayTime = 4;

        /// <summary>
        /// Absolute Time.time at which the current popup should start hiding; 0 means no hide is
        /// pending, which HidePopup reads as ready for the next reward.
        /// </summary>
        private float hideTime;
        private Coroutine hidePopupCR;
        /// <summary>
        /// Set by OnDisable when a hide coroutine was running, so that OnEnable knows to start a
        /// new one.
        /// </summary>
        private bool resumeHidePopup;

        /// <summary>
        /// First-in, first-out queue of reward types not yet shown; ShowPopup removes entries from
        /// the front.
        /// </summary>
        private List<PlayerXP.XPRewardType> xpRewardList = new List<PlayerXP.XPRewardType>();

        private void Awake()
        {
            // Registered in Awake and removed only in OnDestroy, so rewards keep queuing while the
            // object is inactive and are shown after it is enabled again.
            EventHandler.RegisterEvent<PlayerXP.XPRewardType, int>(Events.GetEventIDString(EventID.XPAward), OnXPAward);
        }

        private void OnEnable()
        {
            ShowPopup();

            // Resumes hiding a popup left on screen when the object was deactivated.
            if (hidePopupCR == null && resumeHidePopup)
            {
                hidePopupCR = StartCoroutine(HidePopup());
            }
            resumeHidePopup = false;
        }

        private void OnDisable()
        {
            // Unity stops coroutines on deactivation, so the handle is no longer running.
            resumeHidePopup = hidePopupCR != null;
            hidePopupCR = null;
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<PlayerXP.XPRewardType, int>(Events.GetEventIDString(EventID.XPAward), OnXPAward);

            if (hidePopupCR != null)
            {
                StopCoroutine(hidePopupCR);
                hidePopupCR = null;
            }
        }

        // called with no xp reward so ignore
        private void OnXPAward(PlayerXP.XPRewardType type, int newXP)
        {
            if (type != XPRewardType.None)
            {
                xpRewardList.Add(type);

                // if this game object is active then show the popup
                if (isActiveAndEnabled)
                {
                    ShowPopup();
                }
            }
        }

        private void ShowPopup()
        {
            // if already in animation
            if (!animatedPanel.isHidden())
            {
                return;
            }

            PlayerXP.XPReward reward = null;
            // Drops entries from the front until one resolves to reward info, so types the manager
            // returns null for are discarded unseen; if the queue runs out first, reward stays
            // null and nothing is shown.
            while (xpRewardList.Count > 0 && reward == null)
            {
                reward = Singleton<PlayerXPManager>.Instance.GetXPRewardInfo(xpRewardList[0]);
                xpRewardList.RemoveAt(0);
            }

            if (reward == null)
            {
                return;
            }

            if (XPAwardName)
            {
                XPAwardName.SetTerm(reward.term);
            }

            if (XPAwardAmoutText != null)
            {
                string str = LocalisationManager.GetLocalisedString("Results/XPAmount");

                if (str != null)
                {
                    XPAwardAmoutText.text = string.Format(str, reward.value);
                }
            }

            // Show
            animatedPanel.ShowAnimate();

            // Example: shown at Time.time 10 with popupDisplayTime 4, HidePopup calls HideAnimate
            // on the first frame at or after 14.
            hideTime = Time.time + popupDisplayTime;

            // if not already hiding
            if (hidePopupCR == null)
            {
                // Only one hide loop runs at a time; a reward shown while it is running only moves
                // hideTime.
                hidePopupCR = StartCoroutine(HidePopup());
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.XPPopupShown), reward.value, popupDisplayTime);
        }

        private System.Collections.IEnumerator HidePopup()
        {
            // Hands control back for one frame before the loop condition is first tested.
            yield return null;

            // Keeps running while rewards wait or the panel is not yet reported hidden, which
            // covers the hide animation still playing.
            while (xpRewardList.Count > 0 || !animatedPanel.isHidden())
            {
                // check if we have more to show and no other popup is displayed
                if (hideTime == 0 && animatedPanel.isHidden())
                {
                    ShowPopup();
                }
                // else check for hiding
                else if (hideTime > 0 && hideTime <= Time.time)
                {
                    animatedPanel.HideAnimate();

                    hideTime = 0;
                }

                yield return null;
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.XPPopupsComplete));
            // Cleared so that the next ShowPopup starts a fresh loop.
            hidePopupCR = null;
        }
    }
}
