/*
 * Tracks an exposure value for each player on the server, raising it through increments, lowering
 * it with a periodic cooldown coroutine, and switching a player into an exposed state once it
 * reaches 100. Server event handlers for game start and end, connections, quarry or hunter
 * changes, kills, vignettes and disguises all feed into ServerSetExposure or
 * ServerIncrementExposure. These store the value in the exposure dictionary and push it to the
 * owning player, as a local event for the host's own player or as an ExposureUpdateMessage for a
 * remote client, then call ServerHandleExposureChange. That method decides exposed-state
 * transitions, tells the player's hunters and quarry to show or hide a HUD marker, and starts the
 * reset and cooldown coroutines. On clients the registered message handlers turn these messages
 * into HUD indicator events, and value changes are ignored until OnGameStart sets
 * allowExposureChanges.
 */
using System.Collections;
using System.Collections.Generic;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;


using ProjectX.Data;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.UI.HUD;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace ProjectX.CoreGameLoop {
    public class ExposureManager : NetworkBehaviour {
        /// <summary>
        /// One message shape carries both exposure value updates and show or hide marker commands,
        /// with type selecting which fields matter to the receiver.
        /// </summary>
        public class ExposureUpdateMessage : MessageBase {
            public ExposureMessageType type;
            public uint playerID;
            public float exposure;
            public bool lerpToValue;

            /// <summary>
            /// A parameterless constructor is needed because NetworkMessage.ReadMessage creates the
            /// instance before calling Deserialize.
            /// </summary>
            public ExposureUpdateMessage() { }

            /// <summary>
            /// Serialize and Deserialize must agree field by field: an int for the type, a packed
            /// uint for the ID, a float, then a bool. Reordering or retyping one side without the
            /// other corrupts every later field.
            /// </summary>
            public override void Serialize(NetworkWriter writer) {
                writer.Write((int)type);
                writer.WritePackedUInt32(playerID);
                writer.Write(exposure);
                writer.Write(lerpToValue);
            }

            public override void Deserialize(NetworkReader reader) {
                type = (ExposureMessageType)reader.ReadInt32();
                playerID = reader.ReadPackedUInt32();
                exposure = reader.ReadSingle();
                lerpToValue = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Assigned in Awake with no check for an existing instance, so the most recently awakened
        /// manager is the one returned.
        /// </summary>
        private static ExposureManager instance = null;
        public static ExposureManager Instance { get { return instance; } }

        public bool debug = false;

        [Tooltip("Reference to Scriptable Object containing all data for Exposure in game.")]
        [SerializeField]
        private ExposureData exposureData;
        public ExposureData ExposureData { get { return exposureData; } }

        /// <summary>
        /// Server-side state for one player. exposure is clamped to 0–100 by
        /// ServerIncrementExposure but stored as given by ServerSetExposure. exposureEndTime is a
        /// Time.time deadline that ResetExposureAfterWait polls, and it is 0 while the player is
        /// not exposed.
        /// </summary>
        public class PlayerExposure {
            public float exposure;
            public float exposureEndTime;
            public bool isExposed;
            public bool inVignette;
            public bool isDisguised;

            //Coroutines started on server
            public IEnumerator resetExposureCR;
            /// <summary>
            /// Coroutine handles are kept so that StopCoroutine can cancel them. A null handle
            /// means the coroutine is not running, and ServerHandleExposureChange uses that to
            /// decide whether to start or restart one.
            /// </summary>
            public IEnumerator cooldownExposureCR;

            public PlayerExposure(float exposureVal, float endTime = 0f) {
                exposure = exposureVal;
                exposureEndTime = endTime;
            }
        }

        /// <summary>
        /// Keyed by player network ID, as looked up through PlayerManager.GetPlayerByNetId. Entries
        /// exist only while a game is running, because both setters return early before
        /// OnGameStart.
        /// </summary>
        private Dictionary<uint, PlayerExposure> exposure = new Dictionary<uint, PlayerExposure>(8);
        /// <summary>
        /// Gates ServerSetExposure and ServerIncrementExposure. It is true only between OnGameStart
        /// and OnGameEnd.
        /// </summary>
        private bool allowExposureChanges = false;
        /// <summary>
        /// Records whether OnStartClient registered the two client handlers, so OnDestroy only
        /// unregisters handlers that were actually added.
        /// </summary>
        private bool registeredClientMessageHandlers = false;

        /// <summary>
        /// Stays null outside debug builds, so UnregisterConCommands checks for null before
        /// unregistering.
        /// </summary>
        private CCommand exposePlayer = null;

        /// <summary>
        /// Only GameStart is registered here. The in-game events are registered by OnGameStart, so
        /// they are handled only while a game is running.
        /// </summary>
        private void Awake() {
            instance = this;

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            InitialiseConCommands();
        }

        /// <summary>
        /// Unregisters both the pre-game and in-game event sets whatever state the game is in, so
        /// destruction mid-game or between games leaves no handler behind.
        /// </summary>
        private void OnDestroy() {
            // The dictionary and its coroutines are only populated on the server, and
            // ServerClearExposure is server-only.
            if(NetworkServer.active) {
                ServerClearExposure();
            }

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            EventHandler.UnregisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), OnQuarryChanged);
            EventHandler.UnregisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), OnHuntersChanged);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), OnPlayerKilled);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnStartVignette);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), OnStopVignette);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.Disguise), OnDisguiseToggle);

            if (registeredClientMessageHandlers && UNetManager.Instance != null) {
                NetworkClient client = UNetManager.Instance.client;
                if (client != null) {
                    client.UnregisterHandler((short)InteractMsgType.RecievedExposureManagerData);
                    client.UnregisterHandler((short)InteractMsgType.ClearExposedPlayers);

                    registeredClientMessageHandlers = false;
                }
            } 

            UnregisterConCommands();
        }

        /// <summary>
        /// Runs on every client, including the host. It registers the handlers that turn server
        /// messages into HUD indicator events.
        /// </summary>
        public override void OnStartClient() {
            base.OnStartClient();

            NetworkClient client = UNetManager.Instance.client;
            if (client != null) {
                client.RegisterHandler((short)InteractMsgType.RecievedExposureManagerData, RecievedExposureManagerData);
                client.RegisterHandler((short)InteractMsgType.ClearExposedPlayers, OnClearExposedPlayers);

                registeredClientMessageHandlers = true;
            } 
        }

        private void Start() {
            Reparent();
        }

        /// <summary>
        /// Moves this object to be a sibling of the GameManager by sharing its parent. Nothing
        /// happens if there is no GameManager yet.
        /// </summary>
        private void Reparent() {
            if (GameManager.Instance != null) {
                transform.parent = GameManager.Instance.transform.parent;
            }
        }


        private void InitialiseConCommands() {
            if (Debug.isDebugBuild) {
                exposePlayer = new CCommand("exposePlayer", "Sets Exposure for player with given ID.", "exposePlayer <player_id> <exposure_val>", CCommandFlags.RequireArgs);
                exposePlayer.CommandExecuted += CCExposePlayer;
            }
        }

        /// <summary>
        /// Expects two arguments, a player ID and an integer exposure, for example "exposePlayer 5
        /// 100". The value goes through ServerSetExposure, so it is not clamped, and it has no
        /// effect before a game starts. Setting 100 makes ServerHandleExposureChange expose the
        /// player.
        /// </summary>
        private bool CCExposePlayer(string[] args) {
            if (!NetworkServer.active) {
                UConsole.LogErr("Server Only!");
                return(false); 
            }

            if (args.Length == 2) {
                uint playerID = 0;
                if (uint.TryParse(args[0], out playerID) && PlayerManager.Instance != null) {
                    XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(playerID);
                    if (xPlayer != null) {

                        int newExposureVal = 0;
                        if (int.TryParse(args[1], out newExposureVal)) {

                            ServerSetExposure(playerID, (float)newExposureVal, false);
                            UConsole.Log(string.Format("Exposure Set For Player: {0} to {1}", playerID, newExposureVal));
                            return(true); 
                        }
                    }
                }

            }

            // Reached when the argument count, either parse, or the player lookup fails.
            UConsole.LogErr("Can't Set Exposure For Player!!");
            return(false); 
        }

        private void UnregisterConCommands() {

            if (exposePlayer != null) {
                exposePlayer.Unregister();
            }
        }

        /// <summary>
        /// IDs without an entry, including any query made outside a game, report false.
        /// </summary>
        [Server]
        public bool IsPlayerExposed(uint playerID) {
            if(exposure.ContainsKey(playerID)) {
                return(exposure[playerID].isExposed);
            } else {
                return(false);
            }
        }

        [Server]
        private void OnGameStart() {
            if (debug) {
                DebugLog.Log(this, string.Format("ExposureManager::StartGame - starting new game with {0} players.", PlayerManager.Instance.ConnectedPlayerIDs.Count));
            }
                
            // Must be set before the loop, because ServerSetExposure returns early while this flag
            // is false and the players would get no entry.
            allowExposureChanges = true;

            for (int i = 0; i < PlayerManager.Instance.ConnectedPlayerIDs.Count; i++) {
                uint playerID = PlayerManager.Instance.ConnectedPlayerIDs[i];
                // The dictionary is empty at this point, since entries cannot be added between
                // games. An existing key therefore means ConnectedPlayerIDs listed the same ID
                // twice, and the first entry is kept.
                if (exposure.ContainsKey(playerID)) {
                    Debug.LogErrorFormat("ExposureManager::StartGame - availablePlayers list contains duplicate entries of id {0}.", playerID);
                } else {
                    ServerSetExposure(playerID, exposureData.StartingExposure, false);
                }
            }
            
            // Swaps the GameStart listener for the in-game listeners, and OnGameEnd does the
            // reverse. Each handler is then registered once per game and never doubled across
            // games.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            EventHandler.RegisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), OnQuarryChanged);
            EventHandler.RegisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), OnHuntersChanged);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), OnPlayerKilled);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnStartVignette);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), OnStopVignette);
            EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.Disguise), OnDisguiseToggle);
        }

        [Server]
        private void ServerClearExposure() {
            //Stop any existing exposure coroutines
            foreach(uint playerID in exposure.Keys) {
                // StopPlayerCoroutines only changes fields on the values, not the dictionary
                // itself, so enumerating Keys here stays valid.
                StopPlayerCoroutines(playerID);
            }

            exposure.Clear();
        }

        [Server]
        private void OnGameEnd() {
            //Disable exposure manager.
            allowExposureChanges = false;

            // Clearing after disabling changes means a coroutine step cannot re-add an entry.
            ServerClearExposure();

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            EventHandler.UnregisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), OnQuarryChanged);
            EventHandler.UnregisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), OnHuntersChanged);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), OnPlayerKilled);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnStartVignette);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), OnStopVignette);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.Disguise), OnDisguiseToggle);

            // Re-arms the start listener so the next game initialises exposure again.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        /// <summary>
        /// Client-side dispatcher. UpdateExposureVal forwards the owner's value and lerp flag to
        /// the local HUD event. The Show and Hide types add or remove a marker for
        /// message.playerID, which is the exposed player, not the receiver.
        /// </summary>
        private void RecievedExposureManagerData(NetworkMessage msg) {
            ExposureUpdateMessage message = msg.ReadMessage<ExposureUpdateMessage>();

            switch (message.type) {
                case ExposureMessageType.UpdateExposureVal:
                    EventHandler.ExecuteEvent<float, bool>(Events.GetEventIDString(EventID.ExposureValueChanged), message.exposure, message.lerpToValue);
                    break;
                case ExposureMessageType.ShowExposedQuarry:
                    ShowExposedPlayer(message.playerID, true);
                    break;
                case ExposureMessageType.ShowExposedHunter:
                    ShowExposedPlayer(message.playerID, false);
                    break;
                case ExposureMessageType.HideExposedPlayer:
                    HideExposedPlayer(message.playerID);
                    break;
            }
        }

        /// <summary>
        /// The server sends this just before resending the current markers in
        /// RefreshExposureIconsForPlayer, so stale quarry or hunter markers disappear.
        /// </summary>
        private void OnClearExposedPlayers(NetworkMessage msg) {
            ClearExposedIcons();
        }

        [Server]
        private void PlayerConnected(uint connectedID) {
            if (debug) {
                DebugLog.Log(this, string.Format("ExposureManager::PlayerConnected - Player {0} being added to ExposureManager Manager.", connectedID));
            }

            if (exposure.ContainsKey(connectedID)) {
                Debug.LogErrorFormat("ExposureManager::OnPlayerConnected - Player {0} was already present in the exposure dictionary? Duplicate?", connectedID);
            } else {
                ServerSetExposure(connectedID, exposureData.StartingExposure, false);

                XPlayer xp = PlayerManager.Instance.GetPlayerByNetId(connectedID);
                if(xp != null && xp.HasValidConnectionToClient) {
                    List<uint> playerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
                    for(int i = 0; i < playerIDs.Count; i++) {
                        // Sends the newcomer a marker for every other connected player who is currently exposed.
                        if(playerIDs[i] != connectedID && exposure.ContainsKey(playerIDs[i]) && exposure[playerIDs[i]].isExposed) {
                            if (debug) {
                                Debug.LogFormat("ExposureManager::PlayerConnected - Send exposure Message, {0}, {1}", connectedID, exposure[playerIDs[i]]);
                            }

                            // SendExposedPlayerEvent still drops the marker unless the exposed
                            // player is the newcomer's quarry or hunter.
                            SendExposedPlayerEvent(playerIDs[i], connectedID, true);
                        }
                    }
                }
            }
        }

        [Server]
        private void PlayerDisconnected(uint disconnectedID) {
            if (debug) {
                DebugLog.Log(this, string.Format("ExposureManager::PlayerConnected - Player {0} being removed from exposure Manager.", disconnectedID));
            }

            ServerPlayerDisconnected(disconnectedID);
        }

        /// <summary>
        /// ServerCallback makes this a silent no-op on clients, where [Server] would log a warning.
        /// </summary>
        [ServerCallback]
        private void OnQuarryChanged(uint playerID, uint newQuarryID) {
            RefreshExposureIconsForPlayer(playerID);
        }

        [ServerCallback]
        private void OnHuntersChanged(uint playerID, List<uint> newHunterIDs) {
            RefreshExposureIconsForPlayer(playerID);
        }

        [Server]
        private void RefreshExposureIconsForPlayer(uint playerID) {
            List <uint> recipientIDs = GetInterestedPlayers(playerID, true);

            //Remove entries that are not exposed from list
            for (int i = recipientIDs.Count - 1; i >= 0; i--) {
                // Indexes the dictionary directly, so every hunter or quarry ID must have an
                // exposure entry. The loop runs backwards so that RemoveAt does not skip the
                // element after a removed one.
                if (!exposure[ recipientIDs[i] ].isExposed) {
                    recipientIDs.RemoveAt(i);
                }
            }

            XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(playerID);
            if (xPlayer != null && xPlayer.HasValidConnectionToClient) {
                NetworkServer.SendToClient(xPlayer.connectionToClient.connectionId, (short)InteractMsgType.ClearExposedPlayers, new EmptyMessage());
            }

            for (int i = 0; i < recipientIDs.Count; i++) {
                SendExposedPlayerEvent( recipientIDs[i], playerID, true );
            }
        }

        [Server]
        private void OnPlayerKilled(KillData killData) {
            StopPlayerCoroutines(killData.deceasedID);
            ServerSetExposure(killData.deceasedID, exposureData.ResetExposure, false);
        }

        /// <summary>
        /// Only sets a flag. ServerIncrementExposure reads it to let only decreases through while
        /// the player is in a vignette.
        /// </summary>
        private void OnStartVignette(uint playerID, VignetteInteractable vignette) {
            if (!isServer) return;

            if (exposure.ContainsKey(playerID)) {
                exposure[playerID].inVignette = true;
            }
        }

        private void OnStopVignette(uint playerID, VignetteInteractable vignette) {
            if (!isServer) return;

            if (exposure.ContainsKey(playerID)) {
                exposure[playerID].inVignette = false;
            }
        }

        /// <summary>
        /// Enabling a disguise sets exposure to DisguisedStartingExposure when that is 0 or more. A
        /// negative value, say -1, keeps the current exposure. Disabling a disguise only clears the
        /// flag and leaves the value alone.
        /// </summary>
        private void OnDisguiseToggle(uint playerID, bool disguiseActive) {
            if (!isServer) return;

            if (exposure.ContainsKey(playerID)) {
                exposure[playerID].isDisguised = disguiseActive;

                if (disguiseActive) {
                    if (exposureData.DisguisedStartingExposure >= 0) {
                        if(debug) {
                            Debug.LogFormat("ExposureManager::OnDisguiseToggle Player {0} is using a disguise. Setting their exposure value to {1}", playerID, exposureData.DisguisedStartingExposure);
                        }
                        ServerSetExposure(playerID, exposureData.DisguisedStartingExposure, false);
                    } else {
                        if(debug) {
                            Debug.LogFormat("ExposureManager::OnDisguiseToggle Player {0} is using a disguise. Keeping their exposure value at {1}", playerID, exposure[playerID].exposure);
                        }
                    }
                }
            }
        }

        [Server]
        public void ServerResetExposure(uint playerID) {
            if (exposure.ContainsKey(playerID)) {
                StopPlayerCoroutines(playerID);
                ServerSetExposure(playerID, exposureData.StartingExposure, false);
            }
        }

        [Server]
        private void ServerSetExposure(uint playerID, float exposureValue, bool lerpToValue = true) {
            if (!allowExposureChanges) return;

            if (exposure.ContainsKey(playerID)) {
                exposure[playerID].exposure = exposureValue;
            } else {
                exposure.Add(playerID, new PlayerExposure(exposureValue));
            }

            if (debug) {
                DebugLog.Log(this, string.Format("ExposureManager::ServerSetExposure- player {0}'s exposure is now {1}.", playerID, exposure[playerID]));
            }

            if(playerID == PlayerManager.Instance.LocalPlayerID) {
                EventHandler.ExecuteEvent<float, bool>(Events.GetEventIDString(EventID.ExposureValueChanged), exposure[playerID].exposure, lerpToValue);
            } else {
                XPlayer xp = PlayerManager.Instance.GetPlayerByNetId(playerID);
                if(xp != null && xp.HasValidConnectionToClient) {
                    ExposureUpdateMessage message = new ExposureUpdateMessage();
                    message.playerID = playerID;

                    message.type = ExposureMessageType.UpdateExposureVal;
                    message.exposure = exposure[playerID].exposure;
                    message.lerpToValue = lerpToValue;

                    NetworkServer.SendToClient(xp.connectionToClient.connectionId, (short)InteractMsgType.RecievedExposureManagerData, message);
                }
            }

            // Passing false means an already running cooldown keeps its schedule, and a new one is
            // started only when none is running.
            ServerHandleExposureChange(playerID, false);
        }

        [ServerCallback]
        public void ServerIncrementExposure(uint playerID, float change, EnvironmentEventType _eventType) {
            if (!allowExposureChanges) return;

            if (change == 0f) return;

            // Defaults to the starting value so that a newly created entry, StartingExposure plus
            // change, is compared against the value it would have started with.
            float previousExposure = exposureData.StartingExposure;

            if (exposure.ContainsKey(playerID)) {
                previousExposure = exposure[playerID].exposure;
                if (exposure[playerID].isDisguised && !exposureData.AllowExposureChangesWhileDisguised) return;
                
                if (!exposure[playerID].inVignette || change < 0) {
                    if (!exposure[playerID].isExposed) {
                        exposure[playerID].exposure += change;

                        if(exposure[playerID].isDisguised) {
                            // A disguised player is capped at DisguisedMaxExposure. If that is
                            // below 100, increments alone cannot expose them.
                            exposure[playerID].exposure = Mathf.Min(exposure[playerID].exposure, exposureData.DisguisedMaxExposure);
                        }
                    } else if (change > 0) {
                        // Extends the exposure timer. For example, with ExposedTime 5, a player
                        // exposed at t=10 and hit again at t=13 now stays exposed until t=18,
                        // which ResetExposureAfterWait sees on its next poll.
                        exposure[playerID].exposureEndTime = Time.time + exposureData.ExposedTime;
                    }
                }
            } else {
                exposure.Add(playerID, new PlayerExposure(exposureData.StartingExposure + change));
            }

            // For example, 95 + 10 gives 105, which clamps to 100, and ServerHandleExposureChange
            // then exposes the player.
            exposure[playerID].exposure = Mathf.Clamp(exposure[playerID].exposure, 0f, 100f);

            if (debug) {
                DebugLog.Log(this, string.Format("ExposureManager::SeverIncrementExposure - player {0}'s exposure is now {1}.", playerID, exposure[playerID]));
            }

            // This also returns when only the exposure timer was extended, or when a capped or
            // clamped value did not move, so no message is sent and the cooldown is not restarted.
            if(previousExposure == exposure[playerID].exposure) return; //No need to send event if there is no change

            if(playerID == PlayerManager.Instance.LocalPlayerID) {
                EventHandler.ExecuteEvent<float, bool>(Events.GetEventIDString(EventID.ExposureValueChanged), exposure[playerID].exposure, true);
            } else {
                XPlayer xp = PlayerManager.Instance.GetPlayerByNetId(playerID);
                if(xp != null) {
                    if(xp.HasValidConnectionToClient) {
                        ExposureUpdateMessage message = new ExposureUpdateMessage();
                        message.playerID = playerID;

                        message.type = ExposureMessageType.UpdateExposureVal;
                        message.exposure = exposure[playerID].exposure;
                        message.lerpToValue = true;

                        NetworkServer.SendToClient(xp.connectionToClient.connectionId, (short)InteractMsgType.RecievedExposureManagerData, message);
                    } else if(xp.IsAIControlled) {
                        EventHandler.ExecuteEvent<uint, float>(Events.GetEventIDString(EventID.BotExposureValueChanged), xp.PlayerID, exposure[playerID].exposure);
                    }
                }
            }
            // A positive change restarts the cooldown timer, so cooldown resumes a full interval
            // after the latest increase.
            ServerHandleExposureChange(playerID, (change > 0f) );
        }

        [Server]
        private List<uint> GetInterestedPlayers(uint playerID, bool exposed) {
            if(!exposed) {
                return (PlayerManager.Instance.ConnectedPlayerIDs);
            }

            QuarryManager qm = GameManager.Instance.QuarryManager;
            List<uint> retList = qm.GetHuntersForPlayer(playerID);
            uint quarry = qm.GetQuarryForPlayer(playerID);
            if(quarry > 0 && !retList.Contains(quarry)) {
                retList.Add(quarry);
            }

            return(retList);
        }

        [Server]
        private void ExposureStateChanged(uint playerID, bool exposed) {
            List<uint> recipientIDs = GetInterestedPlayers(playerID, exposed);

            for(int i = 0; i < recipientIDs.Count; i++) {
                SendExposedPlayerEvent(playerID, recipientIDs[i], exposed);
            }
        }

        [Server]
        private void SendExposedPlayerEvent(uint exposedID, uint recipientID, bool exposed) {
            XPlayer xp = PlayerManager.Instance.GetPlayerByNetId(recipientID);
            if(xp != null && xp.HasValidConnectionToClient) {
                ExposureUpdateMessage message = new ExposureUpdateMessage();
                message.playerID = exposedID;

                //Determine if player is hunter/quarry
                if(exposed) {
                    if(GameManager.Instance != null) {
                        QuarryManager qm = GameManager.Instance.QuarryManager;
                        if (qm != null) {
                            if(qm.IsQuarryForPlayer(recipientID, exposedID)) {
                                message.type = ExposureMessageType.ShowExposedQuarry;
                            } else if(qm.IsHunterForPlayer(recipientID, exposedID)) {
                                message.type = ExposureMessageType.ShowExposedHunter;
                            } else {
                                if(Debug.isDebugBuild) {
                                    Debug.LogWarningFormat("ExposureManager::SendExposedPlayerEvent - Did not send exposure event to player {0} as player {1} was neither their hunter nor their quarry!", recipientID, exposedID);
                                }
                                return;
                            }
                        } else {
                            if (Debug.isDebugBuild) {
                                Debug.LogWarningFormat("ExposureManager::SendExposedPlayerEvent - Did not send exposure event to player {0} because the quarry manager was null.", recipientID);
                            }
                            return;
                        }
                    } else {
                        if (Debug.isDebugBuild) {
                            Debug.LogWarningFormat("ExposureManager::SendExposedPlayerEvent - Did not send exposure event to player {0} because the game manager was null.", recipientID);
                        }
                        return;
                    }
                } else {
                    // A hide carries no role, so the client removes both indicator types.
                    message.type = ExposureMessageType.HideExposedPlayer;
                }

                NetworkServer.SendToClient(xp.connectionToClient.connectionId, (short)InteractMsgType.RecievedExposureManagerData, message);
            }
        }

        [Server]
        private void ServerHandleExposureChange(uint playerID, bool exposureIncreasing) {
            //If exposure >= 100 then player becomes visible and exposed for the exposed time
            if (exposure[playerID].exposure >= 100 && !exposure[playerID].isExposed) {
                // The order matters: recipients are notified first, then the timer is set and the
                // reset coroutine started. isExposed is set last, so ExposureStatusChange
                // listeners that query IsPlayerExposed during the event still see false.
                ExposureStateChanged(playerID, true);

                exposure[playerID].exposureEndTime = Time.time + exposureData.ExposedTime;

                if(exposure[playerID].resetExposureCR == null) { 
                    exposure[playerID].resetExposureCR = ResetExposureAfterWait(playerID);
                    StartCoroutine(exposure[playerID].resetExposureCR);
                }
                

                EventHandler.ExecuteEvent<uint, bool>(Events.GetEventIDString(EventID.ExposureStatusChange), playerID, true);
                exposure[playerID].isExposed = true;

            } else if (exposure[playerID].isExposed && exposure[playerID].exposure < 100) { //else if exposure < 100 after being silhouetted, return to normal states
                ExposureStateChanged(playerID, false);
                // 0 marks that no exposure timer is active.
                exposure[playerID].exposureEndTime = 0;

                EventHandler.ExecuteEvent<uint, bool>(Events.GetEventIDString(EventID.ExposureStatusChange), playerID, false);
                exposure[playerID].isExposed = false;

                //If this player is currently in a reset exposure coroutine, stop it.
                if (exposure[playerID].resetExposureCR != null) {
                    StopCoroutine(exposure[playerID].resetExposureCR);
                    exposure[playerID].resetExposureCR = null;
                }
            }

            if (!exposure[playerID].isExposed && exposure[playerID].exposure > 0) { //Start/Restart cooldown exposure coroutine.
                if(exposureIncreasing || exposure[playerID].cooldownExposureCR == null) { //If exposure is increasing, restart coroutine as player may be using a disguise

                    // Stopping the old handle first keeps at most one cooldown running per player.
                    // While a player is exposed no cooldown is started, and ResetExposureAfterWait
                    // later sets a value through ServerSetExposure, which reaches this block
                    // again.
                    if(exposure[playerID].cooldownExposureCR != null) {
                        StopCoroutine(exposure[playerID].cooldownExposureCR);
                        exposure[playerID].cooldownExposureCR = null;
                    }

                    exposure[playerID].cooldownExposureCR = CooldownExposure(playerID);
                    StartCoroutine(exposure[playerID].cooldownExposureCR);
                }
            }
        }

        //Adds a quarry/hunter icon to the HUD for the given player
        private void ShowExposedPlayer(uint playerID, bool isQuarry) {
            // Only players known locally get a marker. Their GameObject is passed so the indicator
            // can follow it, and it is filed under the local player's ID.
            XPlayer xp = PlayerManager.Instance.GetPlayerByNetId(playerID);
            if (xp) {
                IndicatorType type = isQuarry ? IndicatorType.ExposedQuarry : IndicatorType.ExposedHunter;
                EventHandler.ExecuteEvent<uint, IndicatorType, uint, GameObject>(Events.GetEventIDString(EventID.AddIndicator), PlayerManager.Instance.LocalPlayerID, type, playerID, xp.gameObject);
            }
        }

        /// <summary>
        /// Both indicator types are removed because the hide message does not say which one was
        /// shown.
        /// </summary>
        private void HideExposedPlayer(uint playerID) {
            EventHandler.ExecuteEvent<uint, IndicatorType, uint>(Events.GetEventIDString(EventID.RemoveIndicator), PlayerManager.Instance.LocalPlayerID, IndicatorType.ExposedQuarry, playerID);
            EventHandler.ExecuteEvent<uint, IndicatorType, uint>(Events.GetEventIDString(EventID.RemoveIndicator), PlayerManager.Instance.LocalPlayerID, IndicatorType.ExposedHunter, playerID);
        }

        /// <summary>
        /// Clears every quarry and hunter marker of the local player before the server resends the
        /// current set.
        /// </summary>
        private void ClearExposedIcons() {
            EventHandler.ExecuteEvent<uint, IndicatorType>(Events.GetEventIDString(EventID.ClearIndicators), PlayerManager.Instance.LocalPlayerID, IndicatorType.ExposedQuarry);
            EventHandler.ExecuteEvent<uint, IndicatorType>(Events.GetEventIDString(EventID.ClearIndicators), PlayerManager.Instance.LocalPlayerID, IndicatorType.ExposedHunter);
        }

        [Server]
        private void ServerPlayerDisconnected(uint playerID) {
            StopPlayerCoroutines(playerID);

            ExposureStateChanged(playerID, false);

            exposure.Remove(playerID);
        }

        /// <summary>
        /// Does nothing for IDs without an entry. Every caller that removes or clears entries calls
        /// this first, so the coroutines never index a missing key.
        /// </summary>
        private void StopPlayerCoroutines(uint playerID) {
            if (exposure.ContainsKey(playerID)) {
                if (exposure[playerID].resetExposureCR != null) {
                    StopCoroutine(exposure[playerID].resetExposureCR);
                    exposure[playerID].resetExposureCR = null;
                }

                if (exposure[playerID].cooldownExposureCR != null) {
                    StopCoroutine(exposure[playerID].cooldownExposureCR);
                    exposure[playerID].cooldownExposureCR = null;
                }
            }
        }

        /// <summary>
        /// Polls exposureEndTime every frame instead of waiting a fixed time, so extensions made by
        /// ServerIncrementExposure push the reset back. The dictionary is indexed directly, which
        /// relies on StopPlayerCoroutines cancelling this before an entry is removed.
        /// </summary>
        private IEnumerator ResetExposureAfterWait(uint playerID) {
            //Wait at least one frame so all systems get a chance to initialise and recieve the initial exposure event.
            yield return null;

            while (exposure[playerID].exposureEndTime > Time.time) {
                yield return null;
            }

            //exposure ending, so set current coroutine to null so it doesn't cause any "restarts"
            exposure[playerID].resetExposureCR = null;

            // The handle is already null, so the unexpose branch of ServerHandleExposureChange
            // will not stop this coroutine during the call. If ResetExposure is below 100, that
            // branch hides the markers and ends the exposed state.
            ServerSetExposure(playerID, exposureData.ResetExposure, false);
        }

        /// <summary>
        /// Waits one full interval, then takes CooldownAmount off each interval until exposure
        /// reaches 0 or the entry disappears. For example, with an interval of 1 and an amount of
        /// 5, a value of 12 becomes 7, then 2, then 0 after three seconds, because the last step is
        /// clamped.
        /// </summary>
        private IEnumerator CooldownExposure(uint playerID) {
            WaitForSeconds interval = new WaitForSeconds(exposureData.CooldownInterval);
            yield return interval;

            while (exposure.ContainsKey(playerID) && exposure[playerID].exposure > 0) {
                // The negative change means ServerHandleExposureChange does not restart this
                // coroutine, because its handle is still set. The steps pass through the increment
                // rules, so they have no effect while the player is exposed, or disguised when
                // changes are blocked, but the loop keeps waiting.
                ServerIncrementExposure(playerID, -exposureData.CooldownAmount, EnvironmentEventType.TOTAL);
                yield return interval;
            }

            //This coroutine has cooled down exposure completely, so set current coroutine to null so it doesn't cause any "restarts"
            if (exposure.ContainsKey(playerID)) {
                // Only cleared if the entry still exists. A removed entry was handled by
                // StopPlayerCoroutines.
                exposure[playerID].cooldownExposureCR = null;
            }
        }

        /// <summary>
        /// Useful only on the server, where the dictionary is filled. Unknown IDs, and any call on
        /// a client, log an error and return 0.
        /// </summary>
        public float GetExposure(uint playerID) {
            if (exposure.ContainsKey(playerID)) {
                return exposure[playerID].exposure;
            }
            Debug.LogErrorFormat("ExposureManager::GetExposure - id {0} not found.", playerID);
            return 0;
        }
    }
}
