// Stand-in for the Unity engine's UNet NetworkManager and NetworkManagerHUD: starts a host, a server or a client over the in-process loopback, changes the network scene and runs the virtual callbacks a game's manager overrides, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    [AddComponentMenu("Network/NetworkManager")]
    public class NetworkManager : MonoBehaviour
    {
        [SerializeField] int m_NetworkPort = 7777;
        [SerializeField] bool m_ServerBindToIP;
        [SerializeField] string m_ServerBindAddress = "";
        [SerializeField] string m_NetworkAddress = "localhost";
        [SerializeField] bool m_DontDestroyOnLoad = true;
        [SerializeField] bool m_RunInBackground = true;
        [SerializeField] bool m_ScriptCRCCheck = true;
        [SerializeField] float m_MaxDelay = 0.01f;
        [SerializeField] LogFilter.FilterLevel m_LogLevel = LogFilter.FilterLevel.Info;
        [SerializeField] GameObject m_PlayerPrefab;
        [SerializeField] bool m_AutoCreatePlayer = true;
        [SerializeField] PlayerSpawnMethod m_PlayerSpawnMethod;
        [SerializeField] string m_OfflineScene = "";
        [SerializeField] string m_OnlineScene = "";
        [SerializeField] List<GameObject> m_SpawnPrefabs = new List<GameObject>();
        [SerializeField] bool m_CustomConfig;
        [SerializeField] int m_MaxConnections = 4;
        [SerializeField] ConnectionConfig m_ConnectionConfig;
        [SerializeField] List<QosType> m_Channels = new List<QosType>();
        [SerializeField] bool m_UseWebSockets;
        [SerializeField] bool m_UseSimulator;
        [SerializeField] int m_SimulatedLatency = 1;
        [SerializeField] float m_PacketLossPercentage;
        [SerializeField] string m_MatchHost = "mm.unet.unity3d.com";
        [SerializeField] int m_MatchPort = 443;
        [SerializeField] public string matchName = "default";
        [SerializeField] public uint matchSize = 4;
        [SerializeField] NetworkMigrationManager m_MigrationManager;

        public bool isNetworkActive;
        public NetworkClient client;
        public MatchInfo matchInfo;
        public NetworkMatch matchMaker;
        public List<MatchInfoSnapshot> matches;

        public static NetworkManager singleton;
        public static string networkSceneName = "";

        static readonly List<Transform> s_StartPositions = new List<Transform>();
        static int s_StartPositionIndex;
        static AsyncOperation s_LoadingSceneAsync;
        static NetworkConnection s_ClientReadyConnection;
        static string s_Address;

        public int networkPort { get => m_NetworkPort; set => m_NetworkPort = value; }
        public string networkAddress { get => m_NetworkAddress; set => m_NetworkAddress = value; }
        public bool scriptCRCCheck { get => m_ScriptCRCCheck; set => m_ScriptCRCCheck = value; }
        public LogFilter.FilterLevel logLevel
        {
            get => m_LogLevel;
            set
            {
                m_LogLevel = value;
                if (value != LogFilter.FilterLevel.SetInScripting) LogFilter.current = value;
            }
        }
        public GameObject playerPrefab { get => m_PlayerPrefab; set => m_PlayerPrefab = value; }
        public string offlineScene { get => m_OfflineScene; set => m_OfflineScene = value; }
        public string onlineScene { get => m_OnlineScene; set => m_OnlineScene = value; }
        public int maxConnections { get => m_MaxConnections; set => m_MaxConnections = value; }
        public bool useSimulator { get => m_UseSimulator; set => m_UseSimulator = value; }
        public int simulatedLatency { get => m_SimulatedLatency; set => m_SimulatedLatency = value; }
        public float packetLossPercentage { get => m_PacketLossPercentage; set => m_PacketLossPercentage = value; }
        public bool clientLoadedScene { get; set; }

        public int numPlayers
        {
            get
            {
                int n = 0;
                foreach (var conn in NetworkServer.connections)
                {
                    if (conn == null) continue;
                    foreach (var pc in conn.playerControllers) if (pc.IsValid) n++;
                }
                return n;
            }
        }

        void Awake() => InitializeSingleton();

        void InitializeSingleton()
        {
            Loopback.Hook();
            if (singleton != null && singleton == this) return;
            if (m_LogLevel != LogFilter.FilterLevel.SetInScripting) LogFilter.current = m_LogLevel;
            if (m_DontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    if (LogFilter.logDev) Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
                    Destroy(gameObject);
                    return;
                }
                singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else singleton = this;
            if (!string.IsNullOrEmpty(m_NetworkAddress)) s_Address = m_NetworkAddress;
            else if (!string.IsNullOrEmpty(s_Address)) m_NetworkAddress = s_Address;
        }

        public void SetupMigrationManager(NetworkMigrationManager man) { m_MigrationManager = man; }

        // ---- start / stop ----
        public bool StartServer() => StartServer(null, null, -1);
        public bool StartServer(MatchInfo info) => StartServer(info, null, -1);

        bool StartServer(MatchInfo info, ConnectionConfig config, int maxConnections)
        {
            InitializeSingleton();
            OnStartServer();
            if (m_RunInBackground) Application.runInBackground = true;
            NetworkCRC.scriptCRCCheck = scriptCRCCheck;
            NetworkServer.useWebSockets = m_UseWebSockets;
            if (config != null) NetworkServer.Configure(config, maxConnections);
            else if (m_CustomConfig && m_ConnectionConfig != null)
            {
                m_ConnectionConfig.Channels.Clear();
                foreach (var c in m_Channels) m_ConnectionConfig.AddChannel(c);
                NetworkServer.Configure(m_ConnectionConfig, m_MaxConnections);
            }
            if (info != null)
            {
                if (!NetworkServer.Listen(info, m_NetworkPort))
                {
                    if (LogFilter.logError) Debug.LogError("StartServer listen failed.");
                    return false;
                }
            }
            else if (m_ServerBindToIP && !string.IsNullOrEmpty(m_ServerBindAddress))
            {
                if (!NetworkServer.Listen(m_ServerBindAddress, m_NetworkPort))
                {
                    if (LogFilter.logError) Debug.LogError("StartServer listen on " + m_ServerBindAddress + " failed.");
                    return false;
                }
            }
            else if (!NetworkServer.Listen(m_NetworkPort))
            {
                if (LogFilter.logError) Debug.LogError("StartServer listen failed.");
                return false;
            }
            RegisterServerMessages();
            isNetworkActive = true;
            string loaded = SceneManager.GetActiveScene().name;
            if (!string.IsNullOrEmpty(m_OnlineScene) && m_OnlineScene != loaded && m_OnlineScene != m_OfflineScene)
                ServerChangeScene(m_OnlineScene);
            else
                NetworkServer.SpawnObjects();
            return true;
        }

        public virtual NetworkClient StartHost()
        {
            OnStartHost();
            if (StartServer())
            {
                var localClient = ConnectLocalClient();
                OnStartClient(localClient);
                return localClient;
            }
            return null;
        }

        public virtual NetworkClient StartHost(MatchInfo info)
        {
            OnStartHost();
            matchInfo = info;
            if (StartServer(info))
            {
                var localClient = ConnectLocalClient();
                OnStartClient(localClient);
                return localClient;
            }
            return null;
        }

        NetworkClient ConnectLocalClient()
        {
            client = ClientScene.ConnectLocalServer();
            RegisterClientMessages(client);
            if (m_MigrationManager != null) m_MigrationManager.Initialize(client, matchInfo);
            return client;
        }

        public NetworkClient StartClient() => StartClient(null, null, 0);
        public NetworkClient StartClient(MatchInfo info) => StartClient(info, null, 0);

        public NetworkClient StartClient(MatchInfo info, ConnectionConfig config, int hostPort)
        {
            InitializeSingleton();
            matchInfo = info;
            if (m_RunInBackground) Application.runInBackground = true;
            isNetworkActive = true;
            client = new NetworkClient();
            client.hostPort = hostPort;
            if (config != null) client.Configure(config, 1);
            else if (m_CustomConfig && m_ConnectionConfig != null) client.Configure(m_ConnectionConfig, m_MaxConnections);
            RegisterClientMessages(client);
            ClientScene.s_Primary = client;
            if (matchInfo != null) client.Connect(matchInfo);
            else
            {
                if (string.IsNullOrEmpty(m_NetworkAddress))
                {
                    if (LogFilter.logError) Debug.LogError("Must set the Network Address field in the manager");
                    return null;
                }
                if (m_UseSimulator) client.ConnectWithSimulator(m_NetworkAddress, m_NetworkPort, m_SimulatedLatency, m_PacketLossPercentage);
                else client.Connect(m_NetworkAddress, m_NetworkPort);
            }
            if (m_MigrationManager != null) m_MigrationManager.Initialize(client, matchInfo);
            OnStartClient(client);
            s_Address = m_NetworkAddress;
            return client;
        }

        public void StopHost()
        {
            bool serverWasActive = NetworkServer.active;
            OnStopHost();
            StopServer();
            StopClient();
            if (m_MigrationManager != null && serverWasActive) m_MigrationManager.LostHostOnHost();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            isNetworkActive = false;
            NetworkServer.Shutdown();
            StopMatchMaker();
            if (!string.IsNullOrEmpty(m_OfflineScene)) ServerChangeScene(m_OfflineScene);
            CleanupNetworkIdentities();
        }

        public void StopClient()
        {
            OnStopClient();
            isNetworkActive = false;
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            StopMatchMaker();
            ClientScene.DestroyAllClientObjects();
            if (!string.IsNullOrEmpty(m_OfflineScene)) ClientChangeScene(m_OfflineScene, false);
            CleanupNetworkIdentities();
        }

        static void CleanupNetworkIdentities()
        {
            foreach (var uv in Object.FindObjectsOfType<NetworkIdentity>()) uv.MarkForReset();
        }

        public bool IsClientConnected() => client != null && client.isConnected;

        internal static void ResetStatics()
        {
            singleton = null;
            networkSceneName = "";
            s_LoadingSceneAsync = null;
            s_ClientReadyConnection = null;
            s_StartPositions.Clear();
            s_StartPositionIndex = 0;
        }

        // ---- scenes ----
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName))
            {
                if (LogFilter.logError) Debug.LogError("ServerChangeScene empty scene name");
                return;
            }
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            s_LoadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            NetworkServer.SendToAll(MsgType.Scene, new StringMessage(networkSceneName));
            s_StartPositionIndex = 0;
            s_StartPositions.Clear();
        }

        void ClientChangeScene(string newSceneName, bool forceReload)
        {
            if (string.IsNullOrEmpty(newSceneName)) return;
            if (newSceneName == networkSceneName && !forceReload)
            {
                FinishLoadScene();
                return;
            }
            s_LoadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            networkSceneName = newSceneName;
        }

        // Runs in the frame loop: when the scene asked for has loaded, the network carries on in it.
        internal static void UpdateScene()
        {
            if (singleton == null || s_LoadingSceneAsync == null || !s_LoadingSceneAsync.isDone) return;
            s_LoadingSceneAsync = null;
            singleton.FinishLoadScene();
        }

        void FinishLoadScene()
        {
            if (client != null && s_ClientReadyConnection != null)
            {
                clientLoadedScene = true;
                var conn = s_ClientReadyConnection;
                s_ClientReadyConnection = null;
                OnClientConnect(conn);
            }
            if (NetworkServer.active)
            {
                NetworkServer.SpawnObjects();
                OnServerSceneChanged(networkSceneName);
            }
            if (IsClientConnected() && client != null)
            {
                RegisterClientMessages(client);
                OnClientSceneChanged(client.connection);
            }
        }

        // ---- start positions ----

        public Transform GetStartPosition()
        {
            // Nothing in this stub ever adds to s_StartPositions; it is only cleared. So this
            // always returns null, and OnServerAddPlayerInternal places every player at the
            // origin. Unity's manager instead returns the transforms that its NetworkStartPosition
            // components register.
            s_StartPositions.RemoveAll(t => t == null);
            if (s_StartPositions.Count == 0) return null;
            if (m_PlayerSpawnMethod == PlayerSpawnMethod.Random) return s_StartPositions[UnityEngine.Random.Range(0, s_StartPositions.Count)];
            if (s_StartPositionIndex >= s_StartPositions.Count) s_StartPositionIndex = 0;
            return s_StartPositions[s_StartPositionIndex++];
        }

        // ---- message handlers ----
        void RegisterServerMessages()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnectInternal);
            NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnectInternal);
            NetworkServer.RegisterHandler(MsgType.Ready, OnServerReadyMessageInternal);
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessageInternal);
            NetworkServer.RegisterHandler(MsgType.RemovePlayer, OnServerRemovePlayerMessageInternal);
            NetworkServer.RegisterHandler(MsgType.Error, OnServerErrorInternal);
        }

        void RegisterClientMessages(NetworkClient c)
        {
            c.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
            c.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
            c.RegisterHandler(MsgType.NotReady, OnClientNotReadyMessageInternal);
            c.RegisterHandler(MsgType.Error, OnClientErrorInternal);
            c.RegisterHandler(MsgType.Scene, OnClientSceneInternal);
            if (m_PlayerPrefab != null) ClientScene.RegisterPrefab(m_PlayerPrefab);
            foreach (var prefab in m_SpawnPrefabs) if (prefab != null) ClientScene.RegisterPrefab(prefab);
        }

        void OnServerConnectInternal(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(m_MaxDelay);
            if (!string.IsNullOrEmpty(networkSceneName) && networkSceneName != m_OfflineScene)
                netMsg.conn.Send(MsgType.Scene, new StringMessage(networkSceneName));
            if (m_MigrationManager != null) m_MigrationManager.SendPeerInfo();
            OnServerConnect(netMsg.conn);
        }

        void OnServerDisconnectInternal(NetworkMessage netMsg)
        {
            if (m_MigrationManager != null) m_MigrationManager.SendPeerInfo();
            OnServerDisconnect(netMsg.conn);
        }

        void OnServerReadyMessageInternal(NetworkMessage netMsg) => OnServerReady(netMsg.conn);

        void OnServerAddPlayerMessageInternal(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<AddPlayerMessage>();
            if (msg.msgSize != 0) OnServerAddPlayer(netMsg.conn, msg.playerControllerId, new NetworkReader(msg.msgData));
            else OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
            if (m_MigrationManager != null) m_MigrationManager.SendPeerInfo();
        }

        void OnServerRemovePlayerMessageInternal(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<RemovePlayerMessage>();
            netMsg.conn.GetPlayerController(msg.playerControllerId, out var player);
            OnServerRemovePlayer(netMsg.conn, player);
            netMsg.conn.RemovePlayerController(msg.playerControllerId);
            if (m_MigrationManager != null) m_MigrationManager.SendPeerInfo();
        }

        void OnServerErrorInternal(NetworkMessage netMsg) => OnServerError(netMsg.conn, netMsg.ReadMessage<ErrorMessage>().errorCode);

        void OnClientConnectInternal(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(m_MaxDelay);
            string loaded = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(m_OnlineScene) || m_OnlineScene == m_OfflineScene || loaded == m_OnlineScene)
            {
                clientLoadedScene = false;
                OnClientConnect(netMsg.conn);
            }
            else s_ClientReadyConnection = netMsg.conn;   // waits for the scene the server names
        }

        void OnClientDisconnectInternal(NetworkMessage netMsg)
        {
            if (m_MigrationManager != null && m_MigrationManager.LostHostOnClient(netMsg.conn)) return;
            if (!string.IsNullOrEmpty(m_OfflineScene)) ClientChangeScene(m_OfflineScene, false);
            if (matchMaker != null && matchInfo != null && matchInfo.networkId != Types.NetworkID.Invalid && matchInfo.nodeId != Types.NodeID.Invalid)
                matchMaker.DropConnection(matchInfo.networkId, matchInfo.nodeId, matchInfo.domain, OnDropConnection);
            OnClientDisconnect(netMsg.conn);
        }

        void OnClientNotReadyMessageInternal(NetworkMessage netMsg)
        {
            ClientScene.SetNotReady();
            if (netMsg.conn != null) netMsg.conn.isReady = false;
            OnClientNotReady(netMsg.conn);
        }

        void OnClientErrorInternal(NetworkMessage netMsg) => OnClientError(netMsg.conn, netMsg.ReadMessage<ErrorMessage>().errorCode);

        void OnClientSceneInternal(NetworkMessage netMsg)
        {
            string newSceneName = netMsg.reader.ReadString();
            if (IsClientConnected() && !NetworkServer.active) ClientChangeScene(newSceneName, true);
        }

        // ---- server callbacks ----
        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
            if (conn.lastError != NetworkError.Ok && LogFilter.logError) Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            if (conn.playerControllers.Count == 0 && LogFilter.logDebug) Debug.Log("Ready with no player object");
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
            => OnServerAddPlayerInternal(conn, playerControllerId);

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
            => OnServerAddPlayerInternal(conn, playerControllerId);

        void OnServerAddPlayerInternal(NetworkConnection conn, short playerControllerId)
        {
            if (m_PlayerPrefab == null)
            {
                if (LogFilter.logError) Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            if (m_PlayerPrefab.GetComponent<NetworkIdentity>() == null)
            {
                if (LogFilter.logError) Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
                return;
            }
            if (conn.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
            {
                if (LogFilter.logError) Debug.LogError("There is already a player at that playerControllerId for this connections.");
                return;
            }
            var start = GetStartPosition();
            var player = start != null
                ? (GameObject)Instantiate(m_PlayerPrefab, start.position, start.rotation)
                : (GameObject)Instantiate(m_PlayerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player != null && player.gameObject != null) NetworkServer.Destroy(player.gameObject);
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
        public virtual void OnServerSceneChanged(string sceneName) { }

        // ---- client callbacks ----
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!clientLoadedScene)
            {
                ClientScene.Ready(conn);
                if (m_AutoCreatePlayer) ClientScene.AddPlayer(0);
            }
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
            if (conn.lastError != NetworkError.Ok && LogFilter.logError) Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientNotReady(NetworkConnection conn) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (!m_AutoCreatePlayer) return;
            bool addPlayer = ClientScene.localPlayers.Count == 0;
            bool foundPlayer = false;
            foreach (var pc in ClientScene.localPlayers)
                if (pc.gameObject != null) { foundPlayer = true; break; }
            if (!foundPlayer) addPlayer = true;
            if (addPlayer) ClientScene.AddPlayer(0);
        }

        // ---- start / stop callbacks ----
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopHost() { }

        // ---- matchmaker ----
        public void StartMatchMaker()
        {
            if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
            matchMaker.baseUri = new Uri("https://" + m_MatchHost + ":" + m_MatchPort);
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null && matchInfo != null && matchInfo.networkId != Types.NetworkID.Invalid && matchInfo.nodeId != Types.NodeID.Invalid)
                matchMaker.DropConnection(matchInfo.networkId, matchInfo.nodeId, matchInfo.domain, OnDropConnection);
            if (matchMaker != null)
            {
                Destroy(matchMaker);
                matchMaker = null;
            }
            matchInfo = null;
            matches = null;
        }


        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success) StartHost(matchInfo);
            else if (LogFilter.logError) Debug.LogError("Create Failed:" + extendedInfo);
        }


        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success) StartClient(matchInfo);
            else if (LogFilter.logError) Debug.LogError("Join Failed:" + extendedInfo);
        }

        public virtual void OnDropConnection(bool success, string extendedInfo) { }
    }

    // Debug buttons of the engine's editor: nothing is drawn here.
    [AddComponentMenu("Network/NetworkManagerHUD")]
    [RequireComponent(typeof(NetworkManager))]
    public class NetworkManagerHUD : MonoBehaviour
    {
        public NetworkManager manager;

        void Awake() { manager = GetComponent<NetworkManager>(); }
    }
}
