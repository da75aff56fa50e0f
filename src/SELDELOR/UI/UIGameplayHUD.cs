/*
 * Keeps the gameplay HUD's score, rank and winning-score display in step with game events. A score
 * change for the local player updates the score text and plays the Bounce animation, and every
 * score, kill, death or hunter-stun change, for any player, recomputes the local player's rank
 * through RankSorting. The rank text is rebuilt when the localization event fires. The
 * winning-score elements are hidden when the gameplay timer starts, and they are shown again when
 * it stops or a level starts, if the server config ends the game on score. HudShow and HudHide set
 * the HUD canvas group's alpha.
 */
using SELDELOR.Utils;
using I2.Loc;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Player;
using ServerConfigList;
using ProjectX.UI;
using ProjectX.Utils;
using TMPro;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.UI;

namespace SELDELOR.UI
{
    public class UIGameplayHUD : MonoBehaviour
    {
        public static bool debug = false;

        /// <summary>
        /// Not serialized; Awake fills it with the first text component under scoreAnimator.
        /// </summary>
        TextMeshProUGUI scoreElement;

        [SerializeField]
        [Tooltip("Reference to the animator for the player's score.")]
        private Animator scoreAnimator;

        [SerializeField]
        [Tooltip("Reference to the text element for the player's rank.")]
        private TextMeshProUGUI positionElement;

        [SerializeField]
        [Tooltip("Reference to the text element for the player's honour.")]
        private TextMeshProUGUI honourElement;

        [SerializeField]
        [Tooltip("Reference to the canvas group for the HUD.")]
        private CanvasGroup hudCanvasGroup;

        [SerializeField]
        [Tooltip("Reference to the top-level canvas group for the HUD.")]
        private CanvasGroup hudTopLevelCanvasGroup;

        [SerializeField]
        [Tooltip("Reference to the title of the Winning Score text.")]
        private Localize winningScoreTitle;
        /// <summary>
        /// The text component on the same object as winningScoreTitle; it is what gets enabled or
        /// disabled for visibility.
        /// </summary>
        private TextMeshProUGUI winningScoreTitleText;

        [SerializeField]
        [Tooltip("Reference to the value of the Winning Score.")]
        private TextMeshProUGUI winningScoreValue;

        [SerializeField]
        [Tooltip("Reference to the score icon.")]
        private Image winningScoreImage;

        /// <summary>
        /// -1 means no rank has been shown yet; a -1 from RankSorting is never stored here.
        /// </summary>
        int lastKnownRank = -1;

