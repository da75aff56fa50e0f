/*
 * Runs the networked game flow for one scene. On the server, OnStartServer creates a
 * GameStateManager and spawns the reward, stats, UI, message and exposure manager prefabs, and
 * Update then advances the state machine once per frame. On clients, four custom server messages
 * are routed to handlers that switch local input, UI events, stat tracking and analytics;
 * OnDestroy unregisters those handlers and cleans up the state machine. Static helpers build
 * KillData records from the attacker and victim identities. The server-only queries read
 * gameStateManager, which exists only after OnStartServer has run.
 */
using SELDELOR.AI;
using BrareBex.Achievements;
using SELDELOR.Utils;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.Data;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.Weapons;
using ProjectX.Console;
using ServerConfigList;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Stats;
using ProjectX.XAnalytics;
using ProjectX.Characters;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// The scene's coordinator; every other caller reaches it through the static Instance set in
    /// Awake.
    /// </summary>
    public class GameManager : NetworkBehaviour
    {
        #region vars

        /// <summary>
        /// Each of the five prefab fields in this region is instantiated once in OnStartServer and
        /// passed to NetworkServer.Spawn, so that connected clients also receive the object.
        /// </summary>
        [SerializeField, Tooltip("Reward Manager Prefab")]
        RewardManager rewardManagerPrefab;
        [Tooltip("Game Stats Manager Prefab")]
        [SerializeField]
        GameStatsManager gameStatsManagerPrefab;
        [SerializeField, Tooltip("Message Network Manager Prefab")]
        MessageNetworkManager messageNetworkManagerPrefab;
        [SerializeField, Tooltip("UI Manager Prefab")]
        UINetworkManager uiManagerPrefab;
        [Tooltip("Exposure Manager Prefab")]
        [SerializeField]
        ExposureManager exposureManagerPrefab;
        /// <summary>
        /// Created only in OnStartServer, so it stays null on a client that is not also the server.
        /// Update, InGame and OnDestroy test for null; the server-only queries expect it to exist.
        /// </summary>
        GameStateManager gameStateManager;
        /// <summary>
        /// When true, OnGameStarted enables achievement stat tracking only if UNetManager reports a
        /// quick play game. When false, tracking is enabled at every game start.
        /// </summary>
        [Tooltip("Track stats for achievements etc. in quickplay games only")]
        [SerializeField]
        bool onlyTrackStatsInQuickPlay = true;

        /// <summary>
        /// Holds whichever GameManager ran Awake last.
        /// </summary>
        static GameManager instance = null;
        #endregion //vars

        #region construction

        public GameManager()
        {
        }

        /// <summary>
        /// Static read-only access to the one master instance of this class.
        /// </summary>
        public static GameManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gives the quarry manager only while the current state object is a GameInProgress; in
        /// every other state the result is null.
        /// </summary>
        public QuarryManager QuarryManager
        {
            get
            {
                QuarryManager qmanager = null;

                IGameState state = gameStateManager.GetCurrentState;

                GameInProgress gip = state as GameInProgress;

                if (gip != null)
                {
                    qmanager = gip.QuarryManager;
                }
                return qmanager;
            }
        }

        /// <summary>
        /// A second instance logs an error but still replaces the first as the static instance.
        /// </summary>
        void Awake()
        {
            if (instance != null)
            {
                Debug.LogError("There appears to have been a second GameManager added to the current scene? Bad things will happen!", gameObject);
            }

            instance = this;

        }
        #endregion //construction

        #region server functions

        /// <summary>
        /// The state machine is built before the managers are spawned. Its constructor enters
        /// LobbyWaiting and subscribes to player connect and disconnect events straight away.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            gameStateManager = new GameStateManager();

            // Spawn the Reward manager
            GameObject rm = Instantiate(rewardManagerPrefab.gameObject);
            NetworkServer.Spawn(rm);

            // Spawn Game Stats Manager
            GameObject gsm = (GameObject)Instantiate(gameStatsManagerPrefab.gameObject);
            NetworkServer.Spawn(gsm);

            // Spawn the UI manager
            GameObject uiManager = Instantiate(uiManagerPrefab.gameObject);
            NetworkServer.Spawn(uiManager);

            // Spawn the Message Network Manager
            GameObject mnm = Instantiate(messageNetworkManagerPrefab.gameObject);
            NetworkServer.Spawn(mnm);

            // Spawn Exposure Manager
            GameObject em = (GameObject)Instantiate(exposureManagerPrefab.gameObject);
            NetworkServer.Spawn(em);
        }

        #endregion //server functions

        #region client functions

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Without a client object there is nothing to receive the server's messages on, so no
            // handlers are registered.
            if (UNetManager.Instance.client != null)
            {
                UNetManager.Instance.client.RegisterHandler((short)CustomMsgType.EGameInitialCountdown, OnGameInitialCountdown);
                UNetManager.Instance.client.RegisterHandler((short)CustomMsgType.EGameStart, OnGameStarted);
                UNetManager.Instance.client.RegisterHandler((short)CustomMsgType.EGameCompleted, OnGameCompleted);
                UNetManager.Instance.client.RegisterHandler((short)CustomMsgType.EnableLocalPlayerInput, OnEnableLocalPlayerInput);
            }
        }


        /// <summary>
        /// Reparents first. Then, on the server only, it marks the game as open to connecting
        /// players and starts discovery broadcasts.
        /// </summary>
        protected void Start()
        {
            Reparent();

            if (NetworkServer.active)
            {
                UNetManager.Instance.SetGameReadyForPlayersToConnect(true);

                UNetManager.Instance.StartDiscoveryBroadcasting();
            }
        }

        /// <summary>
        /// Moves this object under the NPC manager's parent. If there is no NPC manager, the
        /// hierarchy is left as it is.
        /// </summary>
        void Reparent()
        {
            if (NPCManager.Instance != null)
                this.transform.parent = NPCManager.Instance.transform.parent;
        }

        /// <summary>
        /// Unregisters the same four message types that OnStartClient registered, and checks both
        /// the manager and its client for null first.
        /// </summary>
        void OnDestroy()
        {
            if (UNetManager.Instance != null)
            {
                if (UNetManager.Instance.client != null)
                {
                    UNetManager.Instance.client.UnregisterHandler((short)CustomMsgType.EGameInitialCountdown);
                    UNetManager.Instance.client.UnregisterHandler((short)CustomMsgType.EGameStart);
                    UNetManager.Instance.client.UnregisterHandler((short)CustomMsgType.EGameCompleted);
                    UNetManager.Instance.client.UnregisterHandler((short)CustomMsgType.EnableLocalPlayerInput);
                }
            }

            // CleanUp drops the state machine's event subscriptions and terminates the active
            // state.
            if(gameStateManager != null)
            {
                gameStateManager.CleanUp();
            }
        }

        /// <summary>
        ///  Server function to check if the game has enough players to start
        /// </summary>
        [Server]
        public bool EnoughPlayersInGame(bool allowDebug = false, bool countBots = false)
        {
            // When called on a client, it logs a warning and returns false.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Boolean ProjectX.CoreGameLoop.GameManager::EnoughPlayersInGame(System.Boolean,System.Boolean)' called on client");
                return default(bool);
            }


            // In a debug build with allowDebug set, one human player is enough to report true.
            if (allowDebug && Debug.isDebugBuild && PlayerManager.Instance.HumanPlayerCount > 0)
            {
                return true;
            }

            int numOfPlayers = PlayerManager.Instance.HumanPlayerCount;
            // With no human players the result is false, even if the configured bots would reach
            // the minimum.
            if (numOfPlayers <= 0)
            {
                return false;
            }

            // Bots count at their configured number, not the number present. For example, 2 humans
            // and 6 configured bots pass 8 to the minimum check.
            if (countBots)
            {
                numOfPlayers += MaximumNumberOfBots();
            }

            return GameDataManager.Instance.MinimumNumberOfPlayersReached(numOfPlayers);
        }

        /// <summary>
        /// Adds the human player count (0 when there is no player manager) to the configured bot
        /// count. For example, 3 humans and 5 configured bots return 8.
        /// </summary>
        public int NumberOfPlayersAndBots()
        {
            int numOfPlayers = 0;

            if (PlayerManager.Instance != null)
            {
                numOfPlayers += PlayerManager.Instance.HumanPlayerCount;
            }


            numOfPlayers += MaximumNumberOfBots();

            return numOfPlayers;
        }

        /// <summary>
        /// Returns the bot count from the current server config, or 0 when the config manager or
        /// its current config is missing.
        /// </summary>
        public int MaximumNumberOfBots()
        {
            if (ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null)
            {
                return ServerConfigManager.Instance.CurrentServerConfig.numberOfBots;
            }

            return 0;
        }

        [Server]
        public bool IsGameRunning()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Boolean ProjectX.CoreGameLoop.GameManager::IsGameRunning()' called on client");
                return default(bool);
            }
            
            // True only in GameInProgress. The winner and scores screens give false here, although
            // InGame treats them as in game.
            GameState currentState = gameStateManager.CurrentState;
            if (currentState != GameState.GameInProgress)
            {
                return false;
            }

            return true;
        }

        [Server]
        public bool LobbyFinalCountdown()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Boolean ProjectX.CoreGameLoop.GameManager::LobbyFinalCountdown()' called on client");
                return default(bool);
            }

            // True only when the state is LobbyCountdownToStart and that state object reports its
            // final countdown.
            GameState currentState = gameStateManager.CurrentState;
            if (currentState != GameState.LobbyCountdownToStart)
            {
                return false;
            }

            // If the dictionary entry for this key is not a LobbyCountdownToStart, the cast gives
            // null and the result is false.
            LobbyCountdownToStart countdownState = gameStateManager.GetCurrentState as LobbyCountdownToStart;

            if (countdownState != null)
            {
                return countdownState.FinalCountdown;
            }

            return false;
        }
        #endregion //client functions

        #region client event responses

        /// <summary>
        ///  When the game has finished initialising, ie below the minimum number of players, this message is sent from the server
        /// </summary>
        /// <param name="msg"></param>
        [Client]
        void OnGameInitialCountdown(NetworkMessage msg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameManager::OnGameInitialCountdown(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }

            // The initial countdown also turns on local input, just as the separate
            // EnableLocalPlayerInput message does.
            OnEnableLocalPlayerInput(msg);

            // The quarry meter is shown only when the config allows a nonzero number of quarries.
            // A missing config logs an error, and the console is still enabled afterwards.
            if (ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null)
            {
                if (ServerConfigManager.Instance.CurrentServerConfig.NumberOfQuarries != 0)
                {
                    // If we are allowed to have quarries, then show the various corresponding bit of UI
                    EventHandler.ExecuteEvent<bool>(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), true);
                }
            }
            else
            {
                Debug.LogError("GameManager::OnGameStarted - CurrentServerConfig is null!");
            }

            // Enable the console in-game
            ConsoleManager.Instance.LocalInGameplay = true;

        }

        /// <summary>
        ///  When the game has started, ie when there are enough players, this message is sent from the server
        /// </summary>
        /// <param name="msg"></param>
        [Client]
        void OnGameStarted(NetworkMessage msg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameManager::OnGameStarted(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }


            // Decides whether achievements record stats for this game; see
            // onlyTrackStatsInQuickPlay.
            if (onlyTrackStatsInQuickPlay)
            {
                if (UNetManager.Instance != null && UNetManager.Instance.IsQuickPlayGame())
                {
                    AchievementsManager.Instance.EnableStatTracking(true);
                }
                else
                {
                    AchievementsManager.Instance.EnableStatTracking(false);
                }
            }
            else
            {
                AchievementsManager.Instance.EnableStatTracking(true);
            }


            // Analytics is optional here. AchievementsManager, StatsManager and
            // MessageNetworkManager are used directly, so they must already exist on the client.
            if (AnalyticsManager.Instance != null)
                AnalyticsManager.Instance.SendGameStart();

            AchievementsManager.Instance.AddToStatistic(Statistics.game_started, 1);
            StatsManager.Instance.StorePlayerChoiceStats();

            // Reports back through the message manager that this client has started the game.
            MessageNetworkManager.Instance.ClientSendMessage(NetworkMessageType.StartGame);
        }

        /// <summary>
        ///  When the game has ended, this message is sent from the server
        /// </summary>
        /// <param name="msg"></param>
        [Client]
        void OnGameCompleted(NetworkMessage msg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameManager::OnGameCompleted(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }

            // Hide the quarry locator UI
            EventHandler.ExecuteEvent<bool>(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), false);

            // Hide Favour Panel
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HideFavourPanel));

            // Resets the message manager's initial-ignore state at the end of the game.
            MessageNetworkManager.Instance.ResetInitialIgnoreMessages();
        }

        /// <summary>
        /// This message is sent from the server when the countdown has finished, the game is about to start
        /// </summary>
        /// <param name="msg"></param>
        [Client]
        void OnEnableLocalPlayerInput(NetworkMessage msg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameManager::OnEnableLocalPlayerInput(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }

            // Also called directly from OnGameInitialCountdown, so the two messages enable input
            // the same way.
            PlayerManager.Instance.EnableLocalPlayerGameplayInput(true);
        }
        #endregion // client event responses

        #region update function

        /// <summary>
        /// Runs on the server only. Each frame it passes deltaTime to the state machine, and that
        /// call may move to another state.
        /// </summary>
        [ServerCallback]
        void Update()
        {
            if (!NetworkServer.active) // v. basic check to ensure we're not on a client
            {
                return;
            }

            if (gameStateManager != null)
            {
                gameStateManager.UpdateGameState(Time.deltaTime);
            }
        }
        #endregion //update function


        #region support functions

        /// <summary>
        /// Searches human players first, then NPCs by the same id; returns null if neither holds
        /// it.
        /// </summary>
        internal XActor GetActorByNetId(uint id)
        {
            XActor xactor = PlayerManager.Instance.GetPlayerByNetId(id);
            if(xactor == null)
            {
                xactor = NPCManager.Instance.GetNPCByID(id);
            }

            return xactor;
        }

        /// <summary>
        /// Fills in only the two ids and the innocent kill type; all other KillData fields keep
        /// their defaults.
        /// </summary>
        public static KillData GenerateInnocentKillData(uint attackerNetID, uint victimNetID)
        {
            KillData data = new KillData();
            data.killerID = attackerNetID;
            data.deceasedID = victimNetID;
            data.killType = KillType.KILL_INNOCENT;
            return data;
        }

        /// <summary>
        /// When either identity is null, it logs an error and returns default KillData. Weapon rank
        /// is filled in only on the server. Guard proximity is read only on the server or on the
        /// attacker's own client.
        /// </summary>
        public static KillData GenerateKillData(NetworkIdentity attackerNetID, NetworkIdentity victimNetID, WeaponType attackerWeaponType, KillBonusStates killBonusStates)
        {
            KillData data = new KillData();

            if (attackerNetID != null && victimNetID != null)
            {
                data.killerID = attackerNetID.netId.Value;
                data.deceasedID = victimNetID.netId.Value;
                data.weaponType = attackerWeaponType;
                data.arrested = false; // set false by default

                if (NetworkServer.active)
                {
                    data.weaponRank = RewardManager.Instance.GetRankForWeapon(data.killerID, data.weaponType);
                }

                // Check if the victim was exposed and/or things like hidden etc;
                XPlayer playerAttacker = PlayerManager.Instance.GetPlayerByNetId(attackerNetID.netId);
                // Riposte and arrest come from the attacker's attack component. Attackers that are
                // not players, or have no such component, keep isRiposte false and arrested false.
                if (playerAttacker != null)
                {
                    XPlayerAttack attack = Utility.GetComponentForType<XPlayerAttack>(playerAttacker.gameObject);
                    if (attack != null)
                    {
                        data.isRiposte = attack.IsRiposting;

                        data.arrested = attack.CaughtBySecurity;
                    }

                    if (NetworkServer.active || playerAttacker.isLocalPlayer)
                    {
                        // Guard is nearby
                        PlayerLocalData localData = Utility.GetComponentForType<PlayerLocalData>(playerAttacker.gameObject);
                        if (localData != null && localData.LocalPlayerData != null)
                        {
                            // True for any caution status other than None.
                            data.guardNearby = (!(localData.LocalPlayerData.CautionStatus == CautionStatus.None));
                        }
                    }
                }

                // Local kill bonuses, ie things that affect rewards
                if (killBonusStates != null)
                {
                    if (killBonusStates.attackerInVignette)
                        data.killBonus |= KillBonus.Hidden;
                    if (killBonusStates.victimExposed)
                        data.killBonus |= KillBonus.Exposed;
                    // Any of flash, reveal, disguise or riposte grants the Ability bonus. Only
                    // disguise and reveal also set their own flags.
                    if (killBonusStates.victimFlashed || killBonusStates.victimRevealed || killBonusStates.attackerDisguised || data.isRiposte /*riposte*/)
                    {
                        data.killBonus |= KillBonus.Ability;

                        if (killBonusStates.attackerDisguised)
                            data.killerDisguised = true;
                        if (killBonusStates.victimRevealed)
                            data.victimRevealed = true;
                    }

                    // The exposure modifier comes from RewardManager for any non-null bonus
                    // states, on both server and client.
                    data.exposureMod = RewardManager.Instance.GetModifierForExposureValue(killBonusStates.exposureVal);
                }

            }
            else
            {
                Debug.LogError("GameManager::GenerateKillData cannot generate kill data attackerNetID or victimNetID is not valid");
            }

            return data;
        }

        /// <summary>
        /// True in the in-progress, winner and scores states. False in every other state, and
        /// whenever there is no state manager, as on a client.
        /// </summary>
        internal bool InGame()
        {
            if (gameStateManager != null)
            {
                if (gameStateManager.CurrentState == GameState.GameInProgress ||
                    gameStateManager.CurrentState == GameState.GameShowScores ||
                    gameStateManager.CurrentState == GameState.GameShowWinner)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion // support functions
    }
}
