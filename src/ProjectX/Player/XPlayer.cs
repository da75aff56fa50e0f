/*
 * Networked player actor built on Unity's UNET high-level API, wiring per-GameObject game events
 * to visibility, respawn and level-start handling. Awake subscribes five handlers on this
 * GameObject, and both OnDestroy and the server-side Remove unsubscribe the same five. Start
 * registers the player with the PlayerManager singleton by netId, and destruction, network
 * destruction and Remove take it out again. Level start travels from the local player's
 * OnPlayerStartLevel through CallCmdStartGame to CmdStartGame on the server, which raises
 * ServerStartLevel with the player ID. Ability achievements go the other way through
 * CallRpcAbilityAchievement to RpcAbilityAchievement on clients, and the static constructor
 * registers both message keys so incoming messages reach the Invoke methods.
 */
namespace ProjectX.Player
{
    using ProjectX.AI;
    using ProjectX.Abilities;
    using ProjectX.Characters;
    using ProjectX.CoreGameLoop;
    using ProjectX.EventSystem;
    using ProjectX.Networking;
    using SELDELOR.Audio;
    using SELDELOR.Utils;
    using UnityEngine;
    using UnityEngine.Networking;
    using Opsive.ThirdPersonController;
    using BrareBex.Achievements;

    public class XPlayer : XActor
    {
        // The string used when renaming the GameObject
        private string gameObjName = string.Empty;
        /// <summary>
        /// Set only by OnApplicationQuit; Remove reads it to skip the PlayerManager removal while
        /// the application is shutting down.
        /// </summary>
        private bool applicationIsQuitting;
        /// <summary>
        /// Cached in Start, and stays null when the GameObject has no XCharacterMovement component.
        /// </summary>
        private XCharacterMovement characterMovement;

        #region Properties

        /// <summary>
        /// InputAllowed
        /// </summary>
        public bool InputAllowed
        {
            // Looks up the XPlayerInput component on every read, so a player without one reports
            // input as not allowed.
            get
            {
                XPlayerInput playerInput = Utility.GetComponentForType<XPlayerInput>(gameObject);

                if (playerInput != null)
                {
                    return playerInput.InputAllowed;
                }

                return false;
            }
        }

        /// <summary>
        /// The player ID.
        /// </summary>
        public uint PlayerID
        {
            // The UNET network instance id of this object, which is also the key this player is
            // stored under in PlayerManager.
            get
            {
                return netId.Value;
            }
        }

        public override bool IsAlive
        {
            get
            {
                // Delegates to the PlayerKill component on every read; a player without PlayerKill
                // counts as dead.
                PlayerKill playerKill = Utility.GetComponentForType<PlayerKill>(gameObject);

                if (playerKill != null)
                {
                    return playerKill.IsAlive;
                }

                return false;
            }
        }

        /// <summary>
        /// Is the Player valid to send messages to?
        /// </summary>
        public override bool HasValidConnectionToClient
        {
            get
            {
                // AI-controlled players never count as reachable, and a human's connection must
                // still be listed in NetworkServer.connections.
                if (!isAIControlled && connectionToClient != null && NetworkServer.connections.Contains(connectionToClient))
                {
                    if (connectionToClient.isReady)
                    {
                        return true;
                    }
                    else
                    {
                        // A listed but not-ready connection only logs and falls through to false,
                        // so callers skip the message rather than fail.
                        Debug.LogErrorFormat(gameObject, "Non-fatal - XPlayer::HasValidConnectionToClient - Player {0}'s connection was not yet ready for a message.", PlayerID);
                    }
                }

                return false;
            }
        }

        #endregion

