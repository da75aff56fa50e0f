// Stand-in for the Unity engine's UNet NetworkClient and ClientScene: clients that connect to the server of this process over the in-process loopback, ready up, add players and handle spawns, RPCs and SyncList changes, so the game's scripts run outside the engine.
// In one process a client's "copy" of a spawned object is the server's own object (as on a host): isServer and isClient are both
// true on it, object broadcasts (Rpc, SyncList, SyncVar updates) run once per object, and only the primary client (the host's
// local client, else the first client that readies) keeps ClientScene's state (localPlayers, objects, isLocalPlayer).
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        enum ConnectState { None, Connecting, Connected, Disconnected, Failed }

        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        static bool s_IsActive;

        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection m_Connection;
        ConnectState m_AsyncConnect = ConnectState.None;
        string m_ServerIp = string.Empty;
        int m_ServerPort;
        int m_HostPort;
        HostTopology m_HostTopology;
        internal readonly HashSet<NetworkInstanceId> m_Known = new HashSet<NetworkInstanceId>();
        internal bool m_IsLocalClient;

        public static bool active => s_IsActive;

        public NetworkClient()
        {
            Loopback.Hook();
            s_Clients.Add(this);
            s_IsActive = true;
        }

        public NetworkConnection connection => m_Connection;
        public int hostPort { get => m_HostPort; set => m_HostPort = value; }
        public bool isConnected => m_AsyncConnect == ConnectState.Connected;

        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            m_HostTopology = new HostTopology(config, maxConnections);
            return true;
        }

        // Connects to the server of this process listening on serverPort; nobody there means a Disconnect on the next frame.
        public void Connect(string serverIp, int serverPort)
        {
            if (string.IsNullOrEmpty(serverIp))
            {
                if (LogFilter.logError) Debug.LogError("Empty string for ip address");
                return;
            }
            m_ServerIp = serverIp == "localhost" ? "127.0.0.1" : serverIp;
            m_ServerPort = serverPort;
            PrepareForConnect();
            var conn = m_Connection;
            conn.address = m_ServerIp;
            Loopback.Post(() =>
            {
                if (m_Connection != conn || m_AsyncConnect != ConnectState.Connecting) return;
                if (NetworkServer.Accept(conn, serverPort))
                {
                    m_AsyncConnect = ConnectState.Connected;
                    conn.lastMessageTime = Time.time;
                    conn.InvokeHandlerNoData(MsgType.Connect);
                }
                else
                {
                    if (LogFilter.logDebug) Debug.Log("NetworkClient: no server listens on port " + serverPort + " in this process");
                    OnTransportDisconnect(NetworkError.Timeout);
                }
            });
        }

        /// <summary>
        /// latency and packetLoss are ignored; Unity simulates them on the connection.
        /// </summary>
        public void ConnectWithSimulator(string serverIp, int serverPort, int latency, float packetLoss) => Connect(serverIp, serverPort);

        public void Connect(Match.MatchInfo matchInfo)
        {
            if (matchInfo != null && !matchInfo.usingRelay) { Connect(matchInfo.address, matchInfo.port); return; }
            PrepareForConnect();
            var conn = m_Connection;
            if (LogFilter.logError) Debug.LogError("NetworkClient: the relay service can't be reached (no network here).");
            Loopback.Post(() => { if (m_Connection == conn) OnTransportDisconnect(NetworkError.Timeout); });
        }


        void PrepareForConnect()
        {
            RegisterSystemHandlers(false);
            m_AsyncConnect = ConnectState.Connecting;
            m_Connection = new NetworkConnection { m_Client = this };
            m_Connection.SetHandlers(m_Handlers);
            m_Known.Clear();
        }

        // The host's own client, linked straight to the server of this process.
        internal void ConnectLocalServer()
        {
            m_IsLocalClient = true;
            m_Connection = new NetworkConnection { m_Client = this };
            m_Connection.SetHandlers(m_Handlers);
            RegisterSystemHandlers(true);
            NetworkServer.AddLocalClient(m_Connection);
            m_AsyncConnect = ConnectState.Connected;
            m_ServerIp = "localServer";
            var serverEnd = m_Connection.m_Peer;
            var conn = m_Connection;
            serverEnd.InvokeHandlerNoData(MsgType.Connect);
            Loopback.Post(() =>
            {
                if (m_Connection != conn || !conn.m_Connected) return;
                conn.lastMessageTime = Time.time;
                conn.InvokeHandlerNoData(MsgType.Connect);
            });
        }

        // The server closed the link (or nobody answered).
        internal void OnTransportDisconnect(NetworkError error)
        {
            var conn = m_Connection;
            if (conn == null) return;
            m_AsyncConnect = ConnectState.Disconnected;
            conn.m_Connected = false;
            conn.lastError = error;
            ClientScene.HandleClientDisconnect(conn);
            conn.InvokeHandlerNoData(MsgType.Disconnect);
        }

        // This client's end was closed with NetworkConnection.Disconnect.
        internal void CloseFromClient()
        {
            var conn = m_Connection;
            if (conn == null) return;
            m_AsyncConnect = ConnectState.Disconnected;
            conn.m_Connected = false;
            var serverEnd = conn.m_Peer;
            if (serverEnd != null && serverEnd.m_Connected) Loopback.Post(() => NetworkServer.HandleDisconnect(serverEnd));
        }

        public virtual void Disconnect()
        {
            m_AsyncConnect = ConnectState.Disconnected;
            var conn = m_Connection;
            ClientScene.HandleClientDisconnect(conn);
            if (conn == null) return;
            if (m_IsLocalClient)
            {
                conn.m_Connected = false;
                NetworkServer.RemoveLocalClient();
            }
            else if (conn.m_Connected) CloseFromClient();
            conn.Dispose();
            m_Connection = null;
        }

        public bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (m_Connection == null)
            {
                if (LogFilter.logError) Debug.LogError("NetworkClient SendByChannel with no connection");
                return false;
            }
            if (m_AsyncConnect != ConnectState.Connected)
            {
                if (LogFilter.logError) Debug.LogError("NetworkClient SendByChannel when not connected to a server");
                return false;
            }
            return m_Connection.SendByChannel(msgType, msg, channelId);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (msgType <= MsgType.InternalHighest)
            {
                if (LogFilter.logError) Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
                return;
            }
            m_Handlers[msgType] = handler;
        }
        public void UnregisterHandler(short msgType) { m_Handlers.Remove(msgType); }

        internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

        /// <summary>
        /// Always 0, with nothing to measure; Unity reports the round-trip time in milliseconds.
        /// </summary>
        public int GetRTT() => 0;

        public void Shutdown()
        {
            s_Clients.Remove(this);
            if (ClientScene.s_Primary == this) ClientScene.s_Primary = null;
            if (s_Clients.Count == 0) s_IsActive = false;
        }

        public static void ShutdownAll()
        {
            foreach (var c in s_Clients.ToArray())
            {
                if (c.m_Connection != null) c.Disconnect();
                c.Shutdown();
            }
            s_Clients.Clear();
            s_IsActive = false;
            ClientScene.Shutdown();
        }

        void RegisterSystemHandlers(bool localClient) => ClientScene.RegisterSystemHandlers(this, localClient);
    }

    public class ClientScene
    {
        ClientScene() { }

        static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
        static NetworkConnection s_ReadyConnection;
        static bool s_IsReady;
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static readonly Dictionary<NetworkHash128, GameObject> s_GuidToPrefab = new Dictionary<NetworkHash128, GameObject>();
        static readonly Dictionary<NetworkHash128, SpawnDelegate> s_SpawnHandlers = new Dictionary<NetworkHash128, SpawnDelegate>();
        static readonly Dictionary<NetworkHash128, UnSpawnDelegate> s_UnspawnHandlers = new Dictionary<NetworkHash128, UnSpawnDelegate>();
        internal static NetworkClient s_Primary;

        public const int ReconnectIdInvalid = -1;

        public static List<PlayerController> localPlayers => s_LocalPlayers;
        public static NetworkConnection readyConnection => s_ReadyConnection;
        public static int reconnectId { get; private set; } = ReconnectIdInvalid;

        /// <summary>
        /// peers is dropped; Unity keeps the peer list along with the reconnect id.
        /// </summary>
        public static void SetReconnectId(int newReconnectId, PeerInfoMessage[] peers) { reconnectId = newReconnectId; }

        static bool IsPrimary(NetworkConnection conn)
        {
            if (conn == null) return true;
            var c = conn.m_Client;
            if (c == null) return s_Primary == null;
            if (s_Primary == null) s_Primary = c;
            return s_Primary == c;
        }

        internal static bool IsPrimary(NetworkClient c) => c != null && s_Primary == c;

        public static NetworkClient ConnectLocalServer()
        {
            var client = new NetworkClient();
            client.ConnectLocalServer();
            s_Primary = client;
            return client;
        }

        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null)
            {
                if (LogFilter.logError) Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            bool primary = IsPrimary(conn);
            if (primary && s_IsReady)
            {
                if (LogFilter.logError) Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            conn.Send(MsgType.Ready, new ReadyMessage());
            conn.isReady = true;
            if (primary)
            {
                s_IsReady = true;
                s_ReadyConnection = conn;
            }
            return true;
        }

        public static bool AddPlayer(short playerControllerId) => AddPlayer(null, playerControllerId, null);

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            if (playerControllerId < 0)
            {
                if (LogFilter.logError) Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
                return false;
            }
            if (playerControllerId > PlayerController.MaxPlayersPerClient)
            {
                if (LogFilter.logError) Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is too high, max is " + PlayerController.MaxPlayersPerClient);
                return false;
            }
            NetworkConnection conn;
            if (IsPrimary(readyConn))
            {
                while (playerControllerId >= s_LocalPlayers.Count) s_LocalPlayers.Add(new PlayerController());
                if (readyConn == null)
                {
                    if (!s_IsReady || s_ReadyConnection == null)
                    {
                        if (LogFilter.logError) Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                        return false;
                    }
                }
                else
                {
                    s_IsReady = true;
                    s_ReadyConnection = readyConn;
                }
                if (s_ReadyConnection.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
                {
                    if (LogFilter.logError) Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                    return false;
                }
                conn = s_ReadyConnection;
            }
            else conn = readyConn;
            var msg = new AddPlayerMessage { playerControllerId = playerControllerId };
            if (extraMessage != null)
            {
                var w = new NetworkWriter();
                extraMessage.Serialize(w);
                msg.msgData = w.ToArray();
                msg.msgSize = msg.msgData.Length;
            }
            conn.Send(MsgType.AddPlayer, msg);
            return true;
        }

        public static bool RemovePlayer(short playerControllerId)
        {
            if (s_ReadyConnection != null && s_ReadyConnection.GetPlayerController(playerControllerId, out var pc))
            {
                s_ReadyConnection.Send(MsgType.RemovePlayer, new RemovePlayerMessage { playerControllerId = playerControllerId });
                s_ReadyConnection.RemovePlayerController(playerControllerId);
                if (playerControllerId < s_LocalPlayers.Count) s_LocalPlayers[playerControllerId] = new PlayerController();
                // the object is the server's own in this process: the server destroys it
                if (pc.gameObject != null && (pc.unetView == null || !pc.unetView.isServer)) Object.Destroy(pc.gameObject);
                return true;
            }
            if (LogFilter.logError) Debug.LogError("Failed to find player ID " + playerControllerId);
            return false;
        }

        internal static void InternalAddPlayer(NetworkIdentity view, short playerControllerId, NetworkConnection clientEnd)
        {
            while (playerControllerId >= s_LocalPlayers.Count) s_LocalPlayers.Add(new PlayerController());
            var pc = new PlayerController { gameObject = view.gameObject, playerControllerId = playerControllerId, unetView = view };
            s_LocalPlayers[playerControllerId] = pc;
            (clientEnd ?? s_ReadyConnection)?.SetPlayerController(pc);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            if (s_Objects.TryGetValue(netId, out var uv) && uv != null) return uv.gameObject;
            return null;
        }

        internal static void SetLocalObject(NetworkInstanceId netId, NetworkIdentity uv)
        {
            if (uv == null) s_Objects.Remove(netId);
            else s_Objects[netId] = uv;
        }

        internal static void ForgetObject(NetworkIdentity uv)
        {
            if (!uv.netId.IsEmpty() && s_Objects.TryGetValue(uv.netId, out var found) && found == uv) s_Objects.Remove(uv.netId);
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (conn != null && s_ReadyConnection == conn && s_IsReady)
            {
                s_IsReady = false;
                s_ReadyConnection = null;
            }
        }

        internal static void SetNotReady()
        {
            s_IsReady = false;
        }

        internal static void Shutdown()
        {
            s_Objects.Clear();
            s_LocalPlayers.Clear();
            s_ReadyConnection = null;
            s_IsReady = false;
            s_Primary = null;
            reconnectId = ReconnectIdInvalid;
        }

        public static void DestroyAllClientObjects()
        {
            foreach (var uv in new List<NetworkIdentity>(s_Objects.Values))
            {
                // Objects the server of this process holds are skipped and stay in play; Unity
                // destroys, resets or unspawns every object in the client's list.
                if (uv == null || uv.gameObject == null || uv.isServer) continue;
                if (s_UnspawnHandlers.TryGetValue(uv.assetId, out var unspawn) && unspawn != null) { unspawn(uv.gameObject); continue; }
                if (uv.sceneId.IsEmpty()) Object.Destroy(uv.gameObject);
                else
                {
                    uv.MarkForReset();
                    uv.gameObject.SetActive(false);
                }
            }
            s_Objects.Clear();
        }

        // ---- prefabs and spawn handlers ----
        public static void RegisterPrefab(GameObject prefab)
        {
            var uv = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                if (LogFilter.logError) Debug.LogError("Could not register '" + (prefab == null ? "null" : prefab.name) + "' since it contains no NetworkIdentity component");
                return;
            }
            s_GuidToPrefab[uv.assetId] = prefab;
        }

        public static void ClearSpawners()
        {
            s_GuidToPrefab.Clear();
            s_SpawnHandlers.Clear();
            s_UnspawnHandlers.Clear();
        }

        // ---- message handlers of a client ----
        internal static void RegisterSystemHandlers(NetworkClient client, bool localClient)
        {
            if (localClient)
            {
                client.RegisterHandlerSafe(MsgType.ObjectDestroy, m => SetLocalObject(m.ReadMessage<ObjectDestroyMessage>().netId, null));
                client.RegisterHandlerSafe(MsgType.ObjectHide, m =>
                {
                    if (s_Objects.TryGetValue(m.ReadMessage<ObjectDestroyMessage>().netId, out var uv) && uv != null) uv.OnSetLocalVisibility(false);
                });
                NetworkMessageDelegate show = m =>
                {
                    if (s_Objects.TryGetValue(m.ReadMessage<SpawnMessage>().netId, out var uv) && uv != null) uv.OnSetLocalVisibility(true);
                };
                client.RegisterHandlerSafe(MsgType.ObjectSpawn, show);
                client.RegisterHandlerSafe(MsgType.ObjectSpawnScene, show);
                client.RegisterHandlerSafe(MsgType.LocalClientAuthority, m => OnClientAuthority(client, m));
                // the host's client shares the server's objects: their values and lists are already here
                client.RegisterHandlerSafe(MsgType.UpdateVars, m => TakeBroadcast(m, false));
                client.RegisterHandlerSafe(MsgType.SyncList, m => TakeBroadcast(m, false));
                client.RegisterHandlerSafe(MsgType.SpawnFinished, m => { });
            }
            else
            {
                client.RegisterHandlerSafe(MsgType.ObjectSpawn, m => OnObjectSpawn(client, m));
                client.RegisterHandlerSafe(MsgType.ObjectSpawnScene, m => OnObjectSpawn(client, m));
                client.RegisterHandlerSafe(MsgType.SpawnFinished, m => { });
                client.RegisterHandlerSafe(MsgType.ObjectDestroy, m => OnObjectDestroy(client, m));
                // Only forgotten by this client, since the object is the server's own; Unity's
                // client treats ObjectHide as a destroy of its copy.
                client.RegisterHandlerSafe(MsgType.ObjectHide, m => client.m_Known.Remove(m.ReadMessage<ObjectDestroyMessage>().netId));
                client.RegisterHandlerSafe(MsgType.UpdateVars, m => OnUpdateVars(client, m));
                client.RegisterHandlerSafe(MsgType.Owner, m => OnOwner(client, m));
                client.RegisterHandlerSafe(MsgType.SyncList, m => OnSyncList(client, m));
                client.RegisterHandlerSafe(MsgType.LocalClientAuthority, m => OnClientAuthority(client, m));
            }
            client.RegisterHandlerSafe(MsgType.Rpc, m => OnRpc(client, m));
            // SyncEvents are dropped; Unity calls the event's registered handler on the target
            // object.
            client.RegisterHandlerSafe(MsgType.SyncEvent, m => { });
            client.RegisterHandlerSafe(MsgType.NotReady, m => { if (IsPrimary(client)) SetNotReady(); if (m.conn != null) m.conn.isReady = false; });
            client.RegisterHandlerSafe(MsgType.Scene, m => { });
        }

        // The object a client of this process means by a net id: the one the server of this process spawned.
        static NetworkIdentity Find(NetworkClient client, NetworkInstanceId netId)
        {
            if (IsPrimary(client) && s_Objects.TryGetValue(netId, out var uv) && uv != null) return uv;
            if (NetworkServer.s_Objects.TryGetValue(netId, out uv) && uv != null) return uv;
            return null;
        }

        // Object broadcasts run once per shared object: the first client of this process to get one applies it.
        static bool TakeBroadcast(NetworkMessage m, bool canApply) => NetworkServer.TakeBroadcast(m.serial, canApply);

        static void OnObjectSpawn(NetworkClient client, NetworkMessage m)
        {
            var msg = m.ReadMessage<SpawnMessage>();
            var uv = Find(client, msg.netId);
            if (uv == null)
            {
                if (LogFilter.logWarn) Debug.LogWarning("Spawn: no object with netId " + msg.netId + " is served in this process");
                return;
            }
            client.m_Known.Add(msg.netId);
            if (IsPrimary(client) && !uv.m_IsClient)
            {
                SetLocalObject(msg.netId, uv);
                uv.SetConnectionToServer(m.conn);
                uv.OnStartClient();
            }
        }

        static void OnObjectDestroy(NetworkClient client, NetworkMessage m)
        {
            var netId = m.ReadMessage<ObjectDestroyMessage>().netId;
            client.m_Known.Remove(netId);
            // The object itself is left to the server; Unity's client destroys its copy or calls
            // the unspawn handler.
            if (IsPrimary(client)) SetLocalObject(netId, null);
        }

        static void OnOwner(NetworkClient client, NetworkMessage m)
        {
            var msg = m.ReadMessage<OwnerMessage>();
            var uv = Find(client, msg.netId);
            if (uv == null)
            {
                if (LogFilter.logWarn) Debug.LogWarning("Owner message for unknown netId " + msg.netId);
                return;
            }
            if (IsPrimary(client))
            {
                uv.SetConnectionToServer(m.conn);
                uv.SetLocalPlayer(msg.playerControllerId);
                InternalAddPlayer(uv, msg.playerControllerId, m.conn);
            }
            else m.conn.SetPlayerController(new PlayerController(uv.gameObject, msg.playerControllerId));
        }

        static void OnUpdateVars(NetworkClient client, NetworkMessage m)
        {
            var uv = Find(client, m.reader.ReadNetworkId());
            if (!TakeBroadcast(m, uv != null && IsPrimary(client))) return;
            uv.OnUpdateVars(m.reader, false);
        }

        static void OnSyncList(NetworkClient client, NetworkMessage m)
        {
            var uv = Find(client, m.reader.ReadNetworkId());
            int cmdHash = (int)m.reader.ReadPackedUInt32();
            if (!TakeBroadcast(m, uv != null && IsPrimary(client))) return;
            uv.HandleRemoteCall(cmdHash, m.reader, "SyncList");
        }

        static void OnRpc(NetworkClient client, NetworkMessage m)
        {
            int cmdHash = (int)m.reader.ReadPackedUInt32();
            var netId = m.reader.ReadNetworkId();
            var uv = Find(client, netId);
            if (!TakeBroadcast(m, uv != null))
            {
                if (uv == null && LogFilter.logWarn) Debug.LogWarning("Could not find target object with netId:" + netId + " for RPC call " + NetworkBehaviour.GetCmdHashHandlerName(cmdHash));
                return;
            }
            uv.HandleRemoteCall(cmdHash, m.reader, "ClientRpc");
        }

        static void OnClientAuthority(NetworkClient client, NetworkMessage m)
        {
            var msg = m.ReadMessage<ClientAuthorityMessage>();
            if (!IsPrimary(client)) return;
            if (s_Objects.TryGetValue(msg.netId, out var uv) && uv != null && uv.isClient) uv.ForceAuthority(msg.authority);
        }
    }
}
