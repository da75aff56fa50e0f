/*
 * Two of the server's game-flow states used by GameStateManager. BotCreation asks the bot manager
 * for bots on entry, then counts player-connected events until as many have arrived as bots were
 * created, and moves to GameInProgress. ChangingMap clears ready flags and bots on entry and, when
 * map cycling is on, picks and starts loading the next level. It returns to LobbyWaiting once
 * every client reports the level loaded, and after a timeout it disconnects players who have not
 * loaded.
 */
using SELDELOR.AI;
using SELDELOR.Utils;
using UnityEngine;
using UnityEngine.UI;
using ProjectX.Player;
using ProjectX.Networking;
using ProjectX.Data;
using ProjectX.Levels;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using BrareBex.Achievements;

namespace ProjectX.CoreGameLoop
{
    public class BotCreation : IGameState
    {
        public static bool debug = false;

        /// <summary>
        /// Set on each entry from InitBots, or 0 when there is no bot manager.
        /// </summary>
        int botsCreated = 0;
        /// <summary>
        /// Incremented by every player-connected event during this state, whether human or bot.
        /// </summary>
        int botsRegistered = 0;


        public BotCreation()
        {

        }

        #region IGameState

        public void EnterState()
        {
            if (debug)
            {
                DebugLog.Log(EndGameManager.Instance, "[Game State] Bot Creation - Enter");
            }
            // Reset on each entry, because the same state object is reused across games.
            botsRegistered = 0;

            if(BotManager.Instance != null)
            {
                botsCreated = BotManager.Instance.InitBots();
            }
            else
            {
                botsCreated = 0;
            }
        }

        public void ExitState()
        {
            if (debug)
            {
                DebugLog.Log(EndGameManager.Instance, "[Game State] Bot Creation - Exit");
            }
        }

        public void Terminate()
        {

        }

        /// <param name="deltaTime"></param>
        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            // For example, if InitBots returns 4, the state holds until 4 connect events have
            // arrived. With 0 bots it moves on at once.
            if (botsRegistered >= botsCreated)
                return GameState.GameInProgress;

            return GameState.BotCreation;
        }

        /// <param name="playerID"></param>
        public void PlayerConnectedDuringState(uint playerID)
        {
            // don't bother updating a list of players, currently not displaying this on the UI
            botsRegistered++;
        }

        /// <param name="playerID"></param>
        public void PlayerDisconnectedDuringState(uint playerID)
        {
        }
        #endregion //IGameState..
    }

    public class ChangingMap : IGameState
    {
        public static bool debug = false;


        /// <summary>
        /// Incremented on each entry and never reset by this class.
        /// </summary>
        int gamesSinceMapChange = 0;

        public ChangingMap()
        {
            gamesSinceMapChange = 0;
        }

        #region IGameState

        public void EnterState()
        {
            if (debug)
            {
                DebugLog.Log(EndGameManager.Instance, "[Game State] Changing Map - Enter");
            }

            gamesSinceMapChange++;

            if (LobbyNetworkManager.Instance != null)
            {
                LobbyNetworkManager.Instance.ServerSetAllReadyStates(false);
            }

            if (BotManager.Instance != null)
            {
                BotManager.Instance.RemoveAllBots();
            }

            // Cycling also needs the level, network and lobby managers. The config manager's
            // current config is read without a check.
            if (ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.mapCycle && 
                LevelManager.Instance != null && 
                UNetManager.Instance != null && 
                LobbyNetworkManager.Instance != null)
            {
                LevelType newLevel = LevelManager.Instance.GetNextAvailableLevel();
                // None means no level is available. Then nothing is loaded and onlineScene stays
                // as it was.
                if(newLevel != LevelType.None)
                {
                    UNetManager.Instance.onlineScene = LevelManager.Instance.GetLevelName(newLevel);
                    // New connections are refused while the new level loads.
                    UNetManager.Instance.SetGameReadyForPlayersToConnect(false);
                    LobbyNetworkManager.Instance.ServerLoadLevel(newLevel);

                    // GetNextState measures the client load timeout from this start time.
                    LevelManager.Instance.LoadStartTime = Time.time;

                    int levelIndex = LevelManager.Instance.GetAvailableLevelIndex(newLevel);
                    // The config's map index is updated only when the level is in the available
                    // list, that is, when the index is 0 or more.
                    if(levelIndex >= 0)
                    {
                        ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.map = levelIndex;
                    }
                }
            }
        }

        public void ExitState()
        {
            if (debug)
            {
                DebugLog.Log(EndGameManager.Instance, "[Game State] Changing Map - Exit");
            }
        }

        public void Terminate()
        {

        }

        /// <param name="deltaTime"></param>
        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            // Polled once per server frame until every client reports the level loaded.
            if (LobbyNetworkManager.Instance.ServerEveryoneLoadedLevel())
            {
                if (debug)
                {
                    DebugLog.Log(EndGameManager.Instance, "[Game State] Changing Map - GetNextState - Everyone Loaded Level");
                }
                HideWinner();

                // if maps are cycling, change to the new online scene
                if (ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.mapCycle)
                {
                    if (debug)
                    {
                        DebugLog.Log(EndGameManager.Instance, "[Game State] Changing Map - GetNextState - Changing Scene ...");
                    }
                    
                    // With cycling on, the server changes to the onlineScene chosen on entry. Both
                    // branches return LobbyWaiting.
                    UNetManager.Instance.ServerChangeScene(UNetManager.Instance.onlineScene);
                    return GameState.LobbyWaiting;
                }

                return GameState.LobbyWaiting;
            }
            else
            {
                // For example, a load started at 100 s with a 30 s maximum: after 130 s, players
                // who have not loaded are disconnected, but only once the server's own level has
                // loaded.
                if(LevelManager.Instance.LoadStartTime + LevelManager.Instance.MaxClientMapChangeTime < Time.time)
                {
                    if(LobbyNetworkManager.LocalLevelLoaded)
                    {
                        LobbyNetworkManager.Instance.DisconnectPlayersNotLoaded();
                    }
                }
            }

            return GameState.LobbyChangeMap;
        }

        /// <param name="playerID"></param>
        public void PlayerConnectedDuringState(uint playerID)
        {
            if (debug)
            {
                DebugLog.Log(EndGameManager.Instance, string.Format("[Game State] Changing Map - PlayerConnectedDuringState - Player ID: {0}", playerID));
            }
        }

        /// <param name="playerID"></param>
        public void PlayerDisconnectedDuringState(uint playerID)
        {
            if (debug)
            {
                DebugLog.Log(EndGameManager.Instance, string.Format("[Game State] Changing Map - PlayerDisconnectedDuringState - Player ID: {0}", playerID));
            }
        }

        /// <summary>
        /// Hides the winner display through the UI network manager before the lobby is resumed.
        /// </summary>
        void HideWinner()
        {
            if(debug)
            {
                DebugLog.Log(EndGameManager.Instance, "[Game State] Changing Map - Hide Winner");
            }
            UINetworkManager.Instance.ServerHideWinner();
        }

        #endregion //IGameState...
    }
}
