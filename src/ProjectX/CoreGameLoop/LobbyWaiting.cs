/*
 * Lobby state before a match starts: on entry it listens for start-game requests, selects the
 * lobby UI button, refreshes the active season when needed, publishes the player-and-bot count and
 * fires a server-data update event. GetNextState moves to the countdown once enough human players
 * are in (arcade mode instead needs every connection ready), and debug builds or client start
 * requests can jump straight to bot creation. The start-request flag is shared between the event
 * handler and GetNextState. Leaving the state zeroes the published count and drops the event
 * subscription.
 */
using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;
using ProjectX.Networking;
using ProjectX.Player;
using UnityEngine;
using Opsive.ThirdPersonController;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// The First game state when entering the lobby, awaits players/ bots to enter game
    /// </summary>
    public class LobbyWaiting : IGameState
    {
        public static bool debug = false;
        /// <summary>
        /// Set by the RequestStartGame event, reset on entry, and cleared by the non-debug start
        /// check below.
        /// </summary>
        private bool gameStartRequested;

        public void EnterState()
        {
            if (debug) DebugLog.Log(EndGameManager.Instance, "[Game State] Lobby Waiting - Enter");
            gameStartRequested = false;
            
            // Must stay paired with UnregisterEvents in ExitState and Terminate, or the handler
            // keeps setting the flag after this state is left.
            EventHandler.RegisterEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.RequestStartGame), OnRequestGameStart);

            // auto select lobby button
            if (UINetworkManager.Instance != null)
                UINetworkManager.Instance.ServerUIButtonClick(UISceneButton.UISceneButtonType.Lobby, false);

            // The season refresh is skipped when ActiveSeasonOnServerStart is -1.
            if (LobbyNetworkManager.Instance != null && LobbyNetworkManager.Instance.ActiveSeasonOnServerStart != -1)
            {
                if(debug) Debug.Log("LobbyWaiting::EnterState - Entered lobby waiting state, re-fetching active season.");
                LobbyNetworkManager.Instance.SetActiveSeasonIfRequired();
            }

            UpdateLobbyWaitingPlayersText();

            EventHandler.ExecuteEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ServerDataNeedsUpdated));
        }

        public void ExitState()
        {
            if (debug) DebugLog.Log(EndGameManager.Instance, "[Game State] Lobby Waiting - Exit");
            LobbyNetworkManager.Instance.NetworklobbyWaitingPlayerCount = 0;     // power down the lobby screens
            UnregisterEvents();
        }

        public void Terminate()
        {
            UnregisterEvents();
        }

        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            // These countdown checks run before the debug shortcut, so a debug build with enough
            // players still goes through the countdown.
            if (!UNetManager.Instance.IsArcadeMode)
            {
                if (GameManager.Instance.EnoughPlayersInGame(false, true))     // do we have enough human players
                    return GameState.LobbyCountdownToStart;
            }
            else if (LobbyNetworkManager.Instance.AllConnectionsReady())
            {
                return GameState.LobbyCountdownToStart;
            }

            // In a debug build, a start request or any human players that are all ready get the game going.
            if (Debug.isDebugBuild)
            {
                if (gameStartRequested || (PlayerManager.Instance.HumanPlayerCount > 0 && LobbyNetworkManager.Instance.AllConnectionsReady()))
                    return GameState.BotCreation;
            }
            
            // Did a client request the game start and all players are ready?
            if (gameStartRequested)
            {
                // Cleared before the checks, so one request is considered once even if it fails.
                gameStartRequested = false;
                
                if (GameManager.Instance.EnoughPlayersInGame(false, true) && LobbyNetworkManager.Instance != null && LobbyNetworkManager.Instance.AllConnectionsReady())
                    return GameState.BotCreation;
            }
            
            // Remain in this state until game is started.
            return GameState.LobbyWaiting;
        }

        public void PlayerConnectedDuringState(uint playerID)
        {
            UpdateLobbyWaitingPlayersText();
        }

        public void PlayerDisconnectedDuringState(uint playerID)
        {
            UpdateLobbyWaitingPlayersText(true);
        }

        /// <summary>
        /// Count published to the lobby screens; entry and connects publish the full count.
        /// </summary>
        private void UpdateLobbyWaitingPlayersText(bool disconnectingPlayer = false)
        {
            int num = GameManager.Instance.NumberOfPlayersAndBots();
            if (disconnectingPlayer)
            {
                // A disconnect subtracts one: with 5 players and bots counted, 4 is published.
                num--;
            }
            LobbyNetworkManager.Instance.NetworklobbyWaitingPlayerCount = num;
        }
        
        private void UnregisterEvents()
        {
            EventHandler.UnregisterEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.RequestStartGame), OnRequestGameStart);
        }

        private void OnRequestGameStart()
        {
            gameStartRequested = true;
        }
    }
}