        private void Awake()
        {
            // The server starts every player hidden, so OnCharacterCreated on the server disables
            // it until a Show or respawn enables it.
            if (NetworkServer.active)
            {
                Network_isHidden = true;
            }

            // The same five events are unregistered in OnDestroy and in Remove, so an event added
            // here must be added to both lists.
            EventHandler.RegisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Hide), OnHide);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Show), OnShow);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.PlayerStartLevel), OnPlayerStartLevel);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            EventHandler.UnregisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Hide), OnHide);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Show), OnShow);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.PlayerStartLevel), OnPlayerStartLevel);

            if (Singleton<PlayerManager>.Instance != null)
            {
                // Passes false here and in OnNetworkDestroy, while the server-side Remove passes
                // true.
                Singleton<PlayerManager>.Instance.RemovePlayer(netId, false);
            }
        }

        #region .NET Version
        // UNET Version

        /// <summary>
        /// OnStartClient
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();
        }

        /// <summary>
        /// OnStartServer
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            // Human players start frozen on the server; OnRespawn is where PlayerManager is asked
            // to unfreeze them. AI players are never frozen here.
            if (Singleton<PlayerManager>.Instance != null && !IsAIControlled)
            {
                Singleton<PlayerManager>.Instance.FreezePlayer(this);
            }
        }

        /// <summary>
        /// Start
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // The spawn transform becomes the movement component's start position and rotation.
            characterMovement = Utility.GetComponentForType<XCharacterMovement>(gameObject);

            if (characterMovement != null)
            {
                characterMovement.SetStartPosition(transform.position);
                characterMovement.SetStartRotation(transform.rotation);
            }

            // We do it here, because the NetID is set at this point
            if (Singleton<PlayerManager>.Instance != null)
            {
                // Paired with the RemovePlayer calls in OnDestroy, OnNetworkDestroy and Remove.
                Singleton<PlayerManager>.Instance.AddPlayer(netId, this);
            }
        }

        /// <summary>
        /// OnNetworkDestroy
        /// </summary>
        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();

            if (Singleton<PlayerManager>.Instance != null)
            {
                Singleton<PlayerManager>.Instance.RemovePlayer(netId, false);
            }
        }

        /// <summary>
        /// OnApplicationQuit
        /// </summary>
        protected internal void OnApplicationQuit()
        {
            // Unity calls this on shutdown; the flag only affects what Remove does afterwards.
            applicationIsQuitting = true;
        }

        #endregion

        protected override void SetUpGameObjectName()
        {
            // The original object name is captured once, so calling this again rebuilds the label
            // instead of stacking prefixes. For example, a local player with ID 5 named
            // "XPlayer(Clone)" becomes "[Local] [5] XPlayer(Clone)", and a second call gives the
            // same result.
            if (string.IsNullOrEmpty(gameObjName))
            {
                gameObjName = name;
            }

            string who;

            if (isLocalPlayer)
            {
                who = "Local";
            }
            else
            {
                who = "Remote";
            }

            gameObject.name = string.Format("[{0}] [{1}] {2}", who, PlayerID, gameObjName);
        }

        // Remove any components which belong only on the server
        protected override void RemoveServerOnlyComponents()
        {
            // Call the Base Version
            base.RemoveServerOnlyComponents();

            // Unity's component bool conversion treats a missing component as false, so clients
            // without CharacterSenses skip the Destroy.
            CharacterSenses characterSenses = GetComponent<CharacterSenses>();

            if (characterSenses)
            {
                Destroy(characterSenses);
            }
        }

        #region .NET version
        // .NET Library version

        [Server]
        public void Remove()
        {
            // If the server is not quitting and the network is still active...
            if (!applicationIsQuitting && UNetManager.Instance != null && UNetManager.Instance.isNetworkActive)
            {
                // Unlike OnDestroy and OnNetworkDestroy, this path passes true to RemovePlayer.
                if (Singleton<PlayerManager>.Instance != null)
                {
                    Singleton<PlayerManager>.Instance.RemovePlayer(netId, true);
                }
            }

            // Handlers are unregistered even when the PlayerManager removal above was skipped
            // during shutdown.
            EventHandler.UnregisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Hide), OnHide);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Show), OnShow);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.PlayerStartLevel), OnPlayerStartLevel);
        }

        #endregion

        protected override void Enable(bool bEnable)
        {
            if (debug)
            {
                // Every visibility change made by the handlers below goes through this override,
                // so this log records all of them when debug is on.
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Enable set : {0}", bEnable));
            }

            base.Enable(bEnable);
        }

        // Check if the Character is now Visible
        private void OnCharacterCreated(bool bChange, bool forceShow)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.NetLog(this, string.Format("OnCharacterCreated - Force Show: {0}", forceShow));
            }

            // On the server only a hidden player is acted on, and it is disabled; a visible one is
            // left as it is.
            if (isServer)
            {
                if (IsHidden)
                {
                    // Force deactivate for visibility
                    Enable(false);
                }
            }
            // Otherwise, it is the Client
            else
            {
                // On clients forceShow wins, and otherwise the base class decides visibility from
                // the hidden state through SetClientEnabledForHidden.
                if (forceShow)
                {
                    // If we need to force it visible, do so
                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.NetLog(this, "OnCharacterCreated - Client Force Show");
                    }

                    Enable(true);
                }
                else
                {
                    // Otherwise, set the visibility based on configuration
                    SetClientEnabledForHidden();
                }
            }
        }

        private void OnRespawn()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "OnRespawn");
            }

            // Make sure we're visible
            Enable(true);

            // Only the owning client resets its camera, and only when the EndGameManager exists
            // and is not showing the winner, so the end-game view is not pulled back to the
            // player.
            if (isLocalPlayer)
            {
                XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(gameObject);

                if (playerCamera != null)
                {
                    if (Singleton<EndGameManager>.Instance != null)
                    {
                        if (Singleton<EndGameManager>.Instance.IsWinnerShown == false)
                        {
                            playerCamera.ResetTarget();
                        }
                    }
                }
            }

            // Make server-side changes
            if (isServer)
            {
                // Undoes the freeze applied to human players in OnStartServer.
                if (Singleton<PlayerManager>.Instance != null && !IsAIControlled)
                {
                    // After respawn, unfreeze if the player should be unfrozen
                    Singleton<PlayerManager>.Instance.UnFreezePlayer(this);
                }
            }
        }

        private void OnHide()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "OnHide");
            }

            // XNPCRagdoll raises this Hide event on its source character once its setup finishes,
            // so the character disappears while the ragdoll stays.
            Enable(false);
        }

        private void OnShow()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "OnShow");
            }

            // Mirrors OnHide; OnRespawn also enables the player directly.
            Enable(true);
        }

        private void OnPlayerStartLevel()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "OnPlayerStartLevel");
            }

            // Only the owning client tells the server it has started and switches from menu music
            // to in-game music.
            if (isLocalPlayer)
            {
                if (debug)
                {
                    SELDELOR.Utils.DebugLog.Log(this, "OnPlayerStartLevel - Sending to Server");
                }

                // On a host the wrapper calls CmdStartGame directly; on a pure client it sends a
                // network command.
                CallCmdStartGame();

                Singleton<AudioMusicManager>.Instance.StopMenuMusic();
                Singleton<AudioMusicManager>.Instance.PlayInGameMusic();
            }
        }

        #region .NET Version

        #region Commands

        [Command]
        private void CmdStartGame()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "CmdStartGame");
            }

            // Raised without a GameObject target, so any global listener for ServerStartLevel
            // receives the starting player's ID.
            EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.ServerStartLevel), PlayerID);
        }

        #endregion

        #endregion

        internal override XActorTypes GetActorType()
        {
            return XActorTypes.Player;
        }

        #region .NET Version

        #region ClientRPC

        [ClientRpc]
        public void RpcAbilityAchievement(LoadoutAbilityType ability)
        {
            // An RPC runs on every client's copy of this player, so only the owning client records
            // the statistic.
            if (isLocalPlayer)
            {
                AbilityAchievement(ability);
            }
        }

        public void AbilityAchievement(LoadoutAbilityType ability)
        {
            if (isLocalPlayer)
            {
                // Each listed ability adds 1 to its own statistic (Shield counts toward
                // ability_counter); any other ability value changes nothing.
                switch (ability)
                {
                    case LoadoutAbilityType.Disguise:
                        Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.ability_disguise_used, 1, false);
                        break;

                    case LoadoutAbilityType.Flash:
                        Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.ability_flash, 1, false);
                        break;

                    case LoadoutAbilityType.Humiliate:
                        Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.ability_humiliate, 1, false);
                        break;

                    case LoadoutAbilityType.Reveal:
                        Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.ability_reveal, 1, false);
                        break;

                    case LoadoutAbilityType.Shield:
                        Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.ability_counter, 1, false);
                        break;
                }
            }
        }

        #endregion

        #region UNET

        // .NET/UNET Mixing, until such time as everything written is ported

        #region UNet Serialization
        #pragma warning disable 618

        // UNET
        private void UNetVersion()
        {
        }

        // Serialization is needed by networking. This serializes the states SyncVars

        // .NET/UNET Version
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // No fields are added beyond the base class state, so the result is passed through
            // unchanged.
            bool result = base.OnSerialize(writer, forceAll);

            return result;
        }

        // De-Serializes. This deserializes the states SyncVars

        // .NET/UNET Version
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #pragma warning restore 618
        #endregion

        #region UNET InvokeRPC

        // .NET/UNET Version
        static protected void InvokeCmdCmdStartGame(NetworkBehaviour obj, NetworkReader reader)
        {
            // CmdStartGame takes no arguments, so the reader is left unread.
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdStartGame called on client.");
                return;
            }
            ((XPlayer)obj).CmdStartGame();
        }

        static protected void InvokeRpcRpcAbilityAchievement(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAbilityAchievement called on server.");
                return;
            }
            ((XPlayer)obj).RpcAbilityAchievement((LoadoutAbilityType)reader.ReadInt32());
        }
        #endregion
        #region UNET Call Commands

        // .NET/UNET Version

        // A function containing [Command] in front, which is called by the host to perform an action server-side, needs a C-Sharp wrapper

        public void CallCmdStartGame()
        {
            // Must be called where a client is active; on a host it short-circuits to the server
            // method with no network message.
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdStartGame called on server.");
                return;
            }

            if (base.isServer)
            {
                CmdStartGame();
                return;
            }

            NetworkWriter writer = new NetworkWriter();

            // Message layout is a short 0, the Command message type, the packed command key and
            // the target netId; the server finds the handler by the key registered in the static
            // constructor.
            writer.Write((short)0);
            writer.Write((short)MsgType.Command);
            writer.WritePackedUInt32((uint)kCmdCmdStartGame);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(writer, 0, "CmdStartGame");
        }
        #endregion
        #region UNET CallRPC

        // A function marked [ClientRpc] requires a C-Sharp wrapper which is sent to the client(s) from the server

        public void CallRpcAbilityAchievement(LoadoutAbilityType ability)
        {
            // Only the server may send the RPC; a client call logs an error and sends nothing.
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAbilityAchievement called on client.");
                return;
            }

            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            // Same layout as the command message, with the Rpc message type and RPC key, followed
            // by the ability as an int.
            writer.Write((short)MsgType.Rpc);
            writer.WritePackedUInt32((uint)kRpcRpcAbilityAchievement);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write((int)ability);
            SendRPCInternal(writer, 0, "RpcAbilityAchievement");
        }
        #endregion
        #region UNET Register Commands/RPC's
        ////////////////////////////////////// Register Commands/RPC's /////////////////////////////


        static int kCmdCmdStartGame = 596534747;
        /// <summary>
        /// Sender and receiver look up the same key, so both of these values must stay identical
        /// wherever XPlayer runs.
        /// </summary>
        static int kRpcRpcAbilityAchievement = 1763278708;

        /// <summary>
        /// Runs once before XPlayer is first used, so incoming commands and RPCs can be routed to
        /// the static Invoke methods by key.
        /// </summary>
        static XPlayer()
        {
            // Register the command delegates
            NetworkBehaviour.RegisterCommandDelegate(typeof(XPlayer), kCmdCmdStartGame, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStartGame));
            // Register the RPC delegates
            NetworkBehaviour.RegisterRpcDelegate(typeof(XPlayer), kRpcRpcAbilityAchievement, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAbilityAchievement));
            // Register the behaviour
            NetworkCRC.RegisterBehaviour("XPlayer", 0);
        }

        #endregion

        #endregion

        #endregion
    }
}
