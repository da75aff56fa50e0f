/*
 * Runs the scoreboard phase that follows the winner display. EnterState hides the winner text and
 * starts a clock; each GetNextState call then performs at most one timed step: showing the
 * scoreboard, hiding it, starting the fade, and finally sending the go-to-lobby UI event while
 * returning LobbyChangeMap. ExitState shows the HUD again and clears every lobby ready state.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using SELDELOR.Utils;
using SELDELOR.AI;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using UnityEngine.Networking;
using ProjectX.Networking;
using ProjectX.UI;
using ProjectX.Player;

namespace ProjectX.CoreGameLoop
{
    public class GameShowScores : IGameState
    {
        public static bool debug = false;
        /// <summary>
        /// Time.time at entry; all four thresholds in GetNextState are measured from it.
        /// </summary>
        float showScoresStartTime;
        /// <summary>
        /// fadeDone, scoresShown and scoresHidden make each timed step run once; EnterState resets
        /// all three so the sequence restarts on every entry.
        /// </summary>
        bool fadeDone = false;
        bool scoresShown;
        bool scoresHidden;

        public GameShowScores()
        {
        }

        //////////////////
        // IGameState methods
        //////////////////
        #region IGameState Methods
        public void EnterState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Show Scores - Enter"); }

            // Removes the text shown during GameShowWinner before the scoreboard appears.
            HideWinnerText();

            showScoresStartTime = Time.time;
            fadeDone = false;
            scoresShown = false;
            scoresHidden = false;
        }

        public void ExitState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Show Scores - Exit"); }
            
            ShowHUD();
            SetupLobbyState();
        }

        public void Terminate()
        {
        }

        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            // Each step returns early, so at most one runs per call even when several thresholds
            // have passed. Example: with waits of 1, 6, 7 and 8 seconds, the scoreboard shows at
            // 1, hides at 6, fades at 7 and the lobby switch comes at 8.
            if (!scoresShown && Time.time - showScoresStartTime >= EndGameManager.Instance.ShowScoresWait)
            {
                ShowScoreboard();
                return GameState.GameShowScores;
            }

            if (!scoresHidden && Time.time - showScoresStartTime >= EndGameManager.Instance.ShowScoresHideScoresWait)
            {
                HideScoreboard();
                return GameState.GameShowScores;
            }

            if (!fadeDone && Time.time - showScoresStartTime >= EndGameManager.Instance.ShowScoresFadeDuration)
            {
                StartFade(EndGameManager.Instance.ShowScoresFadeWait);
                return GameState.GameShowScores;
            }

            // This check has no flag because it ends the state; GoToLobby fires on the call that
            // returns LobbyChangeMap.
            if((Time.time - showScoresStartTime) >= EndGameManager.Instance.ShowScoresDuration)
            {
                GoToLobby();
                return GameState.LobbyChangeMap;
            }

            return GameState.GameShowScores;
        }
        /// <summary>
        /// A player is connecting to the game server while we are in this state
        /// </summary>
        /// <param name="playerID"></param>
        public void PlayerConnectedDuringState(uint playerID)
        {
        }

        /// <summary>
        /// Player lost connection while we are in this state
        /// </summary>
        /// <param name="playerID"></param>
        public void PlayerDisconnectedDuringState(uint playerID)
        {
        }
        #endregion

        //////////////////
        // Private methods
        //////////////////
        #region Private Methods
        void UnregisterEvents()
        {
        }

        void HideWinnerText()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Scores - Hide Winner Text"); }
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameHideWinnerText);
        }

        void ShowScoreboard()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Show Scores - Show Scoreboard"); }
            scoresShown = true;
            UINetworkManager.Instance.ServerShowScores();
        }

        void HideScoreboard()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Show Scores - Hide Scoreboard"); }
            scoresHidden = true;
            UINetworkManager.Instance.ServerHideScores();
        }

        void ShowHUD()
        {
            if(debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Show Scores - Show HUD"); }
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameShowHUD);
        }

        void StartFade(float waitTime)
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, string.Format("[Game State] Game Show Scores - Start Fade - Wait Time: {0}", waitTime)); }
            UINetworkManager.Instance.ServerStartFade(waitTime);
            fadeDone = true;
        }

        void SetupLobbyState()
        {
            // Clears the ready states that GameInProgress.EnterState set to true, so players enter
            // the next lobby not ready.
            LobbyNetworkManager.Instance.ServerSetAllReadyStates(false);
        }

        void GoToLobby()
        {
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameGoToLobby);
        }
        #endregion
    }
}