        void Awake()
        {
            EventHandler.RegisterEvent<uint, int>(EventID.ScoreChanged.GetEventIDString(), OnScoreChanged);
            EventHandler.RegisterEvent<uint, int>(EventID.KillsChanged.GetEventIDString(), OnKillsChanged);
            EventHandler.RegisterEvent<uint, int>(EventID.DeathsChanged.GetEventIDString(), OnDeathsChanged);
            EventHandler.RegisterEvent<uint, int>(EventID.HunterStunsChanged.GetEventIDString(), OnHunterStunsChanged);
            EventHandler.RegisterEvent(EventID.HudShow.GetEventIDString(), OnHUDShow);
            EventHandler.RegisterEvent(EventID.HudHide.GetEventIDString(), OnHUDHide);
            EventHandler.RegisterEvent<UITimerElement.TimerType, TimerInfo.TimerID, double>(EventID.StartTimer.GetEventIDString(), OnStartTimer);
            EventHandler.RegisterEvent<UITimerElement.TimerType>(EventID.StopTimer.GetEventIDString(), OnStopTimer);
            EventHandler.RegisterEvent(EventID.StartLevel.GetEventIDString(), OnStartLevel);

            LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;

            // Both lookups dereference serialized fields, so winningScoreTitle and scoreAnimator
            // must be assigned for Awake to finish.
            winningScoreTitleText = winningScoreTitle.GetComponent<TextMeshProUGUI>();
            scoreElement = scoreAnimator.GetComponentInChildren<TextMeshProUGUI>();

            InitialiseConCommands();
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent<uint, int>(EventID.ScoreChanged.GetEventIDString(), OnScoreChanged);
            EventHandler.UnregisterEvent<uint, int>(EventID.KillsChanged.GetEventIDString(), OnKillsChanged);
            EventHandler.UnregisterEvent<uint, int>(EventID.DeathsChanged.GetEventIDString(), OnDeathsChanged);
            EventHandler.UnregisterEvent<uint, int>(EventID.HunterStunsChanged.GetEventIDString(), OnHunterStunsChanged);
            EventHandler.UnregisterEvent(EventID.HudShow.GetEventIDString(), OnHUDShow);
            EventHandler.UnregisterEvent(EventID.HudHide.GetEventIDString(), OnHUDHide);
            EventHandler.UnregisterEvent<UITimerElement.TimerType, TimerInfo.TimerID, double>(EventID.StartTimer.GetEventIDString(), OnStartTimer);
            EventHandler.UnregisterEvent<UITimerElement.TimerType>(EventID.StopTimer.GetEventIDString(), OnStopTimer);
            EventHandler.UnregisterEvent(EventID.StartLevel.GetEventIDString(), OnStartLevel);

            LocalizationManager.OnLocalizeEvent -= OnLocalizeEvent;

            UnregisterConCommands();
        }

        #region ConCommands
        private void InitialiseConCommands()
        {
        }

        private void UnregisterConCommands()
        {
        }
        #endregion ConCommands

        void OnScoreChanged(uint playerID, int newScore)
        {
            // Only the local player's score changes the text, but the rank check below runs for
            // every player, since another player's score can move the local rank.
            if (playerID == PlayerManager.Instance.LocalPlayerID)
            {
                if (debug)
                {
                    Debug.LogFormat("UIGameplayHUD::OnScoreChanged - updating with local player ({0}) new score: {1}", playerID, newScore);
                }
                if (scoreElement != null)
                {
                    scoreElement.text = newScore.ToString();
                }

                if (scoreAnimator != null)
                {
                    scoreAnimator.Play("Bounce");
                }
            }
            CheckRankUpdate();
        }

        void OnKillsChanged(uint playerID, int newScore)
        {
            if (debug)
            {
                Debug.LogFormat("UIGameplayHUD::OnKillsChanged - new kills value for player {0}.", playerID);
            }
            CheckRankUpdate();
        }

        void OnDeathsChanged(uint playerID, int newScore)
        {
            if (debug)
            {
                Debug.LogFormat("UIGameplayHUD::OnDeathsChanged - new deaths value for player {0}.", playerID);
            }
            CheckRankUpdate();
        }

        void OnHunterStunsChanged(uint playerID, int newScore)
        {
            if (debug)
            {
                Debug.LogFormat("UIGameplayHUD::OnHunterStunsChanged - new hunter stuns value for player {0}.", playerID);
            }
            CheckRankUpdate();
        }

        void CheckRankUpdate()
        {
            int newRank = RankSorting.GetPlayerRank(PlayerManager.Instance.LocalPlayerID);

            // RankSorting returns -1 when it has no rank for the player; the shown rank is then
            // left unchanged.
            if (newRank == -1)
            {
                if (debug)
                {
                    Debug.LogWarningFormat("UIGameplayHUD::CheckRankUpdate - Failed to obtain a rank for {0}; possible timing issue.", PlayerManager.Instance.LocalPlayerID);
                }
                return;
            }
            // Text is rebuilt only on an actual change; e.g. going from rank 3 to 2 updates it,
            // while 2 to 2 does nothing.
            if (lastKnownRank != newRank)
            {
                if (debug)
                {
                    Debug.LogFormat("UIGameplayHUD::CheckRankUpdate - rank has updated from {0} to {1}.", lastKnownRank, newRank);
                }
                lastKnownRank = newRank;
                positionElement.text = UIUtils.BuildRankText(lastKnownRank);
            }
        }

