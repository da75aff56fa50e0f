/*
 * Shows and hides the end-of-game winner banner in response to the EndGameShowWinnerText and
 * EndGameHideWinnerText events. On show, it takes the highest-scoring player's id from
 * RewardManager and turns it into a name through LobbyNetworkManager. It writes that name to the
 * name text and sets the animator's Shown bool; hiding clears that bool. Animation events call
 * AnimationEvent with a marker string, which posts the matching Wwise sound event on this object.
 */
using SELDELOR.Audio;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using UnityEngine;

namespace SELDELOR.UI
{
    public class UIWinner : MonoBehaviour
    {
        #region Enums
        public static bool debug = false;

        //Sounds
        const string WinnerSmack = "WinnerSmack";
        const string WinnerOut = "WinnerOut";
        const string WinNameSmack = "WinNameSmack";
        const string WinNameOut = "WinNameOut";
        #endregion

        #region Variables
        #region Animation
        /// <summary>
        /// Parameter hashes are computed once for all instances and passed to the animator in place
        /// of string names.
        /// </summary>
        static int shownAnimateEvent = Animator.StringToHash("Shown");
        static int hideEvent = Animator.StringToHash("Hide");

        /// <summary>
        /// the animator
        /// </summary>
        [SerializeField]
        [Tooltip("Animator for Winner Text")]
        private Animator winnerTextAnimator;
        #endregion

        [Tooltip("Winner Name Text")]
        [SerializeField]
        private UIMultipleTextElements winnerNameText;
        #endregion

        #region Unity Functions
        void Awake()
        {
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowWinnerText), OnEndGameShowWinnerText);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameHideWinnerText), OnEndGameHideWinnerText);
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowWinnerText), OnEndGameShowWinnerText);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameHideWinnerText), OnEndGameHideWinnerText);
        }
        #endregion
        #region Event Functions
        void OnEndGameShowWinnerText()
        {
            if (debug) Debug.Log("UIWinner::OnEndGameShowWinnerText");

            // The name text is updated only when assigned, but the banner animation is shown
            // either way.
            uint winnerPlayerId = RewardManager.Instance.GetPlayerWithHighestScore();

            string playerName = LobbyNetworkManager.Instance.GetPlayerName(winnerPlayerId);

            if (winnerNameText != null)
            {
                winnerNameText.SetText(playerName);
            }

            ShowWinnerText();
        }

        void OnEndGameHideWinnerText()
        {
            if (debug) Debug.Log("UIWinner::OnEndGameHideWinnerText");

            HideWinnerText();
        }
        #endregion
        #region Show Functions
        void ShowWinnerText()
        {
            if (debug) Debug.Log("UIWinner::ShowWinnerText");

            if (winnerTextAnimator != null)
            {
                // Sets a bool rather than a trigger, so the animator stays in the shown state
                // until HideWinnerText or Hide clears it.
                winnerTextAnimator.SetBool(shownAnimateEvent, true);
            }
        }
        #endregion
        #region Hide Functions
        void HideWinnerText()
        {
            if (debug) Debug.Log("UIWinner::HideWinnerText");

            if (winnerTextAnimator != null)
            {
                winnerTextAnimator.SetBool(shownAnimateEvent, false);
            }
        }

        void Hide()
        {
            if (debug) Debug.Log("UIWinner::Hide");

            if (winnerTextAnimator != null)
            {
                winnerTextAnimator.SetBool(shownAnimateEvent, false);
                // Unlike HideWinnerText, this also fires the Hide trigger after clearing Shown.
                winnerTextAnimator.SetTrigger(hideEvent);
            }
        }
        #endregion

        #region Animation Function
        /// <summary>
        /// Invoked by name from animation events with their string parameter. Each of the four
        /// marker names maps to one Wwise play event, and any other string posts nothing.
        /// </summary>
        private void AnimationEvent(string animationPoint)
        {
            if (animationPoint == WinnerSmack)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_WINNERSMACK, gameObject);
            }
            else if (animationPoint == WinnerOut)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_WINNEROUT, gameObject);
            }
            else if (animationPoint == WinNameSmack)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_WINNAMESMACK, gameObject);
            }
            else if (animationPoint == WinNameOut)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_WINNAMEOUT, gameObject);
            }
        }
        #endregion
    }
}
