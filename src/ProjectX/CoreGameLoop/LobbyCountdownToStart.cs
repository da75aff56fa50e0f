using SELDELOR.Utils;
using ProjectX.Networking;
using ProjectX.UI;
using UnityEngine;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// State representing transition between lobby and level.
    /// Previously the state was passed between lobby and level scenes, but this is now during lobby is now a lobby state.
    /// </summary>
    public class LobbyCountdownToStart : IGameState
    {
        /// <summary>
        /// This turns on the enter and exit logging for this state.
        /// </summary>
        public static bool debug = false;

        private bool gameStartRequested;
        private bool countdownComplete;
        private bool finalCountdown;

        /// <summary>Flag to indicate all player are ready and the final countdown has begun</summary>
        public bool FinalCountdown { get { return finalCountdown; } }

        public void EnterState()
        {
            if (debug)
                DebugLog.Log(EndGameManager.Instance, "[Game State] Lobby Countdown To Start - Enter");
            countdownComplete = false;
            gameStartRequested = false;

            // Handlers are registered on enter and removed in ExitState or Terminate, so each
            // visit registers them once.
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<ProjectX.UI.TimerInfo.TimerID>(EventSystem.Events.GetEventIDString(EventSystem.EventID.TimerFinished), OnTimerFinished);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RequestStartGame), OnRequestGameStart);

            // Start timer.
            TimerNetworkManager.Instance.ServerStartTimer(TimerInfo.TimerID.LobbyCountdown);
        }

        public void ExitState()
        {
            if (debug)
                DebugLog.Log(EndGameManager.Instance, "[Game State] Lobby Countdown To Start - Exit");

            UnregisterEvents();

            // This is cleared on exit, not on enter, so FinalCountdown reads false once the state
            // is left.
            finalCountdown = false;
            // Both timers are stopped because either may still be running, depending on whether
            // the state is left early or after the final countdown.
            TimerNetworkManager.Instance.ServerStopTimer(TimerInfo.TimerID.LobbyCountdown);
            TimerNetworkManager.Instance.ServerStopTimer(TimerInfo.TimerID.LobbyAllPlayersReady);
        }

        /// <summary>
        /// Terminate only removes the handlers; it leaves the timers and flags as they are.
        /// </summary>
        public void Terminate()
        {
            UnregisterEvents();
        }

        public void UpdateState(float deltaTime)
        {
            // If all players are ready, skip the first countdown.
            if (!finalCountdown && LobbyNetworkManager.Instance != null && LobbyNetworkManager.Instance.AllConnectionsReady())
            {
                // All players are ready, finish the first countdown timer (not delayed).
                TimerNetworkManager.Instance.ServerStopTimer(TimerInfo.TimerID.LobbyCountdown);
                // Restarting is avoided because finalCountdown becomes true here, so the ready
                // timer starts at most once per visit to this state.
                StartAllPlayersReadyTimer();
            }
        }

        /// <summary>
        /// The player count is checked first, so losing players always returns to LobbyWaiting,
        /// even once the countdown has finished.
        /// </summary>
        public GameState GetNextState()
        {
            // Did all players leave the game? Go back to LobbyWaiting if not enough human players left.
            if (!GameManager.Instance.EnoughPlayersInGame(false, true))
                return GameState.LobbyWaiting;
            
            if (gameStartRequested)
            {
                // The request is consumed even when not everyone is ready, so a client must send a
                // new request after the last player readies.
                gameStartRequested = false;
                // Is everyone ready?
                if (LobbyNetworkManager.Instance != null && LobbyNetworkManager.Instance.AllConnectionsReady())
                    return GameState.BotCreation;
            }
            
            // Move on to the next game state?
            if (countdownComplete)
                return GameState.BotCreation;
            
            // If conditions are not met, stay in this state.
            return GameState.LobbyCountdownToStart;
        }

        public void PlayerConnectedDuringState(uint playerID)
        {
        }

        public void PlayerDisconnectedDuringState(uint playerID)
        {
        }

        private void UnregisterEvents()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<ProjectX.UI.TimerInfo.TimerID>(EventSystem.Events.GetEventIDString(EventSystem.EventID.TimerFinished), OnTimerFinished);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RequestStartGame), OnRequestGameStart);
        }

        private void OnRequestGameStart()
        {
            gameStartRequested = true;
        }

        /// <summary>
        /// Only the two lobby timers matter here; any other timer ID finishing is ignored.
        /// </summary>
        private void OnTimerFinished(TimerInfo.TimerID timerID)
        {
            // When the first countdown runs out, the final countdown starts and all players are
            // forced ready, so the state never waits on a player who has not readied.
            if (timerID == ProjectX.UI.TimerInfo.TimerID.LobbyCountdown)
            {
                // First countdown (while waiting for other players to become ready) is finished. Start the quick countdown.
                StartAllPlayersReadyTimer();
                // Force all players to Ready
                LobbyNetworkManager.Instance.ServerSetAllReadyStates(true);
            }
            else if (timerID == TimerInfo.TimerID.LobbyAllPlayersReady)
                countdownComplete = true;
        }

        private void StartAllPlayersReadyTimer()
        {
            finalCountdown = true;
            TimerNetworkManager.Instance.ServerStartTimer(TimerInfo.TimerID.LobbyAllPlayersReady);
        }
    }
}
