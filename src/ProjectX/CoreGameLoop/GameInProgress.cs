/*
 * Runs the server side of a live match as one IGameState. EnterState broadcasts the start, starts
 * the GameStart timer and subscribes to score, timer, end-game and late-join events. When
 * GameStart finishes, OnTimerFinished calls StartGame, which begins the QuarryManager round and,
 * when gameEndCondition is 0, the GameCountdown timer. A winner is set by reaching winningScore
 * (gameEndCondition 1), by GameCountdown finishing or by TriggerEndGame, and GetNextState then
 * returns GameOver. If too few players remain, GetNextState fades out, waits, removes bots and AI
 * and returns LobbyWaiting; ExitState and Terminate both unsubscribe and end the QuarryManager
 * round.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ProjectX.CoreGameLoop;
using SELDELOR.AI;
using UnityEngine.Networking;
using NetworkSystem = UnityEngine.Networking.NetworkSystem;
using ProjectX.UI;
using ProjectX.Networking;
using ServerConfigList;
using ProjectX.Ratings;
using Opsive.ThirdPersonController.Networking;
using ProjectX.Player;

namespace ProjectX.CoreGameLoop
{
    public class GameInProgress : IGameState
    {
        /// <summary>
        /// Created once in the constructor and kept for the object's life, so EnterState,
        /// StartGame, late joins, disconnects, ExitState and Terminate all drive the same instance.
        /// </summary>
        private QuarryManager quarryManager;
        /// <summary>
        /// Net ID of the winning player, where 0 means no winner yet; any non-zero value makes
        /// GetNextState return GameOver.
        /// </summary>
        private uint winner;
        /// <summary>
        /// Time.time at which the not-enough-players fade began; 0 means no lobby return is
        /// pending, and it is cleared again just before LobbyWaiting is returned.
        /// </summary>
        private float goingToLobbyTime;
        /// <summary>
        /// Score threshold read only when gameEndCondition is 1; EnterState replaces the default of
        /// 15 with the server config value in that case.
        /// </summary>
        private int winningScore = 15;
        /// <summary>
        /// Seconds GetNextState waits after goingToLobbyTime before cleaning up and returning
        /// LobbyWaiting.
        /// </summary>
        private float goingToLobbyWaitTime = 1f;
        public static bool debug = false;

        #region Properties
        public QuarryManager QuarryManager
        {
            get { return quarryManager; }
        }
        #endregion
        public GameInProgress()
        {
            quarryManager = new QuarryManager();
        }

        //////////////////
        // IGameState methods
        //////////////////
        #region IGameState Methods
        public void EnterState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game In Progress - Enter"); }
            // Clears a winner left from an earlier match so GetNextState does not go straight to
            // GameOver.
            winner = 0;

            EventHandler.ExecuteEvent<bool>(Events.GetEventIDString(EventID.SetWeaponSpawnerVisibility), true);
            // From here on TriggerEndGame and ScoreChanged can set winner; UnregisterEvents
            // removes both handlers again.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.TriggerEndGame), OnTriggerEndGame);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), OnScoreChanged);

            // spawn AI
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SpawnAI));

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));

            // Unfreeze all players
            if (PlayerManager.Instance != null)
            {
                // Clients are unfrozen and shown the initial countdown while the server-side
                // GameStart timer below runs; the round itself begins only in StartGame, when that
                // timer finishes.
                PlayerManager.Instance.SafeSendToAll((short)MessageNetworkManager.MessageType.UnFreezeLocalPlayerInput, new NetworkSystem.EmptyMessage());
                PlayerManager.Instance.SafeSendToAll((short)CustomMsgType.EGameInitialCountdown, new NetworkSystem.EmptyMessage());
            }

            TimerNetworkManager.Instance.ServerStartTimer(TimerInfo.TimerID.GameStart);
            LobbyNetworkManager.Instance.ServerSetAllReadyStates(true);
            QuarryManager.PrepareToStartGame();

            // OnTimerFinished is what turns the end of the GameStart timer into StartGame, and the
            // end of GameCountdown into a winner.
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), PlayerReadyToJoinGameInProgress);
            EventHandler.RegisterEvent<ProjectX.UI.TimerInfo.TimerID>(Events.GetEventIDString(EventID.TimerFinished), OnTimerFinished);

            // Only the score-limit mode reads winningScore, so the config value is copied only
            // then; with no config the current value stays.
            if (ServerConfigManager.Instance.CurrentServerConfig != null && ServerConfigManager.Instance.CurrentServerConfig.gameEndCondition == 1)
            {
                winningScore = ServerConfigManager.Instance.CurrentServerConfig.winningScore;
            }

            // unfreezes all players
            if (PlayerManager.Instance != null)
            {
                PlayerManager.Instance.UnFreezeAllPlayers();
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ServerDataNeedsUpdated));
        }

        public void ExitState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game In Progress - Exit"); }

            // Unsubscribing first means score, timer and join events no longer reach this state
            // while it closes the match.
            UnregisterEvents();
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameEnd));
            quarryManager.GameEnd();

            // Freeze all players
            if (PlayerManager.Instance != null)
            {
                PlayerManager.Instance.SafeSendToAll((short)MessageNetworkManager.MessageType.FreezeLocalPlayerInput, new NetworkSystem.EmptyMessage());
                PlayerManager.Instance.SafeSendToAll((short)CustomMsgType.EGameCompleted, new NetworkSystem.EmptyMessage());
            }

            // stop the timer if it's not already stopped.
            TimerNetworkManager.Instance.ServerStopTimer(TimerInfo.TimerID.GameCountdown);
        }

        public void Terminate()
        {
            // Shutdown path: releases the event subscriptions and the QuarryManager round without
            // the freeze and completion messages that ExitState sends.
            UnregisterEvents();
            quarryManager.GameEnd();
        }

        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            // A lobby return is pending, so this keeps returning GameInProgress until the wait has
            // passed. Example: the fade starts at Time.time 100, at 100.5 this returns
            // GameInProgress, at 101.02 it cleans up and returns LobbyWaiting.
            if (goingToLobbyTime > 0)
            {
                if (Time.time > goingToLobbyTime + goingToLobbyWaitTime)
                {
                    if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game In Progress - Going To Lobby Now."); }
                    goingToLobbyTime = 0;
                    CleanupGame();
                    return GameState.LobbyWaiting;
                }
                return GameState.GameInProgress;
            }

            // Checked before winner, so a match that loses players goes back to the lobby even if
            // a winner is already set; returning the same state here lets the fade play before the
            // lobby switch.
            if (!GameManager.Instance.EnoughPlayersInGame(true, true))
            {
                if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game In Progress - Not Enough Players in game, Waiting to go to Lobby ..."); }
                goingToLobbyTime = Time.time;
                UINetworkManager.Instance.ServerStartFade(1f);
                return GameState.GameInProgress;
            }

            if (winner != 0)
            {
                return GameState.GameOver;
            }

            return GameState.GameInProgress;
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
            if (debug) { DebugLog.Log(EndGameManager.Instance, string.Format("[Game State] Game In Progress - PlayerDisconnectedDuringState: {0}", playerID)); }
            
            // QuarryManager always hears about the leaver; BotManager only while more than one
            // human player ID is still listed.
            QuarryManager.PlayerDisconnected(playerID);
            if (BotManager.Instance != null && Singleton<PlayerManager>.Instance.HumanPlayerIDs.Count > 1)
            {
                BotManager.Instance.PlayerDisconnected();
            }
        }
        #endregion

        //////////////////
        // Private methods
        //////////////////
        #region Private Methods
        private void StartGame()
        {
            // gameEndCondition 0 is the timed mode: the GameCountdown timer runs, and when it ends
            // OnTimerFinished names the top scorer as winner.
            if (Singleton<ServerConfigManager>.Instance.CurrentServerConfig.gameEndCondition == 0)
            {
                TimerNetworkManager.Instance.ServerStartTimer(TimerInfo.TimerID.GameCountdown);
            }

            // The round starts with every currently connected player ID; later arrivals are added
            // one at a time through PlayerReadyToJoinGameInProgress.
            if (!quarryManager.StartGame(Singleton<PlayerManager>.Instance.ConnectedPlayerIDs))
            {
                if (!Debug.isDebugBuild) Debug.LogErrorFormat("GameInProgress::EnterState - failed to start new round!");
            }

            if (PlayerManager.Instance != null)
            {
                PlayerManager.Instance.SafeSendToAll((short)MessageNetworkManager.MessageType.SetMovementStateNormal, new NetworkSystem.EmptyMessage());
                PlayerManager.Instance.SafeSendToAll((short)CustomMsgType.EGameStart, new NetworkSystem.EmptyMessage());
            }
        }

        void OnTimerFinished(TimerInfo.TimerID timerID)
        {
            // Two timers end different phases: GameStart begins the round and GameCountdown ends
            // it, and GetNextState turns the resulting winner into GameOver.
            if (timerID == TimerInfo.TimerID.GameStart)
            {
                StartGame();
            }

            if(timerID == TimerInfo.TimerID.GameCountdown)
            {
                winner = RewardManager.Instance.GetPlayerWithHighestScore();
            }
        }

        void UnregisterEvents()
        {
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), PlayerReadyToJoinGameInProgress);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), OnScoreChanged);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.TriggerEndGame), OnTriggerEndGame);
            EventHandler.UnregisterEvent<ProjectX.UI.TimerInfo.TimerID>(Events.GetEventIDString(EventID.TimerFinished), OnTimerFinished);
        }

        void OnScoreChanged(uint playerID, int newScore)
        {
            // Scores decide the match only in mode 1; in other modes the GameCountdown timer or
            // TriggerEndGame sets winner.
            if (ServerConfigManager.Instance.CurrentServerConfig.gameEndCondition != 1)
            {
                return;
            }

            if (newScore >= winningScore)
            {
                if (debug) { Debug.LogFormat("Player {0} has reached the winning score! Winning score: {1}, their score: {2}.", playerID, winningScore, newScore); }

                // The first player to reach the threshold wins, and a later one replaces them only
                // with a strictly higher score. Example with winningScore 15: A reaches 15 and
                // wins, B reaching 15 does not replace A, B reaching 16 does.
                if (winner == 0)
                {
                    winner = playerID;
                }
                else if (newScore > RewardManager.Instance.GetScoreForPlayer(winner))
                {
                    if (debug) { Debug.LogFormat("Previous winner ({0}) has been surpassed by {1}!", winner, playerID); }
                    winner = playerID;
                }
            }
        }

        /// <summary>
        /// A player is ready to join the game in progress: initializes their stats and lets them into the game.
        /// </summary>
        private void PlayerReadyToJoinGameInProgress(uint playerID)
        {
            // If no player matches the net ID, the method returns before bots, stats or the
            // QuarryManager round are touched.
            XPlayer playerConnectingToGame = Singleton<PlayerManager>.Instance.GetPlayerByNetId(playerID);

            if (playerConnectingToGame == null)
            {
                Debug.LogErrorFormat("GameInProgress::PlayerReadyToJoinGameInProgress - could not find player with ID {0}!", playerID);
                return;
            }

            if (BotManager.Instance != null)
            {
                BotManager.Instance.PlayerJoinedGameInProgress();
            }

            // Initialize the newly joined player's stats and give them to everyone else
            EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), playerID);

            // Adds the joiner to the running round using the found player's own net ID.
            quarryManager.PlayerConnected(playerConnectingToGame.netId.Value);

            // Normal movement and input are sent only to this player's connection, not broadcast;
            // without a valid connection the player is still added to the round but gets neither
            // message.
            if (playerConnectingToGame.HasValidConnectionToClient)
            {
                NetworkServer.SendToClient(playerConnectingToGame.connectionToClient.connectionId,
                    (short)MessageNetworkManager.MessageType.SetMovementStateNormal, new NetworkSystem.EmptyMessage());
                PlayerManager.SendEnableLocalPlayerInput(playerConnectingToGame.connectionToClient.connectionId);
            }
        }

        void OnTriggerEndGame()
        {
            // Ends the match whatever gameEndCondition is by naming the current top scorer;
            // GetNextState reports GameOver once winner is non-zero.
            winner = RewardManager.Instance.GetPlayerWithHighestScore();
            if (debug) { Debug.LogFormat("[Game State] OnTriggerEndGame - Winner: {0}", winner); }
        }

        void CleanupGame()
        {
            // Runs only on the not-enough-players path, just before LobbyWaiting, so bots are
            // removed and AI despawned before the lobby.
            if (BotManager.Instance != null)
            {
                BotManager.Instance.RemoveAllBots();
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeSpawnAI));
        }
        #endregion
    }
}
