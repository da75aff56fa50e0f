// Stand-in for the Unity engine's UNet NetworkIdentity: the net id, server/client/authority state and observers of a networked object, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] NetworkSceneId m_SceneId;
        [SerializeField] NetworkHash128 m_AssetId;
        [SerializeField] bool m_ServerOnly;
        [SerializeField] bool m_LocalPlayerAuthority;

        // run-time state (the engine does not serialize it)
        NetworkInstanceId m_NetId;
        internal bool m_IsServer;
        internal bool m_IsClient;
        bool m_HasAuthority;
        bool m_IsLocalPlayer;
        short m_PlayerId = -1;
        NetworkConnection m_ConnectionToServer;
        NetworkConnection m_ConnectionToClient;
        NetworkConnection m_ClientAuthorityOwner;
        NetworkBehaviour[] m_NetworkBehaviours;
        List<NetworkConnection> m_Observers;
        bool m_Reset;

        static uint s_NextSceneId = 1;

        public delegate void ClientAuthorityCallback(NetworkConnection conn, NetworkIdentity uv, bool authorityState);
        public static ClientAuthorityCallback clientAuthorityCallback;

        public bool isClient => m_IsClient;
        public bool isServer => m_IsServer && NetworkServer.active;
        public bool hasAuthority => m_HasAuthority;
        public NetworkInstanceId netId => m_NetId;
        public NetworkSceneId sceneId => m_SceneId;
        public bool serverOnly { get => m_ServerOnly; set => m_ServerOnly = value; }
        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
        public NetworkConnection clientAuthorityOwner => m_ClientAuthorityOwner;
        public bool isLocalPlayer => m_IsLocalPlayer;
        public short playerControllerId => m_PlayerId;
        public NetworkConnection connectionToServer => m_ConnectionToServer;
        public NetworkConnection connectionToClient => m_ConnectionToClient;

        // The prefab's id: set in the inspector, or derived from the object's name (without "(Clone)").
        public NetworkHash128 assetId
        {
            get
            {
                if (!m_AssetId.IsValid())
                {
                    var n = gameObject.name;
                    if (n.EndsWith("(Clone)")) n = n.Substring(0, n.Length - 7);
                    m_AssetId = NetworkHash128.FromName(n.Trim());
                }
                return m_AssetId;
            }
        }

        static NetworkIdentity()
        {
            // What the editor does when it saves a scene: every networked object of a loaded scene gets a scene id
            // (inactive ones are taken for prefab templates kept in the scene, and left alone).
            SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                foreach (var root in scene.GetRootGameObjects())
                    foreach (var uv in root.GetComponentsInChildren<NetworkIdentity>(false))
                        if (uv.m_SceneId.IsEmpty()) uv.m_SceneId = new NetworkSceneId(s_NextSceneId++);
            };
        }

        void Awake()
        {
            // a copy made by Instantiate starts unspawned
            m_NetId = NetworkInstanceId.Zero;
            m_IsServer = m_IsClient = m_HasAuthority = m_IsLocalPlayer = false;
            m_PlayerId = -1;
            m_ConnectionToServer = m_ConnectionToClient = m_ClientAuthorityOwner = null;
            m_NetworkBehaviours = null;
            m_Observers = null;
            m_Reset = false;
        }

        void OnDestroy()
        {
            if (m_IsServer && NetworkServer.active && !m_NetId.IsEmpty()) NetworkServer.DestroyObject(this, false);
            ClientScene.ForgetObject(this);
        }

        internal NetworkBehaviour[] Behaviours
        {
            get
            {
                if (m_NetworkBehaviours == null) m_NetworkBehaviours = GetComponents<NetworkBehaviour>();
                return m_NetworkBehaviours;
            }
        }

        internal void MarkForReset() { m_Reset = true; }

        internal void Reset()
        {
            if (!m_Reset) return;
            m_Reset = false;
            m_IsServer = m_IsClient = m_HasAuthority = m_IsLocalPlayer = false;
            m_NetId = NetworkInstanceId.Zero;
            m_ConnectionToServer = m_ConnectionToClient = null;
            m_PlayerId = -1;
            m_NetworkBehaviours = null;
            ClearObservers();
            m_ClientAuthorityOwner = null;
        }

        // ---- lifecycle ----
        internal void OnStartServer(bool allowNonZeroNetId)
        {
            if (m_IsServer) return;
            m_IsServer = true;
            m_HasAuthority = !m_LocalPlayerAuthority;
            m_Observers = new List<NetworkConnection>();
            m_NetworkBehaviours = null;
            if (m_NetId.IsEmpty()) m_NetId = new NetworkInstanceId(NetworkServer.NextNetId());
            else if (!allowNonZeroNetId)
            {
                if (LogFilter.logError) Debug.LogError("Object has non-zero netId " + m_NetId + " for " + gameObject);
                return;
            }
            NetworkServer.s_Objects[m_NetId] = this;
            foreach (var comp in Behaviours)
            {
                try { comp.OnStartServer(); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
            if (NetworkClient.active && NetworkServer.localClientActive)
            {
                ClientScene.SetLocalObject(m_NetId, this);
                OnStartClient();
            }
            if (m_HasAuthority) OnStartAuthority();
            foreach (var comp in Behaviours) comp.TakeSyncVarValues();
        }

        internal void OnStartClient()
        {
            m_IsClient = true;
            foreach (var comp in Behaviours)
            {
                try
                {
                    comp.PreStartClient();
                    comp.OnStartClient();
                }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
        }

        internal void OnStartAuthority()
        {
            foreach (var comp in Behaviours)
            {
                try { comp.OnStartAuthority(); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
        }

        internal void OnStopAuthority()
        {
            foreach (var comp in Behaviours)
            {
                try { comp.OnStopAuthority(); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
        }

        internal void OnSetLocalVisibility(bool vis)
        {
            foreach (var comp in Behaviours)
            {
                try { comp.OnSetLocalVisibility(vis); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
        }

        internal bool OnCheckObserver(NetworkConnection conn)
        {
            foreach (var comp in Behaviours)
            {
                try { if (!comp.OnCheckObserver(conn)) return false; }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
            return true;
        }

        internal void OnNetworkDestroy()
        {
            foreach (var comp in Behaviours)
            {
                if (comp == null) continue;
                try { comp.OnNetworkDestroy(); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
            m_IsServer = false;
        }

        internal void ForceAuthority(bool authority)
        {
            if (m_HasAuthority == authority) return;
            m_HasAuthority = authority;
            if (authority) OnStartAuthority();
            else OnStopAuthority();
        }

        internal void SetLocalPlayer(short localPlayerControllerId)
        {
            m_IsLocalPlayer = true;
            m_PlayerId = localPlayerControllerId;
            bool originAuthority = m_HasAuthority;
            if (m_LocalPlayerAuthority) m_HasAuthority = true;
            foreach (var comp in Behaviours)
            {
                try
                {
                    comp.OnStartLocalPlayer();
                    if (m_LocalPlayerAuthority && !originAuthority) comp.OnStartAuthority();
                }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
        }

        internal void SetConnectionToServer(NetworkConnection conn) { m_ConnectionToServer = conn; }

        internal void SetConnectionToClient(NetworkConnection conn, short newPlayerControllerId)
        {
            m_PlayerId = newPlayerControllerId;
            m_ConnectionToClient = conn;
        }

        internal void SetClientOwner(NetworkConnection conn)
        {
            if (m_ClientAuthorityOwner != null && LogFilter.logError && m_ClientAuthorityOwner != conn)
                Debug.LogError("SetClientOwner m_ClientAuthorityOwner already set!");
            m_ClientAuthorityOwner = conn;
            m_ClientAuthorityOwner.AddOwnedObject(this);
        }

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!isServer)
            {
                if (LogFilter.logError) Debug.LogError("AssignClientAuthority can only be call on the server for spawned objects.");
                return false;
            }
            if (!localPlayerAuthority)
            {
                if (LogFilter.logError) Debug.LogError("AssignClientAuthority can only be used for NetworkIdentity component with LocalPlayerAuthority set.");
                return false;
            }
            if (m_ClientAuthorityOwner != null && conn != m_ClientAuthorityOwner)
            {
                if (LogFilter.logError) Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first.");
                return false;
            }
            if (conn == null)
            {
                if (LogFilter.logError) Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead.");
                return false;
            }
            m_ClientAuthorityOwner = conn;
            m_ClientAuthorityOwner.AddOwnedObject(this);
            ForceAuthority(false);
            conn.Send(MsgType.LocalClientAuthority, new ClientAuthorityMessage { netId = netId, authority = true });
            clientAuthorityCallback?.Invoke(conn, this, true);
            return true;
        }

        // ---- observers ----
        internal void AddObserver(NetworkConnection conn)
        {
            if (m_Observers == null) return;
            if (m_Observers.Contains(conn)) return;
            m_Observers.Add(conn);
            conn.m_VisList.Add(this);
            if (conn.isReady) NetworkServer.SendSpawnMessage(this, conn);
        }

        internal void RemoveObserverInternal(NetworkConnection conn) { m_Observers?.Remove(conn); }

        internal void ClearObservers()
        {
            if (m_Observers == null) return;
            foreach (var c in m_Observers) c.m_VisList.Remove(this);
            m_Observers.Clear();
        }

        internal List<NetworkConnection> OrderedObservers()
        {
            var list = new List<NetworkConnection>();
            if (m_Observers == null) return list;
            foreach (var c in m_Observers) if (c.m_IsLocal) list.Add(c);
            foreach (var c in m_Observers) if (!c.m_IsLocal) list.Add(c);
            return list;
        }

        public void RebuildObservers(bool initialize)
        {
            if (m_Observers == null) return;
            bool result = false;
            var newObservers = new HashSet<NetworkConnection>();
            var oldObservers = new HashSet<NetworkConnection>(m_Observers);
            foreach (var comp in Behaviours)
            {
                try { result |= comp.OnRebuildObservers(newObservers, initialize); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
            if (!result)
            {
                if (initialize)
                    foreach (var conn in NetworkServer.connections)
                        if (conn != null && conn.isReady) AddObserver(conn);
                return;
            }
            foreach (var conn in newObservers)
            {
                if (conn == null) continue;
                if (!conn.isReady)
                {
                    if (LogFilter.logWarn) Debug.LogWarning("Observer is not ready for " + gameObject + " " + conn);
                    continue;
                }
                if (initialize || !oldObservers.Contains(conn)) AddObserver(conn);
            }
            foreach (var conn in oldObservers)
            {
                if (newObservers.Contains(conn)) continue;
                m_Observers.Remove(conn);
                conn.m_VisList.Remove(this);
                NetworkServer.HideForConnection(this, conn);
            }
            if (initialize)
                foreach (var local in NetworkServer.localConnections)
                    if (!newObservers.Contains(local)) OnSetLocalVisibility(false);
        }

        // ---- serialization and remote calls ----
        internal byte[] SerializeAll()
        {
            var w = new NetworkWriter();
            foreach (var comp in Behaviours)
            {
                try { comp.OnSerialize(w, true); }
                catch (Exception e) { Debug.LogException(e, comp); }
            }
            return w.ToArray();
        }

        internal void OnUpdateVars(NetworkReader reader, bool initialState)
        {
            foreach (var comp in Behaviours) comp.OnDeserialize(reader, initialState);
        }

        internal void UNetUpdate()
        {
            uint dirtyChannelBits = 0;
            foreach (var comp in Behaviours)
            {
                int ch = comp.GetDirtyChannel();
                if (ch != -1) dirtyChannelBits |= 1u << ch;
            }
            if (dirtyChannelBits == 0) return;
            for (int channelId = 0; channelId < 32; channelId++)
            {
                if ((dirtyChannelBits & (1u << channelId)) == 0) continue;
                var w = new NetworkWriter();
                w.StartMessage(MsgType.UpdateVars);
                w.Write(netId);
                bool wrote = false;
                foreach (var comp in Behaviours)
                {
                    if (comp.GetDirtyChannel() != channelId) { comp.OnSerialize(w, false); continue; }
                    if (comp.OnSerialize(w, false))
                    {
                        comp.ClearAllDirtyBits();
                        wrote = true;
                    }
                }
                if (!wrote) continue;
                w.FinishMessage();
                // the host's client shares these values already
                int serial = NetworkServer.NewBroadcast(NetworkServer.localClientActive);
                NetworkServer.SendBytesToReadyInternal(gameObject, w.ToArray(), channelId, serial);
            }
        }

        // Runs the Command / ClientRpc / SyncList / SyncEvent registered for the hash on the matching behaviour.
        internal void HandleRemoteCall(int cmdHash, NetworkReader reader, string kind)
        {
            if (gameObject == null) return;
            if (!NetworkBehaviour.GetInvoker(cmdHash, out var invokeClass, out var invokeFunction))
            {
                if (LogFilter.logError) Debug.LogError("Found no receiver for incoming " + kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
                return;
            }
            NetworkBehaviour target = null;
            foreach (var comp in Behaviours)
                if (comp.GetType() == invokeClass || comp.GetType().IsSubclassOf(invokeClass)) { target = comp; break; }
            if (target == null)
            {
                if (LogFilter.logError) Debug.LogError("Found no behaviour for incoming " + kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
                return;
            }
            invokeFunction(target, reader);
        }
    }
}
