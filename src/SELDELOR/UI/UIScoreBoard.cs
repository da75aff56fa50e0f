/*
 * Drives the end-of-game scoreboard through three jobs. It runs a countdown started by the
 * EndGameStartScoreBoardTimer event, guards the leave button with a confirmation popup, and starts
 * XP updates when its UI scene becomes active. Event and scene-change handlers are registered in
 * Awake and removed in OnDestroy. The countdown is a float reduced in FixedUpdate and shown as
 * minutes and seconds. Confirming leave stops the countdown and the music and starts the main-menu
 * loading screen.
 */
using SELDELOR.Audio;
using SELDELOR.Localisation;
using SELDELOR.UI.SceneManagement;
using SELDELOR.Utils;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.PlayerXP;
using ProjectX.UI;
using ServerConfigList;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELDELOR.UI
{
    public class UIScoreBoard : MonoBehaviour
    {
        #region Variables

        public static bool debug = false;
        [SerializeField]
        [Tooltip("Timer Text.")]
        private UIMultipleTextElements timerText;
        [SerializeField]
        [Tooltip("Timer Title Text.")]
        private UIMultipleTextElements timerTitleText;
        [SerializeField]
        [Tooltip("Leave Button Object.")]
        private GameObject leaveButtonObj;
        [SerializeField]
        [Tooltip("Leave Confirmation Popup.")]
        private UIPopupBox leaveConfPopup;

        [Tooltip("A reference to the data to be used for the leave confirmation popup.")]
        [SerializeField]
        private PopupData leaveConfPopupData;

        /// <summary>
        /// Gate for UpdateTimer; it is set when the end-game timer event arrives and cleared when
        /// the player confirms leaving.
        /// </summary>
        private bool timerStarted;
        private float currentTimerTime;

        [SerializeField]
		[Tooltip("A delay before showing any XP awards - so the screen can fade up")] 
		private float xpAwardsDelay = 2; 
        #endregion

        #region Unity Functions
        void Awake()
        {
            EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.EndGameStartScoreBoardTimer), OnEndGameStartScoreBoardTimer);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameHideScores), OnEndGameHideScores);

            UISceneManager.UISceneChanged += UISceneChanged;
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.EndGameStartScoreBoardTimer), OnEndGameStartScoreBoardTimer);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameHideScores), OnEndGameHideScores);

            UISceneManager.UISceneChanged -= UISceneChanged;
        }

        /// <summary>
        /// The countdown uses FixedUpdate with fixedDeltaTime, so it advances at the physics step
        /// rate.
        /// </summary>
        void FixedUpdate()
        {
            UpdateTimer();
        }
        #endregion
        #region Leave Functions
        /// <summary>
        /// Does nothing if either the popup or its data is unassigned; only the success callback is
        /// supplied, so leaving happens solely after confirmation.
        /// </summary>
        public void Leave()
        {
            if (debug) Debug.Log("UIScoreBoard::Leave");

            if (leaveConfPopup != null && leaveConfPopupData != null)
            {
                leaveConfPopup.Setup(leaveConfPopupData.info,
                    LeaveConfPopupSuccess, null, null);
            }
        }

        private void LeaveConfPopupSuccess(object output)
        {
            if (debug) Debug.Log("UIScoreBoard::LeaveConfPopupSuccess");

            if (leaveConfPopup != null)
            {
                leaveConfPopup.Close();
            }

            // Stops further countdown updates while the loading screen runs.
            timerStarted = false;

            Singleton<AudioMusicManager>.Instance.StopMenuMusic();
            Singleton<AudioMusicManager>.Instance.StopInGameMusic();

            XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);
        }
        #endregion
        #region Event Functions
        void OnEndGameStartScoreBoardTimer(float startTime)
        {
            if (debug) Debug.LogFormat("UIScoreBoard::OnEndGameStartScoreBoardTimer - Time: {0}", startTime);

            // Sets the title before the timer is shown, choosing the map-change wording when the
            // current server config has mapCycle set.
            UpdateUI();

            currentTimerTime = startTime;

            if(timerText != null)
            {
                // This first display is the raw float; the next FixedUpdate replaces it with the
                // mm:ss form.
                timerText.SetText(currentTimerTime.ToString());
            }

            timerStarted = true;
        }
        #endregion
        #region Update Functions
        void UpdateTimer()
        {
            // Once the value reaches zero, the text stays at its last value of 00:00.
            if (timerStarted && currentTimerTime > 0)
            {
                this.currentTimerTime -= Time.fixedDeltaTime;

                // Clamps so that the last step cannot show a negative time.
                if (this.currentTimerTime < 0)
                {
                    this.currentTimerTime = 0;
                }

                if (timerText != null)
                {
                    // Example: 125.4 seconds gives 125.4/60 = 2.09, floored to 2, and 125.4 % 60 =
                    // 5.4, floored to 5, so the text reads 02:05.
                    timerText.SetText(string.Format("{0:00}:{1:00}", Mathf.FloorToInt(this.currentTimerTime / 60), Mathf.FloorToInt(this.currentTimerTime % 60)));
                }
            }
        }

        void UpdateUI()
        {
            if (timerTitleText != null)
            {
                if (ServerConfigManager.Instance.CurrentServerConfig.mapCycle)
                {
                    timerTitleText.SetText(LocalisationManager.GetLocalisedString("HUD/TimeRemainingMapChange"));
                }
                else
                {
                    timerTitleText.SetText(LocalisationManager.GetLocalisedString("HUD/TimeRemaining"));
                }
            }
        }
        #endregion
        #region Hide Functions
        /// <summary>
        /// Closes the confirmation popup when scores are hidden; the countdown itself keeps
        /// running.
        /// </summary>
        private void OnEndGameHideScores()
        {
            if (debug) Debug.Log("UIScoreBoard::OnEndGameHideScores");

            if (leaveConfPopup != null)
            {
                leaveConfPopup.Close();
            }
        }
        #endregion

        #region UI Scene Functions
        /// <summary>
        /// called when a new UI scene is loaded so we can start updating XP
        /// </summary>
        /// <param name="previousUIScene"></param>
        /// <param name="newUIScene"></param>
        void UISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            // Reacts only when the newly active UI scene is the one holding this scoreboard, then
            // starts the player XP update after xpAwardsDelay seconds.
            if (newUIScene == gameObject.scene)
            {
                if (debug) Debug.Log("UISceneChanged -  UIScore Board Active");

                	//start this coroutine here
	Singleton<PlayerXPManager>.Instance.StartUpdatePlayerXP(xpAwardsDelay);
            }
        }
        #endregion
    }
}