        void OnLocalizeEvent()
        {
            // Skipped until a rank is known, so the element keeps its authored text before the
            // first rank update.
            if (positionElement != null && lastKnownRank != -1)
            {
                positionElement.text = UIUtils.BuildRankText(lastKnownRank);
            }
        }

        void OnHUDShow()
        {
            HUDShow(true);
        }

        void OnHUDHide()
        {
            HUDShow(false);
        }

        void OnStartTimer(UITimerElement.TimerType timerType, TimerInfo.TimerID timerID, double timeRemaining)
        {
            // Only the Gameplay timer type affects the winning-score display; other timer types
            // are ignored.
            if (timerType == UITimerElement.TimerType.Gameplay)
            {
                SetWinningScoreElements(false);
            }
        }

        void OnStopTimer(UITimerElement.TimerType timerType)
        {
            if (timerType == UITimerElement.TimerType.Gameplay)
            {
                CheckSetWinningScore();
            }
        }

        void OnStartLevel()
        {
            CheckSetWinningScore();
        }

        void CheckSetWinningScore()
        {
            // Needs a current config whose end condition is Score; otherwise nothing changes, so
            // elements hidden when the timer started stay hidden.
            if (ServerConfigManager.Instance.CurrentServerConfig != null && ServerConfigManager.Instance.CurrentServerConfig.gameEndCondition == (int)ServerConfig.GameEndCondition.Score)
            {
                SetWinningScoreElements(true);

                if (winningScoreValue != null)
                {
                    // Shows the configured winning score as plain text, such as "25".
                    winningScoreValue.text = string.Format("{0}", ServerConfigManager.Instance.CurrentServerConfig.winningScore);
                }

                if (winningScoreTitle != null)
                {
                    winningScoreTitle.SetTerm("HUD/ScoreToWin");
                }
            }
        }

        /// <summary>
        /// Toggles the components' enabled flags rather than their GameObjects.
        /// </summary>
        void SetWinningScoreElements(bool state)
        {
            if (winningScoreImage != null)
            {
                winningScoreImage.enabled = state;
            }
            if (winningScoreValue != null)
            {
                winningScoreValue.enabled = state;
            }
            if (winningScoreTitleText != null)
            {
                winningScoreTitleText.enabled = state;
            }
        }

        /// <summary>
        /// Changes only alpha, leaving the canvas group's interactable and raycast settings as they
        /// are.
        /// </summary>
        void HUDShow(bool bShow)
        {
            if (hudCanvasGroup != null)
            {
                if (bShow == true)
                {
                    if (debug == true)
                    {
                        Debug.Log("UIGameplayHUD::HUDShow - Showing HUD");
                    }
                    hudCanvasGroup.alpha = 1.0f;
                }
                else
                {
                    if (debug == true)
                    {
                        Debug.Log("UIGameplayHUD::HUDShow - Hiding HUD");
                    }
                    hudCanvasGroup.alpha = 0.0f;
                }
            }
        }

        void HUDShowAll(bool bShow)
        {
            // Acts like HUDShow but on the top-level canvas group, so it covers the whole HUD.
            if (hudTopLevelCanvasGroup != null)
            {
                if (bShow == true)
                {
                    if (debug == true)
                    {
                        Debug.Log("UIGameplayHUD::HUDShowAll - Showing HUD");
                    }
                    hudTopLevelCanvasGroup.alpha = 1.0f;
                }
                else
                {
                    if (debug == true)
                    {
                        Debug.Log("UIGameplayHUD::HUDShowAll - Hiding HUD");
                    }
                    hudTopLevelCanvasGroup.alpha = 0.0f;
                }
            }
        }
    }
}
