/*
 * Runs the winner presentation between GameOver and GameShowScores. EnterState despawns AI, sends
 * the winner display, hides weapon spawners and starts a clock. GetNextState then performs at most
 * one timed step per call, showing the winner text, playing the winner animation and starting the
 * fade. It returns GameShowScores once ShowWinnerDuration has passed.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime;
using ProjectX.EventSystem;
using SELDELOR.Utils;
using SELDELOR.AI;
using ProjectX.CoreGameLoop;
using ProjectX.Networking;
using UnityEngine.Networking;
using ProjectX.UI;
using ProjectX.Player;

namespace ProjectX.CoreGameLoop
{
    public class GameShowWinner : IGameState
    {
        public static bool debug = false;

        /// <summary>
        /// Time.time at entry; every threshold in GetNextState is measured from it.
        /// </summary>
        float showWinnerStartTime;
        /// <summary>
        /// One-shot flags for the fade, text and animation steps, reset in EnterState so each plays
        /// once per entry.
        /// </summary>
        bool fadeDone;
        bool winnerTextShown;
        bool winnerAnimPlayed;

        public GameShowWinner()
        {
        }

        //////////////////
        // IGameState methods
        //////////////////
        #region IGameState Methods
        public void EnterState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Winner - Enter"); }

            RemoveAI();
            ShowWinner();
            // Turns off the weapon spawner visibility that GameInProgress.EnterState turned on.
            EventHandler.ExecuteEvent<bool>(Events.GetEventIDString(EventID.SetWeaponSpawnerVisibility), false);

            showWinnerStartTime = Time.time;
            winnerTextShown = false;
            winnerAnimPlayed = false;
            fadeDone = false;
        }

        public void ExitState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Winner - Exit"); }
        }

        public void Terminate()
        {
        }

        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            // Each step returns right after it runs, so steps whose waits have both passed happen
            // on separate calls. Example: text wait 1, animation wait 2, fade 4 and duration 5
            // give the text at 1, the animation at 2, the fade at 4 and GameShowScores at 5.
            if (!winnerTextShown)
            {
                if ((Time.time - showWinnerStartTime) >= EndGameManager.Instance.ShowWinnerTextWait)
                {
                    ShowWinnerText();
                    return GameState.GameShowWinner;
                }
            }

            if (!winnerAnimPlayed)
            {
                if ((Time.time - showWinnerStartTime) >= EndGameManager.Instance.ShowWinnerPlayAnimWait)
                {
                    PlayWinnerAnimation();
                    return GameState.GameShowWinner;
                }
            }

            if (!fadeDone)
            {
                if ((Time.time - showWinnerStartTime) >= EndGameManager.Instance.ShowWinnerFadeDuration)
                {
                    StartFade();
                    return GameState.GameShowWinner;
                }
            }

            if ((Time.time - showWinnerStartTime) >= EndGameManager.Instance.ShowWinnerDuration)
            {
                return GameState.GameShowScores;
            }

            return GameState.GameShowWinner;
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
        void RemoveAI()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Winner - Remove AI"); }

            // stop AI from attacking
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeSpawnAI));
        }

        void ShowWinner()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Winner - Show Winner"); }

            UINetworkManager.Instance.ServerShowWinner();
        }

        void ShowWinnerText()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Winner - Show Winner Text"); }
            winnerTextShown = true;
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameShowWinnerText);
        }

        void PlayWinnerAnimation()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Show Winner - Play Winner Animation"); }
            winnerAnimPlayed = true;
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGamePlayWinnerAnim);
        }
        

        void StartFade()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, string.Format("[Game State] Game Show Winner - Start Fade - Wait Time: {0}", EndGameManager.Instance.ShowWinnerFadeWait)); }
            // Unlike the GameOver fade, this one passes a wait value, taken from
            // ShowWinnerFadeWait.
            UINetworkManager.Instance.ServerStartFade(EndGameManager.Instance.ShowWinnerFadeWait);
            fadeDone = true;
        }
        #endregion
    }
}
