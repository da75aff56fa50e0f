// Stand-in for the Unity engine's UNet NetworkDiscovery (LAN broadcasts, here heard by the listeners of this process) and NetworkMigrationManager (peer lists and choice of a new host), so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public struct NetworkBroadcastResult
    {
        public string serverAddress;
        public byte[] broadcastData;
    }

    [DisallowMultipleComponent]
    [AddComponentMenu("Network/NetworkDiscovery")]
    public class NetworkDiscovery : MonoBehaviour
    {
        const int k_MaxBroadcastMsgSize = 1024;
        const string k_LocalAddress = "::ffff:127.0.0.1";

        internal static readonly List<NetworkDiscovery> s_Running = new List<NetworkDiscovery>();

        [SerializeField] int m_BroadcastPort = 47777;
        [SerializeField] int m_BroadcastKey = 2222;
        [SerializeField] int m_BroadcastVersion = 1;
        [SerializeField] int m_BroadcastSubVersion = 1;
        [SerializeField] int m_BroadcastInterval = 1000;
        [SerializeField] bool m_UseNetworkManager;
        [SerializeField] string m_BroadcastData = "HELLO";

        int m_HostId = -1;
        bool m_Running, m_IsServer, m_IsClient;
        byte[] m_MsgOut;
        float m_NextSend;
        Dictionary<string, NetworkBroadcastResult> m_BroadcastsReceived;
        static int s_NextHostId = 1;

        public string broadcastData { get => m_BroadcastData; set => m_BroadcastData = value; }
        public bool running { get => m_Running; set => m_Running = value; }
        public bool isServer { get => m_IsServer; set => m_IsServer = value; }
        public bool isClient { get => m_IsClient; set => m_IsClient = value; }
        public Dictionary<string, NetworkBroadcastResult> broadcastsReceived => m_BroadcastsReceived;

        static byte[] StringToBytes(string str)
        {
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        static string BytesToString(byte[] bytes)
        {
            var chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, chars.Length * sizeof(char));
            return new string(chars);
        }

        public bool Initialize()
        {
            if (m_BroadcastData.Length >= k_MaxBroadcastMsgSize)
            {
                if (LogFilter.logError) Debug.LogError("NetworkDiscovery Initialize - data too large. max is " + k_MaxBroadcastMsgSize);
                return false;
            }
            Loopback.Hook();
            if (m_UseNetworkManager && NetworkManager.singleton != null)
                m_BroadcastData = "NetworkManager:" + NetworkManager.singleton.networkAddress + ":" + NetworkManager.singleton.networkPort;
            if (m_HostId == -1) m_HostId = s_NextHostId++;
            if (m_BroadcastsReceived == null) m_BroadcastsReceived = new Dictionary<string, NetworkBroadcastResult>();
            return true;
        }

        public bool StartAsClient()
        {
            if (m_HostId == -1 || m_Running)
            {
                if (LogFilter.logWarn) Debug.LogWarning(m_Running ? "NetworkDiscovery StartAsClient already started" : "NetworkDiscovery StartAsClient - not initialized");
                return false;
            }
            m_Running = true;
            m_IsClient = true;
            s_Running.Add(this);
            return true;
        }

        public bool StartAsServer()
        {
            if (m_HostId == -1 || m_Running)
            {
                if (LogFilter.logWarn) Debug.LogWarning(m_Running ? "NetworkDiscovery StartAsServer already started" : "NetworkDiscovery StartAsServer - not initialized");
                return false;
            }
            m_MsgOut = StringToBytes(m_BroadcastData ?? string.Empty);
            m_Running = true;
            m_IsServer = true;
            m_NextSend = 0f;
            s_Running.Add(this);
            return true;
        }

        public void StopBroadcast()
        {
            if (!m_Running)
            {
                if (LogFilter.logWarn) Debug.LogWarning("NetworkDiscovery StopBroadcast not started");
                return;
            }
            // The host id is kept here, so StartAsClient or StartAsServer can run again without
            // Initialize. Unity removes the host and sets the id back to -1 here, and it nulls
            // broadcastsReceived instead of clearing it.
            s_Running.Remove(this);
            m_Running = m_IsServer = m_IsClient = false;
            m_BroadcastsReceived?.Clear();
        }

        void OnDestroy()
        {
            s_Running.Remove(this);
            m_Running = false;
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }

        // Every broadcastInterval ms a broadcasting instance reaches the listening instances of this process with the same port, key and version.
        internal static void Tick()
        {
            if (s_Running.Count == 0) return;
            float now = Time.unscaledTime;
            foreach (var server in s_Running.ToArray())
            {
                if (!server.m_IsServer || server == null || now < server.m_NextSend) continue;
                server.m_NextSend = now + server.m_BroadcastInterval / 1000f;
                foreach (var listener in s_Running.ToArray())
                {
                    if (!listener.m_IsClient || listener == null || listener.m_BroadcastPort != server.m_BroadcastPort
                        || listener.m_BroadcastKey != server.m_BroadcastKey || listener.m_BroadcastVersion != server.m_BroadcastVersion
                        || listener.m_BroadcastSubVersion != server.m_BroadcastSubVersion) continue;
                    var bytes = (byte[])server.m_MsgOut.Clone();
                    // Every broadcast is stored under one loopback key, so when several servers
                    // match, each overwrites the others and only the last one is kept. Unity keys
                    // each entry by the sender's own address.
                    listener.m_BroadcastsReceived[k_LocalAddress] = new NetworkBroadcastResult { serverAddress = k_LocalAddress, broadcastData = bytes };
                    // The sender is always reported as the loopback address. Unity reports the
                    // address the broadcast actually came from.
                    try { listener.OnReceivedBroadcast(k_LocalAddress, BytesToString(bytes)); }
                    catch (Exception e) { Debug.LogException(e, listener); }
                }
            }
        }
    }

    [AddComponentMenu("Network/NetworkMigrationManager")]
    public class NetworkMigrationManager : MonoBehaviour
    {
        public enum SceneChangeOption { StayInOnlineScene, SwitchToOfflineScene }

        public struct PendingPlayerInfo
        {
            public NetworkInstanceId netId;
            public short playerControllerId;
            public GameObject obj;
        }

        public struct ConnectionPendingPlayers
        {
            public List<PendingPlayerInfo> players;
        }

        [SerializeField] bool m_HostMigration = true;

        NetworkClient m_Client;
        bool m_WaitingToBecomeNewHost, m_WaitingReconnectToNewHost, m_DisconnectedFromHost, m_HostWasShutdown;
        MatchInfo m_MatchInfo;
        int m_OldServerConnectionId = -1;
        PeerListMessage m_PeerListMessage = new PeerListMessage();
        PeerInfoMessage[] m_Peers;
        readonly Dictionary<int, ConnectionPendingPlayers> m_PendingPlayers = new Dictionary<int, ConnectionPendingPlayers>();

        public PeerInfoMessage[] peers => m_Peers;

        void Start() => Reset(ClientScene.ReconnectIdInvalid);

        public void Reset(int reconnectId)
        {
            m_OldServerConnectionId = -1;
            m_WaitingToBecomeNewHost = false;
            m_WaitingReconnectToNewHost = false;
            m_DisconnectedFromHost = false;
            m_HostWasShutdown = false;
            ClientScene.SetReconnectId(reconnectId, m_Peers);
            if (NetworkManager.singleton != null) NetworkManager.singleton.SetupMigrationManager(this);
        }

        public void Initialize(NetworkClient newClient, MatchInfo newMatchInfo)
        {
            m_Client = newClient;
            m_MatchInfo = newMatchInfo;
            newClient.RegisterHandlerSafe(MsgType.NetworkInfo, OnPeerInfo);
            newClient.RegisterHandlerSafe(MsgType.PeerClientAuthority, OnPeerClientAuthority);
            NetworkIdentity.clientAuthorityCallback = AssignAuthorityCallback;
        }

        void AssignAuthorityCallback(NetworkConnection conn, NetworkIdentity uv, bool authorityState)
        {
            var msg = new PeerAuthorityMessage { connectionId = conn.connectionId, netId = uv.netId, authorityState = authorityState };
            NetworkServer.SendToAll(MsgType.PeerClientAuthority, msg);
        }

        void OnPeerClientAuthority(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<PeerAuthorityMessage>();
            var go = ClientScene.FindLocalObject(msg.netId);
            if (go != null) OnAuthorityUpdated(go, msg.connectionId, msg.authorityState);
        }

        void OnPeerInfo(NetworkMessage netMsg)
        {
            netMsg.ReadMessage(m_PeerListMessage);
            m_Peers = m_PeerListMessage.peers;
            m_OldServerConnectionId = m_PeerListMessage.oldServerConnectionId;
            foreach (var peer in m_Peers)
                if (peer.connectionId == m_OldServerConnectionId) peer.isYou = true;
            OnPeersUpdated(m_PeerListMessage);
        }

        // The server tells every peer who the others are (so that one of them can become the new host).
        public void SendPeerInfo()
        {
            if (!m_HostMigration || !NetworkServer.active) return;
            var list = new List<PeerInfoMessage>();
            foreach (var conn in NetworkServer.connections)
            {
                if (conn == null) continue;
                var info = new PeerInfoMessage
                {
                    connectionId = conn.connectionId,
                    isHost = conn.m_IsLocal,
                    address = conn.m_IsLocal ? "<host>" : conn.address,
                    port = conn.m_IsLocal ? NetworkServer.listenPort : 0,
                };
                var ids = new List<PeerInfoPlayer>();
                foreach (var pc in conn.playerControllers)
                    if (pc != null && pc.unetView != null) ids.Add(new PeerInfoPlayer { netId = pc.unetView.netId, playerControllerId = pc.playerControllerId });
                if (conn.clientOwnedObjects != null)
                    foreach (var netId in conn.clientOwnedObjects) ids.Add(new PeerInfoPlayer { netId = netId, playerControllerId = -1 });
                if (ids.Count > 0) info.playerIds = ids.ToArray();
                list.Add(info);
            }
            var msg = new PeerListMessage { peers = list.ToArray() };
            foreach (var conn in NetworkServer.connections)
            {
                if (conn == null) continue;
                msg.oldServerConnectionId = conn.connectionId;
                conn.Send(MsgType.NetworkInfo, msg);
            }
        }

        public void DisablePlayerObjects()
        {
            if (m_Peers == null) return;
            foreach (var peer in m_Peers)
            {
                if (peer.playerIds == null) continue;
                foreach (var p in peer.playerIds)
                {
                    var go = ClientScene.FindLocalObject(p.netId);
                    if (go == null) continue;
                    var pending = new PendingPlayerInfo { netId = p.netId, playerControllerId = p.playerControllerId, obj = go };
                    if (!m_PendingPlayers.TryGetValue(peer.connectionId, out var players))
                    {
                        players = new ConnectionPendingPlayers { players = new List<PendingPlayerInfo>() };
                        m_PendingPlayers[peer.connectionId] = players;
                    }
                    players.players.Add(pending);
                    go.SetActive(false);
                }
            }
        }

        public bool LostHostOnClient(NetworkConnection conn)
        {
            if (!m_HostMigration) return false;
            m_DisconnectedFromHost = true;
            DisablePlayerObjects();
            if (m_OldServerConnectionId != -1)
            {
                OnClientDisconnectedFromHost(conn, out var sceneOption);
                return sceneOption == SceneChangeOption.StayInOnlineScene;
            }
            return false;
        }

        public void LostHostOnHost()
        {
            OnServerHostShutdown();
            m_HostWasShutdown = true;
        }


        public void ReconnectObjectForConnection(NetworkConnection newConnection, GameObject oldObject, int oldConnectionId)
        {
            var uv = oldObject == null ? null : oldObject.GetComponent<NetworkIdentity>();
            if (uv == null || !NetworkServer.active) return;
            NetworkServer.Spawn(oldObject);
            uv.AssignClientAuthority(newConnection);
        }

        public void ReconnectPlayerForConnection(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId)
        {
            if (oldPlayer == null) return;
            NetworkServer.AddPlayerForConnection(newConnection, oldPlayer, playerControllerId);
        }

        protected virtual void OnClientDisconnectedFromHost(NetworkConnection conn, out SceneChangeOption sceneChange)
        {
            sceneChange = SceneChangeOption.StayInOnlineScene;
        }

        protected virtual void OnServerHostShutdown() { }

        protected virtual void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId)
            => ReconnectPlayerForConnection(newConnection, oldPlayer, oldConnectionId, playerControllerId);

        protected virtual void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId, NetworkReader extraMessageReader)
            => OnServerReconnectPlayer(newConnection, oldPlayer, oldConnectionId, playerControllerId);

        protected virtual void OnServerReconnectObject(NetworkConnection newConnection, GameObject oldObject, int oldConnectionId)
            => ReconnectObjectForConnection(newConnection, oldObject, oldConnectionId);

        protected virtual void OnPeersUpdated(PeerListMessage peers) { }

        protected virtual void OnAuthorityUpdated(GameObject go, int connectionId, bool authorityState) { }

        // The peer with the lowest connection id, other than the old host (connection 0), becomes the new host.
        public virtual bool FindNewHost(out PeerInfoMessage newHostInfo, out bool youAreNewHost)
        {
            newHostInfo = null;
            youAreNewHost = false;
            if (m_Client == null)
            {
                if (LogFilter.logError) Debug.LogError("FindNewHost - old client was null");
                return false;
            }
            if (m_Peers == null)
            {
                if (LogFilter.logError) Debug.LogError("FindNewHost - peers is null");
                return false;
            }
            if (m_OldServerConnectionId == -1)
            {
                if (LogFilter.logError) Debug.LogError("FindNewHost - oldHostConnectionId is invalid");
                return false;
            }
            foreach (var peer in m_Peers)
            {
                if (peer.connectionId == 0 || peer.isHost) continue;
                if (newHostInfo == null || peer.connectionId < newHostInfo.connectionId) newHostInfo = peer;
            }
            if (newHostInfo == null) return false;
            youAreNewHost = newHostInfo.connectionId == m_OldServerConnectionId;
            return true;
        }
    }
}
