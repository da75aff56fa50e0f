/*
 * Keeps per-player kill, death and hunter-stun counts for a networked match, along with a list of
 * resolved kill records and tallies of recorded game actions. The server owns the counts.
 * OnGameStart resets every connected player to zero, and the resolution handlers raise counts
 * through the Server* methods; each of these updates the server dictionary, fires a local change
 * event and sends the absolute value to clients by ClientRpc. The Client* methods apply those
 * values to the client copy and fire the same events, but on a host they return early so events
 * are not raised twice. Handlers follow a cycle: GameStart is listened for until a game begins,
 * then GameEnd and the game-specific events until it ends, then GameStart again.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

using Opsive.ThirdPersonController;

using SELDELOR.Utils;
using SELDELOR.UI;

using ProjectX.Networking;
using ProjectX.EventSystem;
using ProjectX.Player;


namespace ProjectX.CoreGameLoop
{
    /*
     *  This class handles all of the on-going game scores for the players currently in the game.
     */
    public class GameStatsManager : NetworkBehaviour
    {
        /// <summary>
        /// Network message sent with id 52 from PlayerConnected and read back in
        /// RecievedStatsManagerData, pairing one player id with that player's full stats.
        /// </summary>
        public class NetworkStatsMessage : MessageBase
        {
            public uint playerID;
            public PlayerStats playerStats;
        }

        // We could utilize a sync dictionary, but to start, we will just have to send out a custom message to all clients. 
        public class PlayerStats
        {
            /// <summary>
            /// Fields are declared deaths first, but the three-argument constructor takes kills,
            /// deaths, stuns in that order, so new PlayerStats(2, 5, 1) gives kills 2, deaths 5 and
            /// hunterStuns 1.
            /// </summary>
            public int deaths;
            public int kills;
            public int hunterStuns;
            public PlayerStats() { }
            public PlayerStats(int numKills, int numDeaths, int numStuns)
            {
                deaths = numDeaths;
                kills = numKills;
                hunterStuns = numStuns;
            }
        }

        // Game Play action types we track
        internal enum RecordedGameActionTypes
        {
            /// <summary>
            /// Keys of the two action counters; a type that has never been recorded has no entry at
            /// all rather than a zero entry.
            /// </summary>
            none,
            exposed,
            arrested,
            shield,
            shield_kill,
            disguise,
            reveal,
            flash,
            humiliate
        }

        /// <summary>
        /// Gates only the LogFormat tracing calls; error and warning logs are written whatever its
        /// value.
        /// </summary>
        public static bool debug = false;
        
        /// <summary>
        /// Set in Awake, so it points at the most recently awakened GameStatsManager.
        /// </summary>
        private static GameStatsManager instance;
        /// <summary>
        /// Set once handler 52 is registered on a live client, so OnDestroy only unregisters a
        /// handler that was actually added.
        /// </summary>
        private bool registeredClientMessageHandlers = false;

        // Server-side information
        private Dictionary<RecordedGameActionTypes, int> allGameCount = new Dictionary<RecordedGameActionTypes, int>();
        /// <summary>
        /// Counts only the actions whose actor id matches PlayerManager's LocalPlayerID, while
        /// allGameCount counts every action, the local player's included.
        /// </summary>
        private Dictionary<RecordedGameActionTypes, int> localPlayerCount = new Dictionary<RecordedGameActionTypes, int>();
        /// <summary>
        /// Player id to stats. The 8 is only an initial capacity and the dictionary grows past it.
        /// On the server it is the source of truth, and on clients it is a copy filled by the
        /// Client* methods.
        /// </summary>
        private Dictionary<uint, PlayerStats> stats = new Dictionary<uint, PlayerStats>(8);
        /// <summary>
        /// Resolved kill records for the current game. In this class they are appended only by the
        /// resolution handlers and emptied by the clear methods.
        /// </summary>
        private List<KillData> allKills = new List<KillData>();

        #region Public Properties

        /// <summary>
        /// Static accessor used by GetPlayerIDForAccolade and by outside callers; it is null until
        /// some instance has run Awake.
        /// </summary>
        public static GameStatsManager Instance
        {
            get { return instance; }
        }
        
        public List<KillData> AllKills
        {
            get { return allKills; }
        }


        // Stat counting
        internal Dictionary<RecordedGameActionTypes, int> GameEventCounts
        {
            get { return allGameCount; }
        }

        internal Dictionary<RecordedGameActionTypes, int> LocalEventCounts
        {
            get { return localPlayerCount; }
        }

        #endregion

        #region Unity Messages

        // Event Registrations
        void Awake()
        {
            // Instance is assigned before the registrations so that any handler reaching Instance
            // finds this object. GameStart, ScorePanelReady and RecordedGameEvent are attached on
            // both server and clients here, while server-only checks happen inside the handlers.
            instance = this;

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ScorePanelReady), OnScorePanelReady);
            EventHandler.RegisterEvent<RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent), RecordGameActionTypes);
        }

        void Start()
        {
            // Runs in Start rather than Awake, presumably so GameManager.Instance can be set by
            // then; the object becomes a sibling of GameManager, or stays where it is when no
            // GameManager exists.
            Reparent();
        }

        private void Reparent()
        {
            if (GameManager.Instance != null)
            {
                transform.parent = GameManager.Instance.transform.parent;
            }
        }

        /// <summary>
        /// PlayerDisconnected is attached only here, so only a running server reacts to that event
        /// directly. Clients learn of removals through RpcPlayerDisconnected.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // On a host this runs as well, so the host's client also registers handler 52.
            var client = UNetManager.Instance.client;
            if (client != null)
            {
                // Message id 52 must match the id used by NetworkServer.SendToClient in
                // PlayerConnected, or rejoin data would never reach RecievedStatsManagerData.
                client.RegisterHandler(52, RecievedStatsManagerData);
                registeredClientMessageHandlers = true;
            }
        }

        void OnDestroy ()
        {
            // Every handler this class can attach is detached here regardless of the current phase
            // of the GameStart/GameEnd cycle, so a destroyed manager never receives events.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);

            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), SetPlayerStartingStats);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ScorePanelReady), OnScorePanelReady);

            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);

            EventHandler.UnregisterEvent<RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent), RecordGameActionTypes);

            UnregisterGameSpecificEvents();

            // UNetManager.Instance may already be gone during teardown, and the flag skips
            // unregistering when OnStartClient never registered anything.
            if (registeredClientMessageHandlers && UNetManager.Instance != null)
            {
                var client = UNetManager.Instance.client;
                if (client != null)
                {
                    client.UnregisterHandler(52);
                    registeredClientMessageHandlers = false;
                }
            }
        }

        #endregion Unity Messages

        #region Public Methods
        
        /// <summary>
        /// Server-only query that returns false with a warning when no server is active, even if
        /// the client copy of stats holds the id.
        /// </summary>
        [Server]
        public bool HasStatsForPlayerID(uint playerID)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Boolean ProjectX.CoreGameLoop.GameStatsManager::HasStatsForPlayerID(System.UInt32)' called on client");
                return false;
            }

            return stats.ContainsKey(playerID);
        }

        #endregion Public Methods

        #region Game Start and Reset functions

        /// <summary>
        /// Outer game state is transitioning to indicate that the game loop has started. We should reset scores at this time.
        /// </summary>
        [Server]
        private void OnGameStart()
        {
            // Clients also receive GameStart because Awake registers it everywhere. On a client
            // the method stops here, so its GameStart handler stays attached and nothing is reset.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::OnGameStart()' called on client");
                return;
            }

            List<uint> connectedPlayerIDs = Singleton<PlayerManager>.Instance.ConnectedPlayerIDs;
            if (debug)
            {
                Debug.LogFormat("GameStatsManager::StartGame - starting new game with {0} players.", connectedPlayerIDs.Count);
            }

            // Clearing first means players who left before this game keep no entry. The loop below
            // then creates a zeroed entry for each connected id, and each entry sends three local
            // events and three RPCs, for kills, deaths and stuns.
            ServerClearGameSpecificStats();

            for (int i = 0; i < connectedPlayerIDs.Count; i++)
            {
                ServerSetStats(connectedPlayerIDs[i], 0, 0, 0);
            }

            // These handlers are attached only for the duration of a game. GameStart is detached
            // so a repeated GameStart cannot reset scores mid-game; OnGameEnd attaches it again.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), SetPlayerStartingStats);

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);

            RegisterGameSpecificEvents();
        }

        /// <summary>
        /// The game has ended, re-register for the next game.
        /// </summary>
        [Server]
        private void OnGameEnd()
        {
            // On a client this returns without swapping handlers, which is consistent with clients
            // never attaching GameEnd in OnGameStart.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::OnGameEnd()' called on client");
                return;
            }

            // Reverses the registrations made in OnGameStart, so the next GameStart starts a fresh
            // game. Stats are not cleared here and stay readable for post-game screens until the
            // next OnGameStart.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), SetPlayerStartingStats);

            UnregisterGameSpecificEvents();
        }

        private void RecievedStatsManagerData(NetworkMessage msg)
        {
            // Deserialises the message sent by PlayerConnected and applies all three values at
            // once; on a host ClientStatsChanged's setters return early, so nothing changes there.
            var message = msg.ReadMessage<NetworkStatsMessage>();
            ClientStatsChanged(message.playerID, message.playerStats);
        }

        // Player Connectivity
        private void PlayerConnected(uint connectedID)
        {
            // Attached only from RegisterGameSpecificEvents, so it runs between OnGameStart and
            // OnGameEnd on the side that passed the server check.
            if (debug)
            {
                Debug.LogFormat("GameStatsManager - Player {0} being added to Game Stats Manager.", connectedID);
            }

            // An id that already has stats is treated as a duplicate and nothing is sent.
            // PlayerDisconnected removes the entry, so a player who left and returned is not
            // counted as a duplicate.
            if (stats.ContainsKey(connectedID))
            {
                Debug.LogErrorFormat("GameStatsManager::OnPlayerConnected - Player {0} was already present in the scores dictionary? Duplicate?", connectedID);
                return;
            }

            // When no game is running, the player gets a zeroed entry at once. While a game is
            // running no entry is made here, and SetPlayerStartingStats, which is also the
            // PlayerReadyToInitStats handler, covers that case.
            if (GameManager.Instance == null || !GameManager.Instance.IsGameRunning())
            {
                SetPlayerStartingStats(connectedID);                
            }

            // Player already connected (rejoin...), send all current client data
            var player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(connectedID);
            // Without a valid client connection there is no connectionId to send to, so the
            // catch-up messages are skipped.
            if (player != null && player.HasValidConnectionToClient)
            {
                List<uint> connectedIDs = Singleton<PlayerManager>.Instance.ConnectedPlayerIDs;
                foreach (uint playerID in connectedIDs)
                {
                    // Add a message to send 
                    if (playerID != connectedID)
                    {
                        NetworkStatsMessage tempMessage = new NetworkStatsMessage();
                        tempMessage.playerID = playerID;
                        // Ids listed as connected but without stats are skipped rather than sent
                        // as an empty stats object.
                        if (stats.ContainsKey(playerID))
                        {
                            tempMessage.playerStats = stats[playerID];

                            if (debug)
                            {
                                Debug.LogFormat("GameStatsManager::PlayerConnected - Send Stat Message, {0}, {1}, {2}, {3}", connectedID, stats[playerID].kills, stats[playerID].deaths, stats[playerID].hunterStuns);
                            }

                            // Sent only to the joining player's connection, one message per other
                            // player. For example, with players 1, 2 and 3 connected and 3
                            // joining, player 3 receives messages for 1 and 2.
                            NetworkServer.SendToClient(player.connectionToClient.connectionId, 52, tempMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes all three counts through ServerSetStats, which also broadcasts them, so everyone
        /// sees the new player at 0/0/0.
        /// </summary>
        private void SetPlayerStartingStats(uint playerID)
        {
            ServerSetStats(playerID, 0, 0, 0);
        }

        private void PlayerDisconnected(uint disconnectedID)
        {
            if (debug)
            {
                Debug.LogFormat("GameStatsManager::PlayerDisconnected - Player {0} being removed.", disconnectedID);
            }

            // Dictionary.Remove is a no-op for an unknown id, so a disconnect for a player without
            // stats is harmless.
            stats.Remove(disconnectedID);

            if (NetworkServer.active)
            {
                // The server entry is removed above before clients are told, so both sides drop
                // the player. On a host the RPC's second Remove finds nothing.
                RpcPlayerDisconnected(disconnectedID);
            }
        }

        [ClientRpc]
        private void RpcPlayerDisconnected(uint playerID)
        {
            // No server check is needed because Remove of a missing key does nothing, which is the
            // case when the host runs this after PlayerDisconnected.
            stats.Remove(playerID);
        }

        #endregion Game Start and Reset functions

        #region UI Update Functions

        /// <summary>
        /// Re-fires the three change events for every connected player that has stats, so a score
        /// panel that becomes ready late is filled with current values instead of waiting for the
        /// next change. It runs on whichever side holds the stats copy.
        /// </summary>
        private void OnScorePanelReady()
        {
            List<uint> connectedIDs = Singleton<PlayerManager>.Instance.ConnectedPlayerIDs;

            for (int i = 0; i < connectedIDs.Count; i++)
            {
                if (stats.ContainsKey(connectedIDs[i]))
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.KillsChanged), connectedIDs[i], stats[connectedIDs[i]].kills);
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeathsChanged), connectedIDs[i], stats[connectedIDs[i]].deaths);
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HunterStunsChanged), connectedIDs[i], stats[connectedIDs[i]].hunterStuns);
                }
            }
        }

        #endregion Update UI Functions

        #region KillResolve Event Handlers

        /// <summary>
        /// Empties all four collections on the server and then asks clients to do the same, so a
        /// new game starts from an empty state everywhere.
        /// </summary>
        [Server]
        private void ServerClearGameSpecificStats()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerClearGameSpecificStats()' called on client");
                return;
            }

            stats.Clear();

            AllKills.Clear();

            localPlayerCount.Clear();
            allGameCount.Clear();

            RpcClearGameSpecificStats();
        }

        [ClientRpc]
        private void RpcClearGameSpecificStats()
        {
            // On a host, the server path above has already cleared these same collections, so the
            // RPC body is skipped.
            if (NetworkServer.active)
            {
                return;
            }

            stats.Clear();

            AllKills.Clear();

            localPlayerCount.Clear();
            allGameCount.Clear();
        }

        /// <summary>
        /// Game Stats Manager handles killResolved events.
        /// </summary>
        private void RegisterGameSpecificEvents()
        {
            // Important - client side specific event, but will not exist on the server...
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);

            // Server only
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            // The kill, stun and innocent handlers are attached only when OnGameStart passes its
            // server check, which is why OnInnocentResolved needs no server check of its own. All
            // of them are detached together by UnregisterGameSpecificEvents.
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.InnocentResolved), OnInnocentResolved);
        }

        /// <summary>
        /// Detaches exactly the four handlers attached by RegisterGameSpecificEvents; it is called
        /// from OnGameEnd and from OnDestroy.
        /// </summary>
        private void UnregisterGameSpecificEvents()
        {
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);

            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.InnocentResolved), OnInnocentResolved);
        }

        /// <summary>
        /// Only MostKills and MostDeaths are mapped; any other accolade type logs an error and
        /// returns 0, the same value the leader searches return when they find no player.
        /// </summary>
        public uint GetPlayerIDForAccolade(UIAccoladeCameo.AccoladeType accoladeType)
        {
            if (accoladeType == UIAccoladeCameo.AccoladeType.MostKills)
            {
                return Instance.GetPlayerIDForMostKills();
            }

            if (accoladeType == UIAccoladeCameo.AccoladeType.MostDeaths)
            {
                return Instance.GetPlayerIDForMostDeaths();
            }

            Debug.LogErrorFormat("GameStatsManager::GetPlayerIDForAccolade - AccoladeType '{0}' is currently not handled!", accoladeType.ToString());
            return 0;
        }

        /// <summary>
        /// Scans every entry and keeps the highest kill count; ties go to the smaller id. For {3: 2
        /// kills, 1: 2 kills, 5: 0}, id 3 takes the lead at 2, id 1 ties and is smaller so it
        /// replaces 3, and id 5 is lower, so 1 is returned. With every count at 0 and
        /// AllowZeroKills false, nothing is picked and 0 is returned; an empty dictionary also
        /// returns 0.
        /// </summary>
        public uint GetPlayerIDForMostKills(bool AllowZeroKills = true)
        {
            uint playerID = 0;
            int killCount = 0;
            foreach (var id in stats.Keys)
            {
                if (stats[id].kills > killCount)
                {
                    killCount = stats[id].kills;
                    playerID = id;
                }
                else if (stats[id].kills == killCount && id < playerID)
                {
                    // Order players by id when kills are the same
                    playerID = id;
                }
                else if (playerID == 0 && AllowZeroKills == true)
                {
                    // ensure that we place a player in the leader board
                    playerID = id;
                }
            }

            return playerID;
        }

        public int GetPlayerKills(uint playerID)
        {
            // Unknown ids read as 0 kills rather than throwing, so callers cannot tell "no entry"
            // from "no kills".
            if(stats.ContainsKey(playerID))
            {
                return stats[playerID].kills;
            }
            return 0;
        }

        /// <summary>
        /// Same scan as GetPlayerIDForMostKills but over deaths, and with no flag: while no player
        /// is chosen yet, the zero branch always places one. For example, {4: 0, 2: 0} returns 2,
        /// because 4 is placed first and 2 then wins the tie.
        /// </summary>
        public uint GetPlayerIDForMostDeaths()
        {
            uint playerID = 0;
            int deathCount = 0;
            foreach (var id in stats.Keys)
            {
                if (stats[id].deaths > deathCount)
                {
                    deathCount = stats[id].deaths;
                    playerID = id;
                }
                else if (stats[id].deaths == deathCount && id < playerID)
                {
                    // Order players by id when deaths are the same
                    playerID = id;
                }
                else if (playerID == 0)
                {
                    // ensure that we place a player in the leader board
                    playerID = id;
                }
            }
            return playerID;
        }

        public int GetPlayerDeaths(uint playerID)
        {
            // Unknown ids read as 0 deaths.
            if (stats.ContainsKey(playerID))
            {
                return stats[playerID].deaths;
            }
            return 0;
        }

        /// <summary>
        /// Same scan over hunterStuns. With allowZeroStuns false and nobody above 0 it returns 0,
        /// because the id &lt; playerID tie branch can never pass while playerID is 0.
        /// </summary>
        public uint GetPlayerIDForMostStuns(bool allowZeroStuns = true)
        {
            uint playerID = 0;
            int hunterStunCount = 0;
            foreach (var id in stats.Keys)
            {
                if (stats[id].hunterStuns > hunterStunCount)
                {
                    hunterStunCount = stats[id].hunterStuns;
                    playerID = id;
                }
                else if (stats[id].hunterStuns == hunterStunCount && id < playerID)
                {
                    // Order players by id when stuns are the same
                    playerID = id;
                }
                else if (playerID == 0 && allowZeroStuns)
                {
                    // ensure that we place a player in the leader board
                    playerID = id;
                }
            }
            return playerID;
        }

        public int GetPlayerHunterStuns(uint playerID)
        {
            // Unknown ids read as 0 hunter stuns.
            if(stats.ContainsKey(playerID))
            {
                return stats[playerID].hunterStuns;
            }
            return 0;
        }

        [Server]
        private void OnKillResolved(KillData killData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::OnKillResolved(ProjectX.CoreGameLoop.KillData)' called on client");
                return;
            }

            // Quarry and hunter kills credit the killer and charge the victim, while a suicide
            // charges only the victim. Any other kill type changes no counts, but the record is
            // still appended below.
            if (killData.killType == KillType.KILL_QUARRY || killData.killType == KillType.KILL_HUNTER)
            {
                ServerIncrementKills(killData.killerID);
                ServerIncrementDeaths(killData.deceasedID);
            }
            else if (killData.killType == KillType.KILL_SUICIDE)
            {
                ServerIncrementDeaths(killData.deceasedID);
            }

            // The record is added even when an increment above was skipped because an id had no
            // stats entry.
            AllKills.Add(killData);
        }

        [Server]
        private void OnStunResolved(KillData killData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::OnStunResolved(ProjectX.CoreGameLoop.KillData)' called on client");
                return;
            }

            // Only a KILL_HUNTER stun counts; it credits the stunner's hunterStuns and is stored
            // in AllKills next to real kills. Other types are logged and dropped.
            if (killData.killType == KillType.KILL_HUNTER)
            {
                ServerIncrementHunterStuns(killData.killerID);

                // Record off stuns so that postmortem can display them
                AllKills.Add(killData);
            }
            else
            {
                Debug.LogWarningFormat("GameStatsManager::OnStunResolved KillType {0} not handled", killData.killType.ToString());
            }
        }

        private void OnInnocentResolved(KillData killData)
        {
            // Innocent outcomes change no counts and are only stored in AllKills for later
            // display.
            if (killData.killType == KillType.KILL_INNOCENT)
            {
                AllKills.Add(killData);
            }
            else
            {
                Debug.LogWarningFormat("GameStatsManager::OnInnocentResolved KillType {0} not handled", killData.killType.ToString());
            }
        }

        #endregion KillResolve Event Handlers

        #region Game Specific Recorded Events

        /// <summary>
        /// No server check: this runs wherever RecordedGameEvent is raised, and each side keeps its
        /// own tallies, which are never sent over the network here.
        /// </summary>
        private void RecordGameActionTypes(RecordedGameActionTypes inType, uint actorID)
        {
            // Need to handle global all player counter, and local player counter
            //  This way, we know when the player does something that needs to be recorded locally, and separately we record off the players actions in a way that may show up as an accolade for those who participated
            if (actorID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                //Local game object, record off as local player event
                IncrementGameActionValue(localPlayerCount, inType);
                if (debug)
                {
                    Debug.LogFormat("GameStatsManager - Recorded LocalPlayer Game Action {0} for actorID {1}.", inType, actorID);
                }
            }
            else
            {
                if (debug)
                {
                    Debug.LogFormat("GameStatsManager - Recorded Game Action {0} for actorID {1}.", inType, actorID);
                }
            }
            
            // Record off general action data
            IncrementGameActionValue(allGameCount, inType);
        }

        /// <summary>
        /// Creates a missing key at 0 before incrementing, so the first recording of a type stores
        /// 1 and the second stores 2.
        /// </summary>
        private void IncrementGameActionValue(Dictionary<RecordedGameActionTypes, int> inDict, RecordedGameActionTypes inType)
        {
            if (!inDict.ContainsKey(inType))
            {
                inDict[inType] = 0;
            }
            inDict[inType]++;
        }
        #endregion Game Specific Recorded Events

        #region Stats Data

        #region Generic Stats

        /// <summary>
        /// Sets all three counts in the fixed order kills, deaths, stuns. For a new id,
        /// ServerSetKills creates the entry and the other two setters overwrite its zero fields,
        /// and each setter raises its own event and RPC.
        /// </summary>
        [Server]
        private void ServerSetStats(uint playerID, int killsValue, int deathsValue, int stunsValue)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerSetStats(System.UInt32,System.Int32,System.Int32,System.Int32)' called on client");
                return;
            }

            ServerSetKills(playerID, killsValue);
            ServerSetDeaths(playerID, deathsValue);
            ServerSetHunterStuns(playerID, stunsValue);
        }

        /// <summary>
        /// Same as the int overload but reads the values from a PlayerStats object, which must not
        /// be null.
        /// </summary>
        [Server]
        private void ServerSetStats(uint playerID, PlayerStats playerStats)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerSetStats(System.UInt32,ProjectX.CoreGameLoop.GameStatsManager/PlayerStats)' called on client");
                return;
            }

            ServerSetKills(playerID, playerStats.kills);
            ServerSetDeaths(playerID, playerStats.deaths);
            ServerSetHunterStuns(playerID, playerStats.hunterStuns);
        }

        [Client]
        private void ClientStatsChanged(uint playerID, PlayerStats playerStats)
        {
            // Applies a full stats object received from the server. Each Client*Changed setter
            // returns early on a host, so a host's server dictionary is never overwritten by its
            // own messages.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ClientStatsChanged(System.UInt32,ProjectX.CoreGameLoop.GameStatsManager/PlayerStats)' called on server");
                return;
            }

            ClientKillsChanged(playerID, playerStats.kills);
            ClientDeathsChanged(playerID, playerStats.deaths);
            ClientHunterStunsChanged(playerID, playerStats.hunterStuns);
        }
        #endregion Generic Stats

        #region Kills

        /// <summary>
        /// Calls SetKills on the server and all clients to increment the number of kills for killerID.
        /// </summary>
        /// <param name="killerID">playerID of the player who needs its kills count incremented.</param>
        [Server]
        private void ServerIncrementKills(uint killerID)
        {
            // Both the local event and the RPC carry the new absolute count rather than a +1
            // delta, so a client applying the same message twice still ends on the right value.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerIncrementKills(System.UInt32)' called on client");
                return;
            }

            // Increments require an existing entry, created by OnGameStart or
            // SetPlayerStartingStats; a missing id logs an error and the kill is not counted.
            if (!stats.ContainsKey(killerID))
            {
                Debug.LogError("GameStatsManager::ServerIncremenetKills - Should only be incrementing if already set");
                return;
            }
            stats[killerID].kills++;

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s kills are now {1}.", killerID, stats[killerID].kills);
            }

            // Local update to call events
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.KillsChanged), killerID, stats[killerID].kills);

            // Update the client
            RpcKillsChanged(killerID, stats[killerID].kills);
        }

        /// <summary>
        /// Calls SetKills on the server and all clients to modify the number of kills for playerID.
        /// </summary>
        /// <param name="playerID">playerID of the player who needs its kills count modified.</param>
        /// <param name="killsValue"> integer value how many kills playerID should have.</param>
        [Server]
        private void ServerSetKills(uint playerID, int killsValue)
        {
            // Overwrites or creates the entry. A new entry gets deaths and stuns of 0, so setting
            // kills alone for an unknown id yields kills/0/0.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerSetKills(System.UInt32,System.Int32)' called on client");
                return;
            }

            if (stats.ContainsKey(playerID))
            {
                stats[playerID].kills = killsValue;
            }
            else
            {
                stats.Add(playerID, new PlayerStats(killsValue, 0, 0));
            }
            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s kills are now {1}.", playerID, stats[playerID].kills);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.KillsChanged), playerID, killsValue);

            // Update the client
            RpcKillsChanged(playerID, killsValue);
        }

        [ClientRpc]
        private void RpcKillsChanged(uint killerID, int killsValue)
        {
            // Runs on every client; on a host ClientKillsChanged's NetworkServer.active check
            // makes it a no-op because the server setter already updated the shared dictionary and
            // fired the event.
            ClientKillsChanged(killerID, killsValue);
        }

        // This gets called from the server as well (via CallRpc...() to get all of our clients to hold the same "Truth"
        [Client]
        private void ClientKillsChanged(uint killerID, int killsValue)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ClientKillsChanged(System.UInt32,System.Int32)' called on server");
                return;
            }

            // A host is both server and client, and the Server* method has already written the
            // value and raised the event, so stopping here avoids a second KillsChanged event.
            if (NetworkServer.active)
            {
                return;
            }

            // Missing ids are created with deaths and stuns of 0, which lets a client build its
            // copy from updates that arrive in any order.
            if (stats.ContainsKey(killerID))
            {
                stats[killerID].kills = killsValue;
            }
            else
            {
                stats.Add(killerID, new PlayerStats(killsValue, 0, 0));
            }

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s kills are now {1}.", killerID, stats[killerID].kills);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.KillsChanged), killerID, killsValue);
        }

        #endregion Kills

        #region Deaths

        /// <summary>
        /// Calls SetDeaths on the server to increment the number of deaths for deceasedID.
        /// </summary>
        /// <param name="deceasedID">playerID of the player who needs its deaths count incremented.</param>
        [Server]
        private void ServerIncrementDeaths(uint deceasedID)
        {
            // Mirrors ServerIncrementKills for the victim: the entry must already exist, and the
            // new absolute death count is broadcast.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerIncrementDeaths(System.UInt32)' called on client");
                return;
            }

            // A victim without stats is logged and the death is not counted.
            if (!stats.ContainsKey(deceasedID))
            {
                Debug.LogError("GameStatsManager::ServerIncrementDeaths - Should only be incrementing if already set");
                return;
            }
            stats[deceasedID].deaths++;

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s deaths are now {1}.", deceasedID, stats[deceasedID].deaths);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeathsChanged), deceasedID, stats[deceasedID].deaths);

            // Update the client
            RpcDeathsChanged(deceasedID, stats[deceasedID].deaths);
        }

        /// <summary>
        /// Calls SetDeaths on the server and all clients to modify the number of deaths for playerID.
        /// </summary>
        /// <param name="playerID">playerID of the player who needs its deaths count modified.</param>
        /// <param name="deathsValue"> integer value how many deaths playerID should have.</param>
        [Server]
        private void ServerSetDeaths(uint playerID, int deathsValue)
        {
            // Overwrites or creates the entry; a new entry gets kills and stuns of 0.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerSetDeaths(System.UInt32,System.Int32)' called on client");
                return;
            }

            if (stats.ContainsKey(playerID))
            {
                stats[playerID].deaths = deathsValue;
            }
            else
            {
                stats.Add(playerID, new PlayerStats(0, deathsValue, 0));
            }

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s deaths are now {1}.", playerID, stats[playerID].deaths);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeathsChanged), playerID, deathsValue);

            // Update the client
            RpcDeathsChanged(playerID, deathsValue);
        }

        /// <summary>
        /// RPC version, update on the client
        /// </summary>
        [ClientRpc]
        private void RpcDeathsChanged(uint deceasedID, int deathsValue)
        {
            // Forwards to ClientDeathsChanged, which ignores the call on a host.
            ClientDeathsChanged(deceasedID, deathsValue);
        }

        // This gets called from the server as well (via CallRpc...() to get all of our clients to hold the same "Truth"
        [Client]
        private void ClientDeathsChanged(uint deceasedID, int deathsValue)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ClientDeathsChanged(System.UInt32,System.Int32)' called on server");
                return;
            }

            // Skipped on a host for the same reason as in ClientKillsChanged: the server path
            // already applied the value and fired DeathsChanged.
            if (NetworkServer.active)
            {
                return;
            }

            if (stats.ContainsKey(deceasedID))
            {
                stats[deceasedID].deaths = deathsValue;
            }
            else
            {
                // Creates a client-side entry with kills and stuns at 0 when the first update for
                // an id is a death count.
                stats.Add(deceasedID, new PlayerStats(0, deathsValue, 0));
            }

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s deaths are now {1}.", deceasedID, stats[deceasedID].deaths);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeathsChanged), deceasedID, deathsValue);
        }

        #endregion Deaths

        #region Hunter Stuns

        [Server]
        private void ServerIncrementHunterStuns(uint playerID)
        {
            // Called only from OnStunResolved for KILL_HUNTER stuns, with the stunner's id.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerIncrementHunterStuns(System.UInt32)' called on client");
                return;
            }

            // The stunner must already have an entry; otherwise the stun is logged and not
            // counted, although OnStunResolved still records it in AllKills.
            if (!stats.ContainsKey(playerID))
            {
                Debug.LogError("GameStatsManager::ServerIncrementHunterStuns - Should only be incrementing if already set");
                return;
            }
            stats[playerID].hunterStuns++;

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s hunter stuns are now {1}.", playerID, stats[playerID].hunterStuns);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HunterStunsChanged), playerID, stats[playerID].hunterStuns);

            // Update the client
            RpcHunterStunsChanged(playerID, stats[playerID].hunterStuns);
        }

        [Server]
        private void ServerSetHunterStuns(uint playerID, int stunsValue)
        {
            // Overwrites or creates the entry; a new entry gets kills and deaths of 0.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ServerSetHunterStuns(System.UInt32,System.Int32)' called on client");
                return;
            }

            if (stats.ContainsKey(playerID))
            {
                stats[playerID].hunterStuns = stunsValue;
            }
            else
            {
                stats.Add(playerID, new PlayerStats(0, 0, stunsValue));
            }

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s hunter stuns are now {1}.", playerID, stats[playerID].hunterStuns);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HunterStunsChanged), playerID, stunsValue);

            // Update the client
            RpcHunterStunsChanged(playerID, stunsValue);
        }

        [ClientRpc]
        private void RpcHunterStunsChanged(uint playerID, int stunsValue)
        {
            // Forwards to ClientHunterStunsChanged, which ignores the call on a host.
            ClientHunterStunsChanged(playerID, stunsValue);
        }

        [Client]
        private void ClientHunterStunsChanged(uint playerID, int stunsValue)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.CoreGameLoop.GameStatsManager::ClientHunterStunsChanged(System.UInt32,System.Int32)' called on server");
                return;
            }

            // Returning on a host keeps HunterStunsChanged from firing twice, once from the server
            // setter and once from this RPC.
            if (NetworkServer.active)
            {
                return;
            }

            if (stats.ContainsKey(playerID))
            {
                stats[playerID].hunterStuns = stunsValue;
            }
            else
            {
                // Creates a client-side entry with kills and deaths at 0 when the first update for
                // an id is a stun count.
                stats.Add(playerID, new PlayerStats(0, 0, stunsValue));
            }

            if (debug)
            {
                Debug.LogFormat("GameStatsManager - player {0}'s hunter stuns are now {1}.", playerID, stats[playerID].hunterStuns);
            }

            // Local update, Cause event to fire locally
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HunterStunsChanged), playerID, stunsValue);
        }
        #endregion Hunter Stuns

        #endregion Stats Data
    }
}
