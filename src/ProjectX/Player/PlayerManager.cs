/*
 * Keeps the registry of networked players: a dictionary from network instance id to XPlayer, the
 * same ids in connection order, the ids split into bots and humans, and a kill streak counter per
 * id that is kept only on this machine. AddPlayer and RemovePlayer are the only members that
 * change these collections, and they update all of them together so the lists and the dictionary
 * agree. Game events registered in Init respawn every player at game start and respawn a late
 * joiner on request. UI scene events turn the local player's gameplay input on or off. Console
 * commands print player info and, in debug builds, respawn or freeze players on the server.
 * GetBotToKick ranks the bots to choose which one to remove.
 */
using SELDELOR.AI;
using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Opsive.ThirdPersonController;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Networking;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.Player
{
    /// <summary>
    /// Scene-independent manager reached through Singleton&lt;PlayerManager&gt;.Instance; Awake
    /// sets it up and OnDestroy tears it down.
    /// </summary>
    public class PlayerManager : Singleton<PlayerManager>
    {
        /// <summary>
        /// Static, so one switch governs the verbose DebugLog output of every method below,
        /// including the static SendEnableLocalPlayerInput.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Ranking record built per bot by GetBotToKick and ordered by CompareBots; it is a struct,
        /// so each list entry is an independent copy.
        /// </summary>
        public struct BotInfo
        {
            public uint botID;
            public int numHunters;
            public int numPlayerHunters;
            public float distSqrdToHumanPlayer;
            public int score;

            public BotInfo(uint id, float maxSortDist)
            {
                botID = id;
                numHunters = 0;
                numPlayerHunters = 0;
                // Starts at the square of the sort cap, so a bot with no human player nearer than
                // the cap ranks as if it sat exactly at the cap; with the default 20 this is 400.
                distSqrdToHumanPlayer = maxSortDist * maxSortDist;
                score = 0;
            }
        }

        /// <summary>
        /// Keyed by NetworkInstanceId.Value; AddPlayer never stores a key of 0, so a lookup for 0
        /// returns null.
        /// </summary>
        public Dictionary<uint, XPlayer> thePlayers = new Dictionary<uint, XPlayer>(8);
        /// <summary>
        /// List order is insertion order, and GetPlayerIndex reports positions in it, so a removal
        /// shifts the index of every later player.
        /// </summary>
        private List<uint> connectedPlayerIDs = new List<uint>(8); // All PlayerIDs (bots/humans)
        private List<uint> botIDs = new List<uint>(8); // PlayerIDs of just Bots
        private List<uint> humanPlayerIDs = new List<uint>(8); // PlayerIDs of just humans

        // ConCommands
        private NetworkInstanceId localPlayerNetworkID;

        /// <summary>
        /// Only playerInfoCCommand is created in every build; the other command fields stay null
        /// outside debug builds, which is why UnregisterConCommands tests each for null.
        /// </summary>
        private CCommand playerInfoCCommand;
        private CCommand playerRespawn;
        private CCommand playerRespawnAll;
        private CCommand playerFreeze;
        private CCommand playerUnfreeze;
        private CCommand playerFreezeAll;
        private CCommand playerUnfreezeAll;
        private CCommand playerAbilityInfo;

        /// <summary>
        /// Entries are created at 0 by AddPlayer, reset to 0 by OnGameStart and deleted by
        /// RemovePlayer, so ids that were never added have no entry.
        /// </summary>
        private Dictionary<uint, int> playerKillStreak = new Dictionary<uint, int>(8); // Keeps track of a running killstreak for each player (locally ONLY)

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that adds or removes ids
        /// desynchronises it from thePlayers and the other lists.
        /// </summary>
        public List<uint> ConnectedPlayerIDs
        {
            get { return connectedPlayerIDs; }
        }

        public List<uint> BotIDs
        {
            get { return botIDs; }
        }

        public List<uint> HumanPlayerIDs
        {
            get { return humanPlayerIDs; }
        }

        public int PlayerCount
        {
            get { return connectedPlayerIDs.Count; }
        }

        public int BotCount
        {
            get { return botIDs.Count; }
        }

        public int HumanPlayerCount
        {
            get { return humanPlayerIDs.Count; }
        }

        /// <summary>
        /// Returns 0 until the local player is known. While a client is active and the id is still
        /// 0, it calls GetLocalPlayer only for its side effect of caching the local player's netId,
        /// then reads the cached value.
        /// </summary>
        public uint LocalPlayerID
        {
            get
            {
                if (NetworkClient.active && 0 == localPlayerNetworkID.Value)
                {
                    // We have got the localPlayer, but have not seen it
                    this.GetLocalPlayer();
                }

                return localPlayerNetworkID.Value;
            }
        }

        #region MonoBehaviour/Initialisation

        /// <summary>
        /// DontDestroyOnLoad keeps the registry and the event subscriptions alive across scene
        /// loads, so players added before a level change are still tracked afterwards.
        /// </summary>
        protected void Awake()
        {
            DontDestroyOnLoad(this);

            this.Init();
        }

        /// <summary>
        /// Console commands are created first and event handlers registered after; OnDestroy undoes
        /// both.
        /// </summary>
        private void Init()
        {
            this.InitialiseConCommands();

            // Register Events
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.UISceneGroupHidden), OnUISceneGroupHidden);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.UISceneGroupShown), OnUISceneGroupShown);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), PlayerReadyToJoinGameInProgress);
            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.UIScenePanelShown), OnUIScenePanelShown);
            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.UIScenePanelHidden), OnUIScenePanelClosed);
        }

        /// <summary>
        /// Each UnregisterEvent must name the same event id, the same generic argument type and the
        /// same method as its RegisterEvent in Init, or the handler stays subscribed to a destroyed
        /// manager.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister Events
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.UISceneGroupHidden), OnUISceneGroupHidden);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.UISceneGroupShown), OnUISceneGroupShown);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), PlayerReadyToJoinGameInProgress);
            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.UIScenePanelShown), OnUIScenePanelShown);
            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.UIScenePanelHidden), OnUIScenePanelClosed);

            this.UnregisterConCommands();
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Returns input through the local player's XPlayerInput component rather than through
        /// EnableLocalPlayerGameplayInput(true); nothing happens offline or when the component is
        /// missing.
        /// </summary>
        private void OnUISceneGroupHidden()
        {
            // Enable player gameplay input.
            XPlayer lplayer = GetLocalPlayer();

            if (null != lplayer)
            {

                XPlayerInput xinput = Utility.GetComponentForType<XPlayerInput>(lplayer.gameObject);
                if (null != xinput)
                    xinput.RequestPlayerGamePlayInput();

            }
        }

        /// <summary>
        /// Disables input only when no UI panel is active. When a panel is active,
        /// OnUIScenePanelShown decides instead, using the flag it receives.
        /// </summary>
        private void OnUISceneGroupShown()
        {
            if (!UISceneManager.Instance.panelIsActive)
                this.EnableLocalPlayerGameplayInput(false);
        }

        /// <summary>
        /// The flag comes with the panel event; when it is false the panel never blocked input, so
        /// nothing is restored.
        /// </summary>
        private void OnUIScenePanelClosed(bool preventPlayerInput)
        {
            if (preventPlayerInput)
            {
                XPlayer lplayer = GetLocalPlayer();
                if (null != lplayer)
                {
                    XPlayerInput xinput = Utility.GetComponentForType<XPlayerInput>(lplayer.gameObject);
                    if (null != xinput)
                    {
                        xinput.RequestPlayerGamePlayInput();
                    }
                }
            }
        }

        /// <summary>
        /// Disables input only for panels that carry the block flag; other panels leave input as it
        /// was.
        /// </summary>
        private void OnUIScenePanelShown(bool preventPlayerInput)
        {
            if (preventPlayerInput)
                this.EnableLocalPlayerGameplayInput(false);
        }
        #endregion

        #region Console Commands
        /// <summary>
        /// Every command forwards its arguments to a handler that returns true on success and false
        /// on failure.
        /// </summary>
        private void InitialiseConCommands()
        {
            playerInfoCCommand = new CCommand("playerinfo", "Prints info for all players in the game.", "playerinfo");
            playerInfoCCommand.CommandExecuted += CCPlayerInfo;

            // The respawn, freeze and ability commands are created only in development builds; in
            // release builds only playerinfo exists.
            if (Debug.isDebugBuild)
            {
                playerRespawn = new CCommand("playerRespawn", "Respawns Players with given ID.",
                   "playerRespawn <player_id>", CCommandFlags.RequireArgs);
                playerRespawn.CommandExecuted += CCPlayerRespawn;

                playerRespawnAll = new CCommand("playerRespawnAll", "Respawns All Players.",
                   "playerRespawnAll", CCommandFlags.None);
                playerRespawnAll.CommandExecuted += CCPlayerRespawnAll;

                playerFreeze = new CCommand("playerFreeze", "Freezes Player with given ID.",
                   "playerFreeze <player_id>", CCommandFlags.RequireArgs);
                playerFreeze.CommandExecuted += CCPlayerFreeze;

                playerUnfreeze = new CCommand("playerUnfreeze", "Freezes Player with given ID.",
                   "playerUnfreeze <player_id>", CCommandFlags.RequireArgs);
                playerUnfreeze.CommandExecuted += CCPlayerUnFreeze;

                playerFreezeAll = new CCommand("playerFreezeAll", "Freezes All Players.",
                   "playerFreezeAll", CCommandFlags.None);
                playerFreezeAll.CommandExecuted += CCPlayerFreezeAll;

                playerUnfreezeAll = new CCommand("playerUnfreezeAll", "Un-freezes All Players.",
                   "playerUnfreezeAll", CCommandFlags.None);
                playerUnfreezeAll.CommandExecuted += CCPlayerUnFreezeAll;

                playerAbilityInfo = new CCommand("playerAbilityInfo", "Prints ability info for all players in the game.", "playerAbilityInfo");
                playerAbilityInfo.CommandExecuted += CCPlayerAbilityInfo;
            }
        }

        /// <summary>
        /// Null checks are needed because most of these fields stay null outside debug builds.
        /// </summary>
        private void UnregisterConCommands()
        {
            if (playerInfoCCommand != null)
            {
                playerInfoCCommand.Unregister();
            }

            if (playerRespawn != null)
            {
                playerRespawn.Unregister();
            }

            if (playerRespawnAll != null)
            {
                playerRespawnAll.Unregister();
            }

            if (playerFreeze != null)
            {
                playerFreeze.Unregister();
            }

            if (playerUnfreeze != null)
            {
                playerUnfreeze.Unregister();
            }

            if (playerFreezeAll != null)
            {
                playerFreezeAll.Unregister();
            }

            if (playerUnfreezeAll != null)
            {
                playerUnfreezeAll.Unregister();
            }

            if (playerAbilityInfo != null)
            {
                playerAbilityInfo.Unregister();
            }
        }
        #endregion

        /// <summary>
        /// Registers a player under _netid and keeps every list in step. It records the local
        /// player's id, raises PlayerConnected, and on the server creates the player's
        /// PlayerLocalData. A bot that joins while a game is running is also pushed straight into
        /// play.
        /// </summary>
        public void AddPlayer(NetworkInstanceId _netid, XPlayer player)
        {
            // Re-adding a known id first removes the old entry, which raises PlayerDisconnected.
            // Without this, Dictionary.Add and the kill streak Add would throw on the duplicate
            // key, and the id lists would hold the id twice.
            if (thePlayers.ContainsKey(_netid.Value)) // Check that the player doesn't already exist in the dictionary
            {
                RemovePlayer(_netid, false);
            }

            // Update reference to local player
            if (player.isLocalPlayer)
            {
                // Uses player.netId rather than _netid, so the cached local id follows the object
                // even if the two differ.
                localPlayerNetworkID = player.netId;
            }

            // An id of 0 is never registered. Such a player is in no collection and raises no
            // event, although the local id above may still have been updated.
            if (_netid.Value > 0)
            {
                thePlayers.Add(_netid.Value, player);
                connectedPlayerIDs.Add(_netid.Value);

                playerKillStreak.Add(_netid.Value, 0);

                // Add to appropriate Actor/AI list
                XActor.XActorTypes actorType = player.GetActorType();
                // Actor types other than Bot and Player go only into connectedPlayerIDs, so
                // PlayerCount can be larger than BotCount plus HumanPlayerCount.
                if (actorType == XActor.XActorTypes.Bot)
                {
                    botIDs.Add(_netid.Value);
                }
                else if (actorType == XActor.XActorTypes.Player)
                {
                    humanPlayerIDs.Add(_netid.Value);
                }

                // PlayerLocalData is spawned only on the server; clients add the player without
                // it.
                if (NetworkServer.active)
                {
                    PlayerLocalData pld = Utility.GetComponentForType<PlayerLocalData>(player.gameObject);
                    if (pld != null)
                    {
                        pld.SpawnLocalPlayerData();
                    }
                }
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.PlayerConnected), _netid.Value);

                // Spawn player if connecting during game in progress
                if (NetworkServer.active && player.GetActorType() == XActor.XActorTypes.Bot)
                {
                    if (GameManager.Instance != null && GameManager.Instance.IsGameRunning())
                    {
                        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), _netid.Value);
                        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ServerStartLevel), _netid.Value);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown id does nothing. PlayerDisconnected fires before any reference is removed, so
        /// listeners can still look the player up. The "has left" console line appears only for
        /// human players, only on the server, and only when bRemovedFromServer is true.
        /// </summary>
        public void RemovePlayer(NetworkInstanceId _netid, bool bRemovedFromServer = false)
        {
            uint id = _netid.Value;
            if (thePlayers.ContainsKey(id))
            {
                // Execute PlayerDisconnect event
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.PlayerDisconnected), id);

                // Display Disconnect message
                if (bRemovedFromServer && NetworkServer.active)
                {
                    XPlayer xplayer = GetPlayerByNetId(id);
                    if (xplayer != null)
                    {
                        if (!(xplayer.IsAIControlled) && (LobbyNetworkManager.Instance != null))
                        {
                            string m_playerName = LobbyNetworkManager.Instance.GetPlayerName(id);
                            // A placeholder name is replaced with "Player" so the leave message
                            // never shows the loading text.
                            if (m_playerName == "Loading...")
                            {
                                // we set loading for remote players locally to avoid messing in player prefs
                                m_playerName = "Player";
                            }

                            string disConnetedMessage = string.Format("{0} has left the game.", m_playerName);
                            UConsole.LogSuccess(disConnetedMessage);
                        }
                    }
                }

                // Remove references
                thePlayers.Remove(id);
                connectedPlayerIDs.Remove(id);
                botIDs.Remove(id);
                humanPlayerIDs.Remove(id);

                // probably not needed, but clean up map anyway
                playerKillStreak.Remove(id);
            }
        }

        /// <summary>
        /// Returns null when the network is inactive or the client connection has no player
        /// controllers. Otherwise it tries the cached local id first. If that misses or the player
        /// is no longer local, it falls back to the first player controller and caches that
        /// player's netId for later calls and for LocalPlayerID.
        /// </summary>
        public XPlayer GetLocalPlayer()
        {
            if (UNetManager.Instance == null ||
                !UNetManager.Instance.isNetworkActive ||
                UNetManager.Instance.client == null ||
                UNetManager.Instance.client.connection == null ||
                UNetManager.Instance.client.connection.playerControllers == null ||
                UNetManager.Instance.client.connection.playerControllers.Count == 0)
            {
                // Playing in offline mode, or our UNetManager.connection has no players
                return null;
            }

            XPlayer ourPlayer = GetPlayerByNetId(localPlayerNetworkID);
            if (ourPlayer == null || ourPlayer.isLocalPlayer == false)
            {
                // Need to search for localPlayer.
                PlayerController pc = UNetManager.Instance.client.connection.playerControllers[0]; // only use one player per client.
                // Requires the controller's object to exist and its network identity to be local
                // before taking its XPlayer. If either check fails, ourPlayer stays as the stale
                // or null lookup result.
                if (null != pc && null != pc.gameObject && pc.unetView.isLocalPlayer)
                {
                    ourPlayer = pc.gameObject.GetComponent<XPlayer>();
                }

                if (ourPlayer != null)
                {
                    localPlayerNetworkID = ourPlayer.netId;
                }
                else if (debug)
                {
                    Debug.LogWarningFormat("Could not find local player (searching for networkID: {0})", localPlayerNetworkID.Value);
                }
            }

            return ourPlayer;
        }

        /// <summary>
        /// Returns null if player does not exist in dictionary
        /// </summary>
        public XPlayer GetPlayerByNetId(NetworkInstanceId _netId)
        {
            XPlayer p;
            if (thePlayers.TryGetValue(_netId.Value, out p))
            {
                return p;
            }

            return null;
        }

        /// <summary>
        /// Returns null if player does not exist in dictionary
        /// </summary>
        public XPlayer GetPlayerByNetId(UInt32 id)
        {
            XPlayer p;
            if (thePlayers.TryGetValue(id, out p))
            {
                return p;
            }

            return null;
        }

        /// <summary>
        /// A missing player logs an error and counts as not alive, so callers cannot tell a dead
        /// player from an unknown id by the result alone.
        /// </summary>
        public bool IsPlayerAlive(uint netId)
        {
            XPlayer p = Singleton<PlayerManager>.Instance.GetPlayerByNetId(netId);
            if (p == null)
            {
                Debug.LogErrorFormat("PlayerManager::IsPlayerAlive - null player for netId {0}!", netId);
                return false;
            }

            return p.IsAlive;
        }

        /// <summary>
        /// Linear search of connectedPlayerIDs. An unknown id returns 0, the same as the first
        /// player. For example, with ids [5, 9, 12], id 9 gives 1 and id 7 gives 0.
        /// </summary>
        public int GetPlayerIndex(uint id)
        {
            for (int i = 0; i < connectedPlayerIDs.Count; ++i)
            {
                uint compId = connectedPlayerIDs[i];
                if (id == compId)
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Does nothing off the server. Sends only to human players whose client connection is
        /// valid, skipping bots and half-connected players, instead of broadcasting to every
        /// connection.
        /// </summary>
        public void SafeSendToAll(short msgType, MessageBase message)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            for (int i = 0; i < humanPlayerIDs.Count; ++i)
            {
                XPlayer player = GetPlayerByNetId(humanPlayerIDs[i]);
                if (player != null && player.HasValidConnectionToClient)
                {
                    NetworkServer.SendToClient(player.connectionToClient.connectionId, msgType, message);
                }
            }
        }

        /// <summary>
        /// Raises "OnAllowGameplayInput" on the local player's object and returns true. It returns
        /// false, doing nothing, when GetLocalPlayer finds no local player, for example offline.
        /// </summary>
        public bool EnableLocalPlayerGameplayInput(bool bEnable)
        {
            if (debug)
            {
                DebugLog.Log(this, String.Format("EnableLocalPlayerGameplayInput: {0}", bEnable));
            }

            XPlayer xPlayer = GetLocalPlayer();

            if (null != xPlayer)
            {
                EventHandler.ExecuteEvent(xPlayer.gameObject, "OnAllowGameplayInput", bEnable);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Server Command to let a specific client know it can enable input.
        /// </summary>
        /// <param name="connectionID"> Which client connection to send packet to </param>
        internal static void SendEnableLocalPlayerInput(int connectionID)
        {
            if (debug)
            {
                DebugLog.Log(PlayerManager.Instance, String.Format("SendEnableLocalPlayerInput: {0}", connectionID));
            }
            // The message has no payload; only its type tells the receiving client what to do.
            NetworkServer.SendToClient(connectionID, (short)61, new EmptyMessage());
        }

        #region ConCommmands

        /// <summary>
        /// Lists every registered player as name, dictionary key and Steam id. When
        /// LobbyNetworkManager is absent, each entry shows "Player" and 0. Names are looked up by
        /// PlayerID, but the printed id is the dictionary key.
        /// </summary>
        private bool CCPlayerInfo(string[] args)
        {
            UConsole.Log("Player Info:");
            foreach (KeyValuePair<uint, XPlayer> keyValuePair in thePlayers)
            {
                XPlayer player = keyValuePair.Value;
                if (player != null)
                {
                    string playerName = "Player";
                    ulong playerSteamId = 0;
                    if (LobbyNetworkManager.Instance != null && keyValuePair.Value != null)
                    {
                        playerName = LobbyNetworkManager.Instance.GetPlayerName(keyValuePair.Value.PlayerID);
                        playerSteamId = LobbyNetworkManager.Instance.GetPlayerSteamID(keyValuePair.Value.PlayerID);
                    }
                    UConsole.Log(String.Format("{0} [{1}] [{2}]", playerName, keyValuePair.Key, playerSteamId));
                }
            }
            return true; // Info message.
        }

        /// <summary>
        /// Writes each line both to the in-game console and to the Unity log. Players without a
        /// CharacterAbilities component and empty ability slots are skipped.
        /// </summary>
        private bool CCPlayerAbilityInfo(string[] args)
        {
            string log = "Player Ability Info:";
            UConsole.Log(log);
            Debug.Log(log);
            foreach (KeyValuePair<uint, XPlayer> keyValuePair in thePlayers)
            {
                XPlayer player = keyValuePair.Value;
                if (player != null)
                {
                    CharacterAbilities characterAbilities = Utility.GetComponentForType<CharacterAbilities>(player.gameObject);

                    if (characterAbilities != null)
                    {
                        log = string.Format("Player - Name: {0}, ID: {1}", player.name, player.PlayerID);
                        UConsole.Log(log);
                        Debug.Log(log);
                        for (int i = 0; i < characterAbilities.Abilities.Length; i++)
                        {
                            var ability = characterAbilities.Abilities[i];
                            if (ability != null)
                            {
                                log = String.Format("Name: {0}, Index: {1}, Active: {2}", ability.GetType().Name, ability.Index, ability.IsActive);
                                UConsole.Log(log);
                                Debug.Log(log);
                            }
                        }
                    }
                }
            }

            return true; // Info message.
        }
        #endregion

        /// <summary>
        /// Respawns everyone first, then zeroes each connected player's kill streak. The indexer
        /// assignment also creates an entry for any id that lacks one.
        /// </summary>
        private void OnGameStart()
        {
            if (debug)
            {
                DebugLog.Log(this, "OnGameStart");
            }
            RespawnAllPlayers();

            for (int i = 0; i < connectedPlayerIDs.Count; ++i)
            {
                playerKillStreak[connectedPlayerIDs[i]] = 0;
            }
        }

        /// <summary>
        /// Raised by AddPlayer for bots joining a running game; passing true lets the Spawn
        /// handlers treat this as a late join.
        /// </summary>
        private void PlayerReadyToJoinGameInProgress(uint playerID)
        {
            if (debug)
            {
                DebugLog.Log(this, "PlayerReadyToJoinGameInProgress");
            }
            RespawnPlayer(playerID, true);
        }

        /// <summary>
        /// Internal, so other classes in the assembly can hide everyone; it sends Hide to each
        /// player object in the dictionary, including ids with no kill streak entry.
        /// </summary>
        internal void HideAllPlayers()
        {
            if (debug)
            {
                DebugLog.Log(this, "HideAllPlayers");
            }
            foreach (KeyValuePair<uint, XPlayer> keyValuePair in thePlayers)
            {
                XPlayer player = keyValuePair.Value;
                if (player != null)
                {
                    EventHandler.ExecuteEvent(player.gameObject, Events.GetEventIDString(EventID.Hide));
                }
            }
        }

        private void ShowAllPlayers()
        {
            if (debug)
            {
                DebugLog.Log(this, "ShowAllPlayers");
            }
            foreach (KeyValuePair<uint, XPlayer> keyValuePair in thePlayers)
            {
                XPlayer player = keyValuePair.Value;
                if (player != null)
                {
                    EventHandler.ExecuteEvent(player.gameObject, Events.GetEventIDString(EventID.Show));
                }
            }
        }

        /// <summary>
        /// Hides everyone, respawns each one, then shows them again.
        /// SpawnLocationManager.respawningAllPlayers stays true for the whole batch so spawn
        /// placement can tell a mass respawn from a single one.
        /// </summary>
        private void RespawnAllPlayers()
        {
            if (debug)
            {
                DebugLog.Log(this, "RespawnAllPlayers");
            }
            SpawnLocationManager.respawningAllPlayers = true;

            HideAllPlayers(); // hide players to avoid overlapping respawn colliders.

            // Enumerates connectedPlayerIDs directly, so a Spawn handler that adds or removes a
            // player during the loop would make the enumerator throw InvalidOperationException.
            foreach (uint id in connectedPlayerIDs)
            {
                RespawnPlayer(id);
            }

            ShowAllPlayers(); // show the players (respawned) in their position.
            SpawnLocationManager.respawningAllPlayers = false;
        }

        // joinGameInProgress should only be true when the player is ready to join the game (isReady)
        public void RespawnPlayer(uint playerID, bool joinGameInProgress = false)
        {
            if (debug)
            {
                DebugLog.Log(this, "RespawnPlayer");
            }
            XPlayer player = GetPlayerByNetId(playerID);
            if (player != null)
            {
                EventHandler.ExecuteEvent<bool>(player.gameObject, Events.GetEventIDString(EventID.Spawn), joinGameInProgress);
            }
        }

        /// <summary>
        /// Returns float.MaxValue when either id is unknown, so a missing player counts as
        /// infinitely far away and never lowers a minimum distance.
        /// </summary>
        public float GetDistSqrdBetweenPlayers(uint firstID, uint secondID)
        {
            float maxDistSqrd = float.MaxValue;
            XPlayer player1 = GetPlayerByNetId(firstID);
            XPlayer player2 = GetPlayerByNetId(secondID);
            if (player1 != null && player2 != null)
            {
                return (player1.transform.position - player2.transform.position).sqrMagnitude;
            }
            return maxDistSqrd;
        }

        #region Sorting / Managment

        /// <summary>
        /// Returns 0 when there are no bots, and the only bot without ranking when there is one.
        /// With two or more, it builds a BotInfo for each, sorts them with CompareBots and returns
        /// the first.
        /// </summary>
        public uint GetBotToKick()
        {
            if (botIDs.Count == 1)
            {
                return botIDs[0];
            }
            else if (botIDs.Count > 1)
            {
                List<BotInfo> botInfo = new List<BotInfo>(botIDs.Count);
                for (int i = 0; i < botIDs.Count; ++i)
                {
                    List<uint> huntersForBot = new List<uint>();
                    // Hunter lists are only queried while a game runs; otherwise every bot gets
                    // zero hunters and the ranking falls back to distance.
                    if (GameManager.Instance != null && GameManager.Instance.IsGameRunning())
                    {
                        huntersForBot = GameManager.Instance.QuarryManager.GetHuntersForPlayer(botIDs[i]);
                    }
                    // When BotManager is absent, the cap is 20, giving a starting squared distance
                    // of 400.
                    float maxSortDist = (BotManager.Instance != null) ? BotManager.Instance.MaxSortDist : 20.0f;
                    BotInfo info = new BotInfo(botIDs[i], maxSortDist);
                    info.numHunters = huntersForBot.Count;
                    info.numPlayerHunters = 0;
                    for (int x = 0; x < huntersForBot.Count; ++x)
                    {
                        // Any hunter id that is not a bot counts as a player hunter, including ids
                        // that are in no list at all.
                        if (!botIDs.Contains(huntersForBot[x]))
                        {
                            ++info.numPlayerHunters;
                        }
                    }

                    // get min distance to players
                    for (int x = 0; x < humanPlayerIDs.Count; ++x)
                    {
                        float distSqrd = GetDistSqrdBetweenPlayers(botIDs[i], humanPlayerIDs[x]);
                        if (distSqrd < info.distSqrdToHumanPlayer)
                            info.distSqrdToHumanPlayer = distSqrd;
                    }

                    botInfo.Add(info);
                }

                // List.Sort is not stable, so bots that tie on every key may come back in any
                // order.
                botInfo.Sort(CompareBots);

                return botInfo[0].botID;
            }

            return 0;
        }

        /// <summary>
        /// Orders the bots so the first one is the best to kick: fewest human hunters, then
        /// farthest from any human, then lowest score, then fewest hunters overall.
        /// </summary>
        private int CompareBots(BotInfo x, BotInfo y)
        {
            // First attempt to find a bot with the fewest human hunters pursuing it.
            if (x.numPlayerHunters != y.numPlayerHunters)
            {
                return x.numPlayerHunters - y.numPlayerHunters;
            }
            // second furthest from any human player
            if (x.distSqrdToHumanPlayer != y.distSqrdToHumanPlayer)
            {
                // Operands are swapped so larger distances sort first. Bot x at 100 and bot y at
                // 400 give (int)300, which is positive, so y comes first. The int cast truncates,
                // so x at 400 and y at 399.6 give (int)-0.4 = 0 and are treated as equal, leaving
                // score to decide.
                return (int)(y.distSqrdToHumanPlayer - x.distSqrdToHumanPlayer);
            }
            // third the lowest score
            if (x.score != y.score)
            {
                return x.score - y.score;
            }

            // last resort, just take the bot with the fewest hunters
            return x.numHunters - y.numHunters;
        }
        #endregion

        #region KillStreaks

        /// <summary>
        /// Increments and returns the new streak. For an id with no entry, it logs an error,
        /// creates nothing and returns 0.
        /// </summary>
        public int IncKillStreak(uint playerID)
        {
            if (playerKillStreak.ContainsKey(playerID))
            {
                playerKillStreak[playerID]++;
                return playerKillStreak[playerID];
            }
            else
            {
                Debug.LogErrorFormat("PlayerManager::IncKillStreak() - Missing kilstreak info for player {0}", playerID);
            }

            return 0;
        }

        /// <summary>
        /// Only resets an existing entry; an id never added through AddPlayer just logs an error.
        /// </summary>
        public void ResetKillStreak(uint playerID)
        {
            if (playerKillStreak.ContainsKey(playerID))
            {
                playerKillStreak[playerID] = 0;
            }
            else
            {
                Debug.LogErrorFormat("PlayerManager::ResetKillStreak() - Missing kilstreak info for player {0}", playerID);
            }
        }

        /// <summary>
        /// Returns 0 both for a player with no kills and for an unknown id; only the logged error
        /// tells them apart.
        /// </summary>
        public int GetKillStreak(uint playerID)
        {
            if (playerKillStreak.ContainsKey(playerID))
            {
                return playerKillStreak[playerID];
            }
            else
            {
                Debug.LogErrorFormat("PlayerManager::ResetKillStreak() - Missing kilstreak info for player {0}", playerID);
            }

            return 0;
        }
        #endregion

        #region ### ConCommands - RESPAWN, FREEZE ###

        /// <summary>
        /// Runs only on the server. It needs exactly one argument that parses as a uint and matches
        /// a connected id; anything else falls through to the error and returns false.
        /// </summary>
        private bool CCPlayerRespawn(string[] args)
        {
            if (!NetworkServer.active)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }   

            if (args.Length == 1)
            {
                uint id = 0;
                if (UInt32.TryParse(args[0], out id))
                {
                    foreach (uint pID in connectedPlayerIDs)
                    {
                        if (id == pID)
                        {
                            RespawnPlayer(pID);

                            UConsole.Log(String.Format("Respawning Player: {0}", pID));
                            return true;
                        }
                    }
                }
            }

            // Just send back error message.
            UConsole.LogErr("Can't Respawn Player!!");
            return false; //Indicate command was unsuccessful.
        }

        /// <summary>
        /// Runs only on the server and goes through the same hide, respawn and show sequence as
        /// game start, without resetting kill streaks.
        /// </summary>
        private bool CCPlayerRespawnAll(string[] args)
        {
            if (!NetworkServer.active)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            RespawnAllPlayers();

            UConsole.Log("Respawned All Players");
            return true;
        }

        /// <summary>
        /// Freezes each connected id in order; ids missing from thePlayers are skipped by
        /// FreezePlayer.
        /// </summary>
        public void FreezeAllPlayers()
        {
            if (debug)
            {
                DebugLog.Log(this, "FreezeAllPlayers");
            }
            foreach (uint id in connectedPlayerIDs)
            {
                FreezePlayer(id);
            }
        }

        public void UnFreezeAllPlayers()
        {
            if (debug)
            {
                DebugLog.Log(this, "UnFreezeAllPlayers");
            }
            foreach (uint id in connectedPlayerIDs)
            {
                UnFreezePlayer(id);
            }
        }
        
        /// <summary>
        /// Looks up the id and forwards to the XPlayer overload; an unknown id does nothing.
        /// </summary>
        public void FreezePlayer(uint playerID)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("FreezePlayer - {0}", playerID));
            }
            XPlayer player = GetPlayerByNetId(playerID);
            if (player != null)
            {
                FreezePlayer(player);
            }
        }

        public void UnFreezePlayer(uint playerID)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("UnFreezePlayer - {0}", playerID));
            }
            XPlayer player = GetPlayerByNetId(playerID);
            if (player != null)
            {
                UnFreezePlayer(player);
            }
        }

        /// <summary>
        /// Raises Freeze on the player object. For AI-controlled players it also disables the
        /// behaviour tree and stops the NavMeshAgent, so the AI cannot keep steering a frozen body.
        /// </summary>
        public void FreezePlayer(XPlayer player)
        {
            if (player != null)
            {
                EventHandler.ExecuteEvent(player.gameObject, Events.GetEventIDString(EventID.Freeze));
                if (player.IsAIControlled)
                {
                    // Kill AI
                    var bt = Utility.GetComponentForType<BehaviorDesigner.Runtime.BehaviorTree>(player.gameObject);
                    if (bt != null)
                    {
                        bt.DisableBehavior();
                    }

                    var nmAgent = Utility.GetComponentForType<NavMeshAgent>(player.gameObject);
                    if (nmAgent != null)
                    {
                        nmAgent.isStopped = true;
                    }
                }
            }
        }

        /// <summary>
        /// Raises UnFreeze, then undoes the AI freeze in reverse order: the NavMeshAgent is
        /// released before the behaviour tree is re-enabled, so the tree starts with an agent that
        /// can move.
        /// </summary>
        public void UnFreezePlayer(XPlayer player)
        {
            if (player != null)
            {
                EventHandler.ExecuteEvent(player.gameObject, Events.GetEventIDString(EventID.UnFreeze));
                if (player.IsAIControlled)
                {
                    var nmAgent = Utility.GetComponentForType<NavMeshAgent>(player.gameObject);
                    if (nmAgent)
                    {
                        nmAgent.isStopped = false;
                    }

                    var bt = Utility.GetComponentForType<BehaviorDesigner.Runtime.BehaviorTree>(player.gameObject);
                    if (bt != null)
                    {
                        // AI controlled BT
                        bt.EnableBehavior();
                    }
                }
            }
        }

        /// <summary>
        /// Same argument checks as CCPlayerRespawn: server only, exactly one uint argument, and the
        /// id must be connected.
        /// </summary>
        private bool CCPlayerFreeze(string[] args)
        {
            if (!NetworkServer.active)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            if (args.Length == 1)
            {
                uint id = 0;
                if (UInt32.TryParse(args[0], out id))
                {
                    foreach (uint pID in connectedPlayerIDs)
                    {
                        if (id == pID)
                        {
                            FreezePlayer(pID);

                            UConsole.Log(String.Format("Freezeing Player: {0}", pID));
                            return true;
                        }
                    }
                }
            }

            // Just send back error message.
            UConsole.LogErr("Can't Freeze Player!!");
            return false; //Indicate command was unsuccessful.
        }

        /// <summary>
        /// Mirrors CCPlayerFreeze and calls UnFreezePlayer for the matching connected id.
        /// </summary>
        private bool CCPlayerUnFreeze(string[] args)
        {
            if (!NetworkServer.active)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            if (args.Length == 1)
            {
                uint id = 0;
                if (UInt32.TryParse(args[0], out id))
                {
                    foreach (uint pID in connectedPlayerIDs)
                    {
                        if (id == pID)
                        {
                            UnFreezePlayer(pID);

                            UConsole.Log(String.Format("UnFreezeing Player: {0}", pID));
                            return true;
                        }
                    }
                }
            }

            // Just send back error message.
            UConsole.LogErr("Can't UnFreeze Player!!");
            return false; //Indicate command was unsuccessful.
        }

        /// <summary>
        /// Server only; freezes every connected player and always reports success once past the
        /// server check.
        /// </summary>
        private bool CCPlayerFreezeAll(string[] args)
        {
            if (!NetworkServer.active)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            FreezeAllPlayers();

            UConsole.Log("Freezed All Players");
            return true;
        }

        /// <summary>
        /// Server only; releases every connected player, including players that were never frozen.
        /// </summary>
        private bool CCPlayerUnFreezeAll(string[] args)
        {
            if (!NetworkServer.active)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            UnFreezeAllPlayers();

            UConsole.Log("Unfreezed All Players");
            return true;
        }
        #endregion

        /// <summary>
        /// Linear search of botIDs; an id of a player who has disconnected or was never added
        /// returns false.
        /// </summary>
        internal bool IsPlayerIDBot(uint playerID)
        {
            return botIDs.Contains(playerID);
        }
    }
}
