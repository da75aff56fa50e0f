/*
 * Keeps the networked lobby's list of player records and uses it to coordinate ready states, level
 * loading, scene tracking, player-name lookups and a server-wide average rating. Player records
 * join and leave through OnCreatePlayerData and OnRemovePlayerData, and each change raises
 * PlayerDataListChanged so listeners see the same list instance. On the server, the first joining
 * record fixes the active season and later joins, leaves and fetched season data recompute the
 * average rating pushed to UNetManager. Level changes go from ServerLoadLevel to every client
 * through an RPC, and per-player LevelLoaded flags come back through the client's own record. Two
 * synced values, the server config JSON and the waiting-player count, travel through OnSerialize
 * and OnDeserialize, and their change hooks apply them locally.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;
using Opsive.ThirdPersonController;
using ProjectX.Ratings;
using ProjectX.Networking;
using ProjectX.CoreGameLoop;
using ProjectX.Player;
using ProjectX.Levels;

namespace ProjectX
{
    /// <summary>
    /// Scene-persistent network singleton. Server-only members are marked [Server] and client-only
    /// ones [Client], and several methods branch on NetworkServer.active so that a host, which is
    /// both server and client, runs each step once.
    /// </summary>
    public class LobbyNetworkManager : NetworkBehaviour
    {
        /// <summary>
        /// Shared switch for every debug log in this class. It is static, so it affects all
        /// instances at once.
        /// </summary>
        public static bool debug;
        /// <summary>
        /// Set in Awake, so the most recently awoken instance wins, and Instance stays null until
        /// one has awoken.
        /// </summary>
        private static LobbyNetworkManager instance = null;
        public static LobbyNetworkManager Instance { get { return instance; } }

        public LobbyPlayerData lobbyPlayerDataPrefab;

        /// <summary>
        /// Static and starting true, so a process that has never loaded a level reports itself as
        /// loaded. ServerLoadLevel and RpcLoadLevel clear it, and SetLevelLoaded sets it again.
        /// </summary>
        private static bool localLevelLoaded = true;
        public static bool LocalLevelLoaded { get { return localLevelLoaded; } }

        /// <summary>
        /// The local client's own record, set through SetClientPlayerData. Every client-to-server
        /// command in this class goes through it and is skipped while it is null.
        /// </summary>
        private LobbyPlayerData clientPlayerData = null;

        /// <summary>
        /// Synced from server to clients under dirty bit 1. OnDeserialize calls the hook on every
        /// later change, but the initial snapshot only assigns the field, which is why
        /// OnStartClient replays it.
        /// </summary>
        [SyncVar(hook = "OnServerConfigJSONUpdated")]
        public string serverConfigJson;

        /// <summary>
        /// Synced under dirty bit 2. The hook only raises its event while the count is under the
        /// game's minimum player count.
        /// </summary>
        [SyncVar(hook = "OnLobbyWaitingPlayerCountUpdated")]
        public int lobbyWaitingPlayerCount = 0;

        /// <summary>
        /// Authoritative list of lobby player records on this process. The public getter hands out
        /// this same list, and events pass it too, so callers must not modify it.
        /// </summary>
        private System.Collections.Generic.List<LobbyPlayerData> lobbyPlayerDatas = new System.Collections.Generic.List<LobbyPlayerData>();
        public System.Collections.Generic.List<LobbyPlayerData> LobbyPlayerDatas { get { return lobbyPlayerDatas; } }

        // Keep track of what active season the server loaded at when it started.
        private int activeSeasonOnServerStart = -1;
        /// <summary>
        /// Season used for rating averages. A value of -1 means no season is set, and
        /// CalculateServerRating then does nothing.
        /// </summary>
        public int ActiveSeasonOnServerStart { get { return activeSeasonOnServerStart; } }

        #region Unity Overrides

        /// <summary>
        /// Registers for game start, ready-state and name-request events on every process. The
        /// season events are registered only in OnStartServer, because only the server averages
        /// ratings.
        /// </summary>
        protected void Awake()
        {
            instance = this;

            // Subscribes to a static event, so OnDestroy must unsubscribe or the static delegate
            // would keep calling a destroyed object.
            UISceneManager.UISceneGroupFinishedLoading += UISceneGroupFinishedLoading;

            EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReadyStateChanged), OnReadyStateChanged);
            EventHandler.RegisterEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.RequestPlayerNameUpdate), OnPlayerNameUpdateRequested);

            // Keeps the object, its list and its synced values alive across the level loads it
            // triggers itself.
            Object.DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Undoes Awake's and OnStartServer's subscriptions. The season handlers are unregistered
        /// here even on a pure client, where they were never registered.
        /// </summary>
        protected void OnDestroy()
        {
            UISceneManager.UISceneGroupFinishedLoading -= UISceneGroupFinishedLoading;

            // These two handlers were registered only in OnStartServer.
            EventHandler.UnregisterEvent<int>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ActiveSeasonFetched), OnActiveSeasonFetched);
            EventHandler.UnregisterEvent<ulong, Ratings.PlayerSeasonData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerSeasonDataFetched), OnPlayerSeasonDataFetched);

            EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.GameStart), OnGameStart);
            EventHandler.UnregisterEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReadyStateChanged), OnReadyStateChanged);
            EventHandler.UnregisterEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.RequestPlayerNameUpdate), OnPlayerNameUpdateRequested);

            // Clear all cached player season data
            if (Ratings.PlayerRatingManager.Instance != null) {
                Ratings.PlayerRatingManager.Instance.ClearAllCachedPlayerSeasonData();
            }
        }

        /// <summary>
        /// Server start hook. It adds the rating-related handlers and logs NAT helper details when
        /// a UNetManager exists.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            EventHandler.RegisterEvent<int>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ActiveSeasonFetched), OnActiveSeasonFetched);
            EventHandler.RegisterEvent<ulong, Ratings.PlayerSeasonData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerSeasonDataFetched), OnPlayerSeasonDataFetched);

            if (Networking.UNetManager.Instance != null) {
                Networking.UNetManager.Instance.LogNatHelperInfo();
            }
        }

        /// <summary>
        /// On a pure client, the initial sync sets serverConfigJson without calling its hook, so
        /// the value is applied here by hand. A host is excluded, because its server side sets the
        /// config itself in UISceneGroupFinishedLoading.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            if (!NetworkServer.active && !string.IsNullOrEmpty(serverConfigJson))
            {
                if (debug) DebugLog.Log(this, "OnStartClient: " + serverConfigJson);
                OnServerConfigJSONUpdated(serverConfigJson);
            }
        }

        #endregion


        /// <summary>
        /// Called with the local client's own record. Until it is set, ClientReady, scene tracking
        /// and level-loaded reports do nothing.
        /// </summary>
        public void SetClientPlayerData(LobbyPlayerData playerData)
        {
            if (debug)DebugLog.Log(this, "SetClientPlayerData");
            clientPlayerData = playerData;
        }

        /// <summary>
        /// Adds a record once and broadcasts the updated list. A null record or one already in the
        /// list is ignored, apart from a debug warning.
        /// </summary>
        public void OnCreatePlayerData(LobbyPlayerData lobbyPlayerData)
        {
            if (lobbyPlayerData == null)
            {
                if (debug) DebugLog.LogWarning(this, "OnCreatePlayerData - lobbyPlayerData is NULL!");
                return;
            }

            // Contains is a reference check, so the same object registered twice is rejected,
            // while two different objects for the same player would both be kept.
            if (!lobbyPlayerDatas.Contains(lobbyPlayerData))
            {
                if (debug) DebugLog.Log(this, string.Format("OnCreatePlayerData - Add Player Data - Owner Player ID: {0}, Player Name: {1}", lobbyPlayerData.OwnerPlayerID, lobbyPlayerData.PlayerName));

                lobbyPlayerDatas.Add(lobbyPlayerData);

                Opsive.ThirdPersonController.EventHandler.ExecuteEvent<List<LobbyPlayerData>>
                    (EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerDataListChanged), lobbyPlayerDatas);
                
                //Server: this would fetch the current active season, if this:
                //- we are server
                //- this is the first player joining so we haven't fetched the active season 
                if (NetworkServer.active && lobbyPlayerDatas.Count == 1)
                {
                    if (debug)
                    {
                        Debug.LogFormat("LobbyNetworkManager::OnCreatePlayerData - The first player just connected, will fetch active season.");
                    }
                    // On the server, the first record to arrive triggers the season lookup. Joins
                    // after the first do not fix the season again, and OnRemovePlayerData resets
                    // it to -1 when the lobby empties.
                    SetActiveSeasonIfRequired();
                }
            } 
            else if (debug)
            {
                DebugLog.LogWarning(this, "OnCreatePlayerData - lobbyPlayerData already added!");

            }
        }

        /// <summary>
        /// Removes a known record, broadcasts the list, and on the server recomputes the average
        /// rating without the departed player.
        /// </summary>
        public void OnRemovePlayerData(LobbyPlayerData lobbyPlayerData)
        {
            if (lobbyPlayerData == null)
            {
                if (debug) DebugLog.LogWarning(this, "OnRemovePlayerData - lobbyPlayerData is NULL!");
                return;
            }

            if (lobbyPlayerDatas.Contains(lobbyPlayerData))
            {
                if (debug) DebugLog.Log(this, "Remove Player Data");
                // Removes by reference, matching the Contains check above.
                lobbyPlayerDatas.Remove(lobbyPlayerData);

                Opsive.ThirdPersonController.EventHandler.ExecuteEvent<List<LobbyPlayerData>>
                    (EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerDataListChanged), lobbyPlayerDatas);

                //no point recalculating server rating if we're the server and have been shutdown
                //its just going to log an error
                if (NetworkServer.active) {
                    // Skipped once the server is no longer active, because at that point the
                    // rating update would only log an error.
                    CalculateServerRating();
                }

                //Server: if this is the last player to disconnect, reset our recorded season in case we start a new game.
                if (lobbyPlayerDatas.Count == 0)
                {
                    if (debug)
                    {
                        Debug.LogFormat("LobbyNetworkManager::OnRemovePlayerData - The last player just disconnected, will set active season back to -1");
                    }
                    // Example: two players join, so the first sets the season, then both leave and
                    // it returns to -1. The next first joiner makes SetActiveSeasonIfRequired read
                    // the season again.
                    activeSeasonOnServerStart = -1;
                }

            } 
            else if (debug)
            {
                DebugLog.LogWarning(this, "OnRemovePlayerData - lobbyPlayerData not found!");
            }

        }

        /// <summary>
        /// Server-side cleanup for a dropped connection. It finds the record by ClientConnectionID,
        /// handles the rating side, then destroys the record's network object on all clients.
        /// </summary>
        [Server]
        public void PlayerDisconnected(int connID)
        {
            if (debug) DebugLog.Log(this, string.Format("Player Disconnected: {0}", connID));
            // Find returns null when no record has this connection ID, such as a connection that
            // never spawned one, and the method then does nothing.
            LobbyPlayerData ld = lobbyPlayerDatas.Find(x => x.ClientConnectionID == connID);
            if (ld != null)
            {
                if(Ratings.PlayerRatingManager.Instance != null) {
                    //Leaving while a game is running costs rating.
                    if (GameManager.Instance != null && GameManager.Instance.IsGameRunning())
                    {
                        // The penalty applies only while GameManager reports a running game, so
                        // leaving from the lobby is free.
                        Ratings.PlayerRatingManager.Instance.PenalisePlayerDisconnectingDuringGame(ld.PlayerSteamID);
                    }
                    Ratings.PlayerRatingManager.Instance.ClearCachedPlayerSeasonData(ld.PlayerSteamID);
                }

                // Destroys the record's networked object everywhere. Taking it out of
                // lobbyPlayerDatas is not done here.
                NetworkServer.Destroy(ld.gameObject);
            }
        }

        /// <summary>
        /// Returns the first record whose ClientConnectionID matches, or null.
        /// </summary>
        [Server]
        public LobbyPlayerData GetPlayerData(int connID)
        {
            if (debug) DebugLog.Log(this, string.Format("GetPlayerData: {0}", connID));

            LobbyPlayerData ld = lobbyPlayerDatas.Find(x => x.ClientConnectionID == connID);
            return ld;
        }

        /// <summary>
        /// Linear scan by PlayerSteamID. It returns the first match, or null when none matches.
        /// </summary>
        [Server]
        public LobbyPlayerData GetPlayerDataForSteamID(ulong steamID)
        {
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                
                if (lobbyPlayerDatas[i].PlayerSteamID == steamID)
                {
                    return lobbyPlayerDatas[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reacts only to the gameplay UI scene group. The server publishes its current config as
        /// JSON, a pure client applies whatever JSON it already holds, and any active client then
        /// asks the server through its record to update timers for its local player.
        /// </summary>
        void UISceneGroupFinishedLoading(string assetBundleName)
        {
            // Exact string match on the asset bundle name, so any other scene group finishing is
            // ignored.
            if (assetBundleName == "ui_gameplay.ab")
            {
                if (NetworkServer.active)
                {
                    if (debug) DebugLog.Log(this, "SERVER SIDE is there a CurrentServerconfig");
                    //Setup the current server configuration.
                    if (Singleton<ServerConfigList.ServerConfigManager>.Instance.CurrentServerConfig != null)
                    {
                        if (debug) DebugLog.Log(this, "SERVER serverConfigJson: " + serverConfigJson);
                        // Assigning through the property, not the field, marks dirty bit 1 so the
                        // JSON is sent to clients. On a host it also runs the change hook locally.
                        NetworkserverConfigJson = JsonUtility.ToJson(Singleton<ServerConfigList.ServerConfigManager>.Instance.CurrentServerConfig);
                    }
                }
                else if (!string.IsNullOrEmpty(serverConfigJson))
                {
                    if (debug) DebugLog.Log(this, "CLIENT - not server? serverConfigJson: " + serverConfigJson);
                    OnServerConfigJSONUpdated(serverConfigJson);

                }

                //NETCODE - Update timers for the client
                if (NetworkClient.active)
                {
                    // Runs on a host as well as on pure clients, because NetworkClient.active is
                    // true for both.
                    XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
                    if (localPlayer != null)
                    {
                        if(clientPlayerData != null)
                        {
                            clientPlayerData.CmdUpdateTimers(localPlayer.PlayerID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebroadcasts the current list without changing it, so UI can refresh after a field
        /// inside a record, such as ready state, changes.
        /// </summary>
        public void PlayerDataChanged()
        {
            if (debug) DebugLog.Log(this, "PlayerDataChanged");
            EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerDataListChanged), lobbyPlayerDatas);
        }

        /// <summary>
        /// The player ID and state are not used. Any ready change simply triggers a full list
        /// refresh.
        /// </summary>
        private void OnReadyStateChanged(uint playerID, bool readyState)
        {
            if (debug) DebugLog.Log(this, "OnReadyStateChanged");
            PlayerDataChanged();
        }

        /// <summary>
        /// Fixes the season used for rating averages, but only for quickplay games. With no
        /// UNetManager or no PlayerRatingManager it logs an error, and in the second case it also
        /// clears the season to -1.
        /// </summary>
        [Server]
        public void SetActiveSeasonIfRequired()
        {
            if (UNetManager.Instance == null)
            {
                Debug.LogError("LobbyNetworkManager::FetchActiveSeasonIfRequired - No UNetManager!");
            }
            //The server config is for quickplay
            else if (UNetManager.Instance.IsQuickPlayGame())
            {
				//And also the service is online
				if (PlayerRatingManager.Instance != null)
                {
                    //Set current season at server start to be the fetched season. This is used to detect season changes (although this probably will basically never happen).
                    activeSeasonOnServerStart = Ratings.PlayerRatingManager.Instance.ActiveSeason;
                    if (debug)
                    {
                        Debug.LogFormat("LobbyNetworkManager::FetchActiveSeasonIfRequired - Quickplay game detected. Game will affect player ratings for season {0}.", activeSeasonOnServerStart);
                    }

                    //Now the active season is fetched on the server, we'd better recalculate the server's average rating, now that we have an active season to calculate.
                    CalculateServerRating();
                }
                else
                {
                    Debug.LogError("LobbyNetworkManager::FetchActiveSeasonIfRequired - No PlayerRatingManager instance?");
                    activeSeasonOnServerStart = -1;
                }
            }
            else if (debug)
            {
                Debug.Log("LobbyNetworkManager::FetchActiveSeasonIfRequired - Non-quickplay game detected. Game will not affect player ratings.");

            }
        }

        /// <summary>
        /// Handles a season value arriving from the ratings service. It is ignored for
        /// non-quickplay configs and while a game is running, and otherwise it replaces the stored
        /// season and recomputes the average rating.
        /// </summary>
        [Server]
        private void OnActiveSeasonFetched(int season)
        {
            if (debug)
            {
                Debug.LogFormat("LobbyNetworkManager::OnActiveSeasonRetrieved - New active season is {0}", season);
            }

            //This is potentially called after we've chosen a server lobby config. In that case ignore it here.
            if (!UNetManager.Instance.IsQuickPlayGame())
            {
                if (debug) {
                    Debug.Log("LobbyNetworkManager::OnActiveSeasonFetched - Non-default server config detected. Ignoring new season.");
                }		
                return;
            }
            else if (GameManager.Instance != null && GameManager.Instance.IsGameRunning())
            {
                //A season change during a running game is ignored; the game keeps the season it started with.
            }
            //Changed to having a UINetworkManager instance. Will always be true if we are gameplay server (at least in quickplay mode)
            else if (UINetworkManager.Instance != null && UNetManager.Instance.IsQuickPlayGame())
            {
                // Replacing the season changes which per-season rating every player contributes,
                // so the average is recomputed right away.
                activeSeasonOnServerStart = season;
                CalculateServerRating();
            }
        }

        /// <summary>
        /// The arguments are unused. Any player's newly fetched season data may change the average,
        /// so the whole lobby is recomputed.
        /// </summary>
        [Server]
        private void OnPlayerSeasonDataFetched(ulong playerSteamID, Ratings.PlayerSeasonData data)
        {
            //Recalculate our server rating
            CalculateServerRating();
        }

        /// <summary>
        /// Averages the cached rating of every lobby record for the stored season and sends the
        /// result to UNetManager, or -1 when no rating could be counted.
        /// </summary>
        [Server]
        private void CalculateServerRating()
        {
            //If we don't have an instance of PlayerRatingManager, abort
            if (PlayerRatingManager.Instance == null)
            {
                Debug.LogError("LobbyNetworkManager::UpdateServerRating - cannot update server rating as PlayerRatingManager.Instance is null.");
                return;
            }

            //If we don't have an active season, abort
            if (activeSeasonOnServerStart < 0)
            {
                // Returns without sending anything, so UNetManager keeps its last value until a
                // season is set.
                return;
            }

            //Now we run through our ratings and calculate the average for the current active season.
            //We ignore any players with ratings that are not for the active season.
            float ratingSum = 0;
            // Records whose cached season data is null are left out of both the sum and the count,
            // so they do not pull the average toward zero.
            int numRatingsCounted = 0;
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                // Example: players rated 1200 and 1000 plus a record with PlayerSteamID 0 give sum
                // 2200, count 2 and average 1100.
                if (lobbyPlayerDatas[i].PlayerSteamID > 0)//Zero indicates invalid, don't bother checking ratings for bots
                {
                    Ratings.PlayerSeasonData seasonData = PlayerRatingManager.Instance.GetCachedPlayerSeasonData(lobbyPlayerDatas[i].PlayerSteamID);

                    //If it's null, maybe ratings are offline or they're a non-ranked as their rating service login failed
                    if (seasonData != null)
                    {
                        //If we haven't saved any info for this season yet, add a seasondata object with default rating
                        if (!seasonData.Seasons.HasSeasonData(activeSeasonOnServerStart))
                        {
                            // Adds an entry for a player with no data in this season, so the
                            // GetSeasonData call below finds one. This changes the cached data
                            // shared with PlayerRatingManager.
                            seasonData.Seasons.AddNewSeasonData(activeSeasonOnServerStart);
                        }

                        //Tally the season rating for this player
                        ratingSum += seasonData.Seasons.GetSeasonData(activeSeasonOnServerStart).Rating;
                        numRatingsCounted++;
                    }
                }
            }

            //If we collected at least one rating, now calculate the average and send to UNetManager.
            if (numRatingsCounted > 0)
            {
                // Float division, so 1200 and 1001 give 1100.5 and not a truncated value.
                float averageSum = ratingSum / numRatingsCounted;
                if (debug)
                {
                    Debug.LogFormat("LobbyNetworkManager::UpdateServerRating - Server average rating recalculated to be {0}.", averageSum);
                }
				
				//Setting this also does a push to the rating service.
                UNetManager.Instance.SetServerRating(averageSum);
            }
            else
            {
                //No players with ratings, use a negative value to indicate invalid
                UNetManager.Instance.SetServerRating(-1.0f);
            }
        }

        /// <summary>
        /// Server reaction to the game-start event. It runs the server-side Play button action
        /// first, then tells every client to start.
        /// </summary>
        [Server]
        private void OnGameStart()
        {
            if (debug) DebugLog.Log(this, "OnGameStart");

            //NETCODE - Call play scene button click on the server
            UINetworkManager.Instance.ServerUIButtonClick(UISceneButton.UISceneButtonType.Play, true);

            //NETCODE - Start game (load level)
            CallRpcStartGame();
        }

        /// <summary>
        /// Runs on each client, host included, when the server calls CallRpcStartGame.
        /// </summary>
        [ClientRpc]
        private void RpcStartGame()
        {
            //Assume the server has called ServerLoadLevel before this is called
            ClientStartGame();
        }

        /// <summary>
        /// Server entry point for a level change. The host loads the level directly and clears
        /// every LevelLoaded flag, then the RPC reaches all clients.
        /// </summary>
        [Server]
        public void ServerLoadLevel(LevelType level)
        {
            if (debug) DebugLog.Log(this, string.Format("ServerLoadLevel - Level: {0}", level));

            if (NetworkServer.active)
            {
                //NETCODE - On the server we don't get the rpc call
                LoadLevel(level);

                //Reset level loaded status
                foreach (LobbyPlayerData playerData in lobbyPlayerDatas)
                {
                    // Flags are cleared before clients report back, so ServerEveryoneLoadedLevel
                    // stays false until each record's CmdSetLevelLoaded sets it again.
                    playerData.LevelLoaded = false;
                }
                // The server's own flag is cleared too, because ServerEveryoneLoadedLevel also
                // checks it.
                localLevelLoaded = false;
            }

            // Sent even to a host's own client side, where RpcLoadLevel skips the load because
            // this branch already did it.
            CallRpcLoadLevel(level);
        }

        /// <summary>
        /// Client side of ServerLoadLevel. On a host, NetworkServer.active is true, so the level is
        /// not started a second time.
        /// </summary>
        [ClientRpc]
        private void RpcLoadLevel(LevelType level)
        {
            if (debug) DebugLog.Log(this, string.Format("RpcLoadLevel - Level: {0}", level));

            //On the client the server calls this function, on the server don't worry about it.
            if (!NetworkServer.active)
            {
                // A pure client clears only its own static flag, because per-player flags live on
                // the server.
                LoadLevel(level);
                localLevelLoaded = false;
            }

        }

        /// <summary>
        /// Shared loader for the server and client paths. It marks the level change as in progress
        /// before handing the level to LevelManager.
        /// </summary>
        private void LoadLevel(LevelType level)
        {
            if (debug) DebugLog.Log(this, string.Format("LoadLevel - Level: {0}", level));

            // Start the loading of the next level
            LevelManager.Instance.ChangingLevel = true;
            // The second argument is passed unchanged to LevelManager.
            LevelManager.Instance.SetNextLevel(level, true);
        }

        /// <summary>
        /// Client side of a game start. It remembers the local player's character and skin in user
        /// prefs, signals PlayerStartLevel on the local player's object, then raises the global
        /// StartLevel event.
        /// </summary>
        [Client]
        public void ClientStartGame()
        {
            if (debug) DebugLog.Log(this, "ClientStartGame");

            XPlayer lp = PlayerManager.Instance.GetLocalPlayer();
            if (lp != null)
            {
                var character = Utility.GetComponentForType<PlayerCharacter>(lp.gameObject);
                if (character != null)
                {
                    // Both stored from the local player's PlayerCharacter, only when that
                    // component exists on the player object.
                    UserPrefs.SetLastUsedCharacter(character.CharacterType);
					UserPrefs.SetLastUsedCharacterSkin(character.SkinIdx, Characters.CharacterType.None);
                }

                if (debug) DebugLog.Log(this, "ClientStartGame - Telling Server");
                // Raised on the local player's own object, not globally, so only handlers attached
                // to that player react.
                EventHandler.ExecuteEvent(lp.gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerStartLevel));
            }
            else
            {
                if (debug) DebugLog.LogWarning(this, "ClientStartGame - Local Player Not Valid!");
            }

            //Call this here only because on the client the server doesn't call the Rpc
            EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartLevel));
        }

        /// <summary>
        /// True only when the lobby has at least one record and every record reports ready. A null
        /// entry counts as not ready.
        /// </summary>
        [Server]
        public bool AllConnectionsReady()
        {
            // An empty lobby is never ready, so a game cannot start with no players.
            if(LobbyPlayerDatas.Count == 0)
            {
                return false;
            }
            foreach (LobbyPlayerData lbData in lobbyPlayerDatas)
            {
                // Stops at the first record that is not ready.
                if (lbData == null || !lbData.IsReady)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Forces every record to the given ready state. It toggles only records that differ,
        /// because ToggleIsReady is the only state change used here.
        /// </summary>
        [Server]
        public void ServerSetAllReadyStates(bool setReadyState)
        {
            if (debug) DebugLog.Log(this, string.Format("ServerSetAllReadyStates: {0}", setReadyState));
            foreach (LobbyPlayerData lbData in lobbyPlayerDatas)
            {
                // Comparing first keeps records already in the target state from being flipped the
                // wrong way.
                if (lbData.IsReady != setReadyState)
                {
                    lbData.ToggleIsReady();
                }
            }
        }

        /// <summary>
        /// Flips the local player's ready state through its own record, and does nothing before
        /// SetClientPlayerData.
        /// </summary>
        [Client]
        public void ClientReady()
        {
            if (clientPlayerData != null)
            {
                if(debug)DebugLog.Log(this, "ClientReady");

                clientPlayerData.ToggleIsReady();
            }
        }

        /// <summary>
        /// Change hook for the config JSON. It stores the value, makes a non-server parse it into
        /// the current config, then makes every process run the selection step with it.
        /// </summary>
        void OnServerConfigJSONUpdated(string newJson)
        {
            if (debug) DebugLog.Log(this, "#################################### OnServerConfigJSONUpdated: " + newJson);
            NetworkserverConfigJson = newJson;

            // The server already holds the config object it serialized, so only clients rebuild it
            // from JSON.
            if (!isServer)
            {
                Singleton<ServerConfigList.ServerConfigManager>.Instance.SetupCurrentServerConfigFromJson(newJson);
            }

            // The second argument is always empty here.
            Singleton<ServerConfigList.ServerConfigManager>.Instance.OnServerConfigUserGeneratedSelected(newJson, string.Empty);
        }

        /// <summary>
        /// Change hook for the waiting-player count. It stores the value and raises
        /// LobbyWaitingPlayersNumberChange only while the count is below the minimum.
        /// </summary>
        private void OnLobbyWaitingPlayerCountUpdated(int newCount)
        {
            NetworklobbyWaitingPlayerCount = newCount;

            // Example: with a minimum of 4, counts 2 and 3 raise the event, while 4 or more stay
            // silent.
            if (lobbyWaitingPlayerCount < Singleton<Data.GameDataManager>.Instance.GetMinimumNumberOfPlayers())
            {
                EventHandler.ExecuteEvent<int>(EventSystem.Events.GetEventIDString(EventSystem.EventID.LobbyWaitingPlayersNumberChange), lobbyWaitingPlayerCount);
            }
        }

        /// <summary>
        /// Looks a name up by OwnerPlayerID among lobby records, then among bots by net ID through
        /// PlayerManager, and returns an empty string when neither matches.
        /// </summary>
        public string GetPlayerName(uint playerID)
        {
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (ld.OwnerPlayerID == playerID)
                {
                    if (debug && string.IsNullOrEmpty(ld.PlayerName))
                    {
                        DebugLog.Log(this, string.Format("LobbyNetworkManager::GetPlayerName - Player Name Not Set - [{0}] - Owner ID: {1}",
                            i, ld.OwnerPlayerID));
                    }

                    return ld.PlayerName;
                }
            }

            // The cast yields null when the player found is not an XBotPlayer, so only bots reach
            // this fallback.
            XBotPlayer botPlayer = PlayerManager.Instance.GetPlayerByNetId(playerID) as XBotPlayer;
            if (botPlayer != null)
            {
                if (debug && string.IsNullOrEmpty(botPlayer.DisplayName))
                {
                    DebugLog.Log(this, string.Format("LobbyNetworkManager::GetPlayerName - Bot Name Not Set - Bot Player ID: {0}",
                        botPlayer.PlayerID));
                }

                return botPlayer.DisplayName;
            }

            if (debug)
            {
                DebugLog.LogWarning(this, string.Format("LobbyNetworkManager::GetPlayerName - Player with ID {0} not found! - lobbyPlayerDatas ...",
                    playerID));

                for (int i = 0; i < lobbyPlayerDatas.Count; i++)
                {
                    LobbyPlayerData ld = lobbyPlayerDatas[i];
                    DebugLog.Log(this, string.Format("[{0}] - Owner ID: {1}, Name: {2}",
                        i, ld.OwnerPlayerID, ld.PlayerName));
                }
            }

            // Callers get an empty string, not null, for an unknown ID.
            return string.Empty;
        }

        /// <summary>
        /// Returns false only when a lobby record owns this ID. Any other ID, including one
        /// matching no player at all, counts as a bot.
        /// </summary>
        public bool GetPlayerIsBot(uint playerID)
        {
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (ld.OwnerPlayerID == playerID)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear lookup by OwnerPlayerID.
        /// </summary>
        public ulong GetPlayerSteamID(uint playerID)
        {
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (ld.OwnerPlayerID == playerID)
                {
                    return ld.PlayerSteamID;
                }
            }

            // Zero is the same value CalculateServerRating treats as having no rating.
            return 0;
        }

        /// <summary>
        /// Linear lookup by OwnerPlayerID, returning 0 for an unknown ID.
        /// </summary>
        public int GetPlayerLevel(uint playerID)
        {
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (ld.OwnerPlayerID == playerID)
                {
                    return ld.PlayerLevel;
                }
            }

            return 0;
        }

        #region Scene Tracking
        /// <summary>
        /// Reports lobby-scene presence to the server through the client's record, then lowers or
        /// raises the game entry volume locally whether or not that record exists.
        /// </summary>
        [Client]
        public void ClientSetInLobbyScene(bool inScene)
        {
            if (debug) DebugLog.Log(this, string.Format("ClientSetInLobbyScene: {0}", inScene));

            if (clientPlayerData != null)
            {
                clientPlayerData.CmdSetInLobbyScene(inScene);
            }
            // Passes the negation, so entering the lobby scene passes false and leaving passes
            // true.
            Singleton<SettingsConfigManager>.Instance.SetGameEntryVolume(!inScene);
        }

        /// <summary>
        /// Reports whether the lobby scene is being shown, separately from being in it, through its
        /// own command.
        /// </summary>
        [Client]
        public void ClientShowingLobbyScene(bool inScene)
        {
            if (debug) DebugLog.Log(this, string.Format("ClientSetInLobbyScene: {0}", inScene));

            if (clientPlayerData != null)
            {
                clientPlayerData.CmdShowingLobbyScene(inScene);
            }
        }

        /// <summary>
        /// True when no record is outside the lobby scene. An empty lobby therefore counts as
        /// everyone in the scene.
        /// </summary>
        [Server]
        public bool ServerEveryoneInLobbyScene()
        {
            // Stops at the first record not in the lobby scene.
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (!ld.InLobbyScene)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Level Loading

        /// <summary>
        /// Records this process's level-loaded state in the static flag, then forwards it to the
        /// server when a client record exists.
        /// </summary>
        public void SetLevelLoaded(bool loaded)
        {
            if (debug) DebugLog.Log(this, string.Format("SetLevelLoaded: {0}", loaded));
            localLevelLoaded = loaded;
            if (clientPlayerData != null)
            {
                ClientSetLevelLoaded(loaded);
            }

        }

        /// <summary>
        /// Sends the loaded state to the server through the client's record, which sets that
        /// record's LevelLoaded.
        /// </summary>
        [Client]
        public void ClientSetLevelLoaded(bool loaded)
        {
            if (clientPlayerData != null)
            {
                if (debug) DebugLog.Log(this, string.Format("ClientLevelLoaded: {0}", loaded));
                clientPlayerData.CmdSetLevelLoaded(loaded);
            }
        }

        /// <summary>
        /// Passes the request straight to the client's own record when it exists.
        /// </summary>
        [Client]
        public void ClientSetPlayerLevel()
        {
            if (clientPlayerData != null)
            {
                clientPlayerData.ClientSetPlayerLevel();
            }
        }

        /// <summary>
        /// True only when every record has LevelLoaded and this process's own flag is set too. With
        /// no records, the result depends on the local flag alone.
        /// </summary>
        [Server]
        public bool ServerEveryoneLoadedLevel()
        {
            for (int i = 0; i < lobbyPlayerDatas.Count; i++)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (!ld.LevelLoaded)
                {
                    return false;
                }
            }

            // Covers the server process itself, whose own load completion is tracked outside the
            // records.
            if (!localLevelLoaded)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Disconnects every non-local record that has not reported its level as loaded. A host's
        /// own record is kept.
        /// </summary>
        [Server]
        public void DisconnectPlayersNotLoaded()
        {
            // Walks backwards, so an entry removed from the list during the loop does not shift
            // the ones still to visit.
            for (int i = lobbyPlayerDatas.Count-1; i >= 0; i--)
            {
                LobbyPlayerData ld = lobbyPlayerDatas[i];
                if (!ld.LevelLoaded)
                {
                    // The host's own player is never disconnected, even when its flag is false.
                    if (ld.isLocalPlayer)
                    {
                        continue;
                    }
                    ld.Disconnect();
                }
            }
        }

        #endregion

        #region Player Names

        /// <summary>
        /// Answers a name request by raising PlayerNameSet with the ID and the name from
        /// GetPlayerName, which may be empty.
        /// </summary>
        private void OnPlayerNameUpdateRequested(uint playerID)
        {
            if (debug) DebugLog.Log(this, string.Format("OnPlayerNameUpdateRequested - Player ID; {0}", playerID));
            EventHandler.ExecuteEvent<uint, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerNameSet), playerID, GetPlayerName(playerID));
        }

        #endregion

        #region Generated UNET Functions

        /// <summary>
        /// Fixed RPC IDs. The same value must be used when sending in CallRpc and when registering
        /// in the static constructor, or the receiver cannot route the call.
        /// </summary>
        static int kRpcRpcStartGame = -413801303;
        static int kRpcRpcLoadLevel = -1207474317;


        void UNetVersion()
        {
        }

        /// <summary>
        /// Wrapper that every write to serverConfigJson should use. It marks dirty bit 1 for sync
        /// and, on a host, runs the change hook locally.
        /// </summary>
        public string NetworkserverConfigJson
        {
            get
            {
                return serverConfigJson;
            }
            [param: System.Runtime.InteropServices.In]
            set
            {
                var b = value;
                ref var local = ref serverConfigJson;
                // Bit 1 must match the mask tested for this field in OnSerialize and
                // OnDeserialize.
                uint dirtyBit = 1u;

                // The guard stops recursion on a host. The hook writes back through this setter,
                // and the guard makes that inner write skip the hook and only store the value.
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnServerConfigJSONUpdated(value);
                    syncVarHookGuard = false;
                }

                // Stores the value and sets the dirty bit for the next serialization.
                SetSyncVar(b, ref local, dirtyBit);
            }
        }

        /// <summary>
        /// Same pattern as NetworkserverConfigJson, for the waiting count under dirty bit 2.
        /// </summary>
        public int NetworklobbyWaitingPlayerCount
        {
            get
            {
                return lobbyWaitingPlayerCount;
            }
            [param: System.Runtime.InteropServices.In]
            set
            {
                var b = value;
                ref var local = ref lobbyWaitingPlayerCount;
                uint dirtyBit = 2u;

                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnLobbyWaitingPlayerCountUpdated(value);
                    syncVarHookGuard = false;
                }

                SetSyncVar(b, ref local, dirtyBit);
            }
        }

        /// <summary>
        /// Receives RpcStartGame. It refuses to run without an active client and otherwise calls
        /// the instance method, which takes no payload.
        /// </summary>
        protected static void InvokeRpcRpcStartGame(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcStartGame called on server.");
                return;
            }
            (obj as LobbyNetworkManager).RpcStartGame();
        }

        /// <summary>
        /// Receives RpcLoadLevel. It reads the level as an Int32 in the same position
        /// CallRpcLoadLevel wrote it.
        /// </summary>
        protected static void InvokeRpcRpcLoadLevel(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcLoadLevel called on server.");
                return;
            }
            (obj as LobbyNetworkManager).RpcLoadLevel((LevelType)reader.ReadInt32());
        }

        /// <summary>
        /// Sends RpcStartGame from the server only. A client calling it just logs an error.
        /// </summary>
        public void CallRpcStartGame()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcStartGame called on client.");
                return;
            }

            // The message is two short header values, then the packed RPC ID, then this object's
            // netId, so receivers can find the target object and handler.
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcStartGame);
            // Throws if the GameObject has no NetworkIdentity, since GetComponent then returns
            // null.
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcStartGame");
        }

        /// <summary>
        /// Sends RpcLoadLevel with the level, from the server only.
        /// </summary>
        public void CallRpcLoadLevel(LevelType level)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcLoadLevel called on client.");
                return;
            }

            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcLoadLevel);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The level goes as a plain int after the header, and InvokeRpcRpcLoadLevel casts it
            // back, so both sides must agree on LevelType's values.
            networkWriter.Write((int)level);
            SendRPCInternal(networkWriter, 0, "RpcLoadLevel");
        }


        /// <summary>
        /// Runs once per type before first use. It links each RPC ID to its receiving method so
        /// incoming RPCs for this class can be routed.
        /// </summary>
        static LobbyNetworkManager()
        {
            // RPC HASH FUNCTIONS
            NetworkBehaviour.RegisterRpcDelegate(typeof(LobbyNetworkManager), kRpcRpcStartGame, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStartGame));
            // The ID here must match kRpcRpcLoadLevel as written by CallRpcLoadLevel.
            NetworkBehaviour.RegisterRpcDelegate(typeof(LobbyNetworkManager), kRpcRpcLoadLevel, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLoadLevel));
            
            // Registers this behaviour's name with UNET's CRC check.
            NetworkCRC.RegisterBehaviour("LobbyNetworkManager", 0);
        }

        #endregion

        /// <summary>
        /// Writes synced values to the network. A full snapshot writes both values in fixed order,
        /// and a delta writes the dirty mask once followed by each dirty value in bit order.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Full snapshot, used for initial state: the JSON string then the count, with no mask.
            // OnDeserialize's initialState branch reads them in the same order.
            if (forceAll)
            {
                writer.Write(serverConfigJson);
                writer.WritePackedUInt32((uint)lobbyWaitingPlayerCount);
                return true;
            }
            // Records whether the mask has been written, so it goes out only once before the first
            // dirty value.
            bool flag = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(serverConfigJson);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)lobbyWaitingPlayerCount);
            }
            // When nothing is dirty, a mask is still written so the reader finds one, and
            // returning false reports that no value changed.
            if (!flag)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            return flag;
        }

        /// <summary>
        /// Mirrors OnSerialize. Initial state assigns both fields directly, and deltas run the
        /// change hooks for each bit set in the mask.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Fields are set without hooks here, so OnStartClient applies the initial JSON itself.
            if (initialState)
            {
                serverConfigJson = reader.ReadString();
                lobbyWaitingPlayerCount = (int)reader.ReadPackedUInt32();
                return;
            }
            // Example: mask 2 means only the count changed, so the JSON read is skipped and only
            // the count hook runs. Mask 3 reads the JSON first, then the count.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                OnServerConfigJSONUpdated(reader.ReadString());
            }
            if ((num & 2) != 0)
            {
                OnLobbyWaitingPlayerCountUpdated((int)reader.ReadPackedUInt32());
            }
        }
    }
}
