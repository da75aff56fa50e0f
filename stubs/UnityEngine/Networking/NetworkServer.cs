// Stand-in for the Unity engine's UNet NetworkServer: listens on an in-process port, keeps connections, spawns objects with net ids, routes commands and sends messages, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        NetworkServer() { }

        static bool s_Active, s_LocalClientActive, s_DontListen;
        static int s_ListenPort = -1;
        static int s_NextConnectionId = 1;
        static uint s_NextNetId = 1;
        static int s_Serial;
        static int s_MaxConnections = 4;
        static HostTopology s_Topology;

        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsView = s_Connections.AsReadOnly();
        static readonly List<NetworkConnection> s_LocalConnections = new List<NetworkConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static NetworkConnection s_LocalConnection;

        public static bool active => s_Active;
        public static bool localClientActive => s_LocalClientActive;
        /// <summary>
        /// This is stored but never read in this stub, so WebSocket clients make no difference; in
        /// Unity, setting it makes Listen accept WebSocket clients.
        /// </summary>
        public static bool useWebSockets { get; set; }
        public static int listenPort => s_ListenPort;

        public static ReadOnlyCollection<NetworkConnection> connections => s_ConnectionsView;
        public static List<NetworkConnection> localConnections => s_LocalConnections;

        // An object broadcast (Rpc, SyncList change, SyncVar update) sent to several clients of this process, which all see
        // the same shared object: the first to receive it applies it, unless the host already has (taken at send).
        sealed class Broadcast { public int pending; public bool taken; }
        static readonly Dictionary<int, Broadcast> s_Broadcasts = new Dictionary<int, Broadcast>();

        internal static int NewBroadcast(bool takenAtSend)
        {
            int serial = ++s_Serial;
            s_Broadcasts[serial] = new Broadcast { taken = takenAtSend };
            return serial;
        }

        internal static void CountBroadcastSend(int serial)
        {
            if (serial != 0 && s_Broadcasts.TryGetValue(serial, out var b)) b.pending++;
        }

        internal static void EndBroadcastSend(int serial)
        {
            if (serial != 0 && s_Broadcasts.TryGetValue(serial, out var b) && b.pending == 0) s_Broadcasts.Remove(serial);
        }

        // Called by each receiving client; true for the one that should apply it.
        internal static bool TakeBroadcast(int serial, bool canApply)
        {
            if (serial == 0) return canApply;
            if (!s_Broadcasts.TryGetValue(serial, out var b)) return false;
            if (--b.pending <= 0) s_Broadcasts.Remove(serial);
            if (!canApply || b.taken) return false;
            b.taken = true;
            return true;
        }

        // ---- start / stop ----
        public static bool Configure(ConnectionConfig config, int maxConnections)
        {
            // maxConnections is stored but Accept never compares against it, so any number of
            // clients can connect in this stub; in Unity the transport host is built with this
            // limit.
            s_Topology = new HostTopology(config, maxConnections);
            s_MaxConnections = maxConnections;
            return true;
        }

        public static bool Listen(int serverPort) => Listen((string)null, serverPort);

        /// <summary>
        /// The address only appears in the debug log and nothing is bound to it in this stub,
        /// unlike Unity, which listens on the given address.
        /// </summary>
        public static bool Listen(string ipAddress, int serverPort)
        {
            Loopback.Hook();
            if (!s_DontListen)
            {
                if (serverPort < 0 || serverPort > 65535)
                {
                    if (LogFilter.logError) Debug.LogError("Invalid port " + serverPort);
                    return false;
                }
                s_ListenPort = serverPort;
            }
            s_Active = true;
            RegisterMessageHandlers();
            if (LogFilter.logDebug) Debug.Log("Server listen: " + (ipAddress ?? "any") + ":" + serverPort);
            return true;
        }

        public static bool Listen(Match.MatchInfo matchInfo, int listenPort)
        {
            // A relay match always fails here, unlike Unity, which listens through the relay
            // server when the match uses one.
            if (!matchInfo.usingRelay) return Listen(listenPort);
            if (LogFilter.logError) Debug.LogError("NetworkServer: the relay service can't be reached (no network here).");
            return false;
        }

        static void RegisterMessageHandlers()
        {
            s_Handlers[MsgType.Ready] = OnClientReadyMessage;
            s_Handlers[MsgType.Command] = OnCommandMessage;
            s_Handlers[MsgType.RemovePlayer] = OnRemovePlayerMessage;
            s_Handlers[MsgType.LocalPlayerTransform] = m => { };
            s_Handlers[MsgType.LocalChildTransform] = m => { };
            s_Handlers[MsgType.HLAPIPending] = m => { };
        }

        public static void Shutdown()
        {
            if (s_Active) DisconnectAll();
            s_Active = false;
            s_LocalClientActive = false;
            s_ListenPort = -1;
            s_Connections.Clear();
            s_LocalConnections.Clear();
            s_LocalConnection = null;
            foreach (var uv in new List<NetworkIdentity>(s_Objects.Values)) if (uv != null) uv.MarkForReset();
            s_Objects.Clear();
            s_Broadcasts.Clear();
        }

        public static void Reset()
        {
            Shutdown();
            s_Handlers.Clear();
            s_DontListen = false;
            s_NextConnectionId = 1;
            s_Topology = null;
        }

        public static void DisconnectAll()
        {
            foreach (var conn in new List<NetworkConnection>(s_Connections))
            {
                if (conn == null) continue;
                if (conn.m_IsLocal) { conn.isReady = false; conn.m_Connected = false; conn.RemoveObservers(); continue; }
                if (conn.m_Connected) CloseRemote(conn, false);
                conn.Dispose();
            }
        }

        public static void ClearHandlers() => s_Handlers.Clear();
        public static void ClearLocalObjects() => s_Objects.Clear();
        public static void ClearSpawners() => ClientScene.ClearSpawners();

        public static void ResetConnectionStats()
        {
            foreach (var c in s_Connections) c?.ResetStats();
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (msgType <= MsgType.InternalHighest)
            {
                if (LogFilter.logError) Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
                return;
            }
            s_Handlers[msgType] = handler;
        }

        public static void UnregisterHandler(short msgType) => s_Handlers.Remove(msgType);

        // ---- connections ----
        internal static NetworkConnection FindConnection(int connectionId)
        {
            if (connectionId < 0 || connectionId >= s_Connections.Count) return null;
            return s_Connections[connectionId];
        }

        static void SetConnectionAtIndex(NetworkConnection conn)
        {
            while (s_Connections.Count <= conn.connectionId) s_Connections.Add(null);
            s_Connections[conn.connectionId] = conn;
        }

        static void RemoveConnection(NetworkConnection conn)
        {
            if (conn.connectionId >= 0 && conn.connectionId < s_Connections.Count && s_Connections[conn.connectionId] == conn)
                s_Connections[conn.connectionId] = null;
            s_LocalConnections.Remove(conn);
        }

        // A remote client of this process asks to connect on a port: the server end is made, and the Connect
        // message runs on both sides (server first). Returns false when nobody listens there.
        internal static bool Accept(NetworkConnection clientEnd, int port)
        {
            if (!s_Active || s_DontListen || port != s_ListenPort) return false;
            var serverEnd = new NetworkConnection
            {
                connectionId = s_NextConnectionId++,
                hostId = 0,
                address = "::ffff:127.0.0.1",
                m_ServerSide = true,
                m_Connected = true,
                m_Peer = clientEnd,
            };
            serverEnd.SetHandlers(s_Handlers);
            clientEnd.connectionId = serverEnd.connectionId;
            clientEnd.hostId = 0;
            clientEnd.m_Peer = serverEnd;
            clientEnd.m_Connected = true;
            SetConnectionAtIndex(serverEnd);
            serverEnd.lastMessageTime = Time.time;
            serverEnd.InvokeHandlerNoData(MsgType.Connect);
            return true;
        }

        // The host's own client: connection 0 on both ends, no transport host.
        internal static NetworkConnection AddLocalClient(NetworkConnection clientEnd)
        {
            var serverEnd = new NetworkConnection
            {
                connectionId = 0,
                hostId = -1,
                address = "localClient",
                m_ServerSide = true,
                m_IsLocal = true,
                m_Connected = true,
                m_Peer = clientEnd,
            };
            serverEnd.SetHandlers(s_Handlers);
            clientEnd.connectionId = 0;
            clientEnd.hostId = -1;
            clientEnd.address = "localServer";
            clientEnd.m_IsLocal = true;
            clientEnd.m_Peer = serverEnd;
            clientEnd.m_Connected = true;
            s_LocalConnection = serverEnd;
            s_LocalConnections.Add(serverEnd);
            SetConnectionAtIndex(serverEnd);
            // objects spawned before the local client existed start on the client side now
            s_LocalClientActive = true;
            foreach (var uv in new List<NetworkIdentity>(s_Objects.Values))
                if (uv != null && !uv.m_IsClient)
                {
                    ClientScene.SetLocalObject(uv.netId, uv);
                    uv.OnStartClient();
                }
            return serverEnd;
        }

        internal static void RemoveLocalClient()
        {
            if (s_LocalConnection != null)
            {
                s_LocalConnection.m_Connected = false;
                s_LocalConnection.RemoveObservers();
                RemoveConnection(s_LocalConnection);
            }
            s_LocalConnection = null;
            s_LocalClientActive = false;
        }

        // The server closes a remote link: the client hears Disconnect; the server runs its Disconnect handling too.
        internal static void CloseRemote(NetworkConnection serverEnd, bool notifyServer = true)
        {
            serverEnd.m_Connected = false;
            var clientEnd = serverEnd.m_Peer;
            if (clientEnd != null) Loopback.Post(() => clientEnd.m_Client?.OnTransportDisconnect(NetworkError.Ok));
            if (notifyServer) Loopback.Post(() => HandleDisconnect(serverEnd));
            else RemoveConnection(serverEnd);
        }

        // The remote client went away.
        internal static void HandleDisconnect(NetworkConnection conn)
        {
            conn.m_Connected = false;
            if (!s_Active) return;
            RemoveConnection(conn);
            conn.RemoveObservers();
            conn.isReady = false;
            if (!conn.InvokeHandlerNoData(MsgType.Disconnect))
                if (conn.playerControllers.Count > 0) DestroyPlayersForConnection(conn);
            conn.Dispose();
        }

        // ---- sending ----
        public static bool SendToAll(short msgType, MessageBase msg) => SendByChannelToAll(msgType, msg, Channels.DefaultReliable);

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            var bytes = Pack(msgType, msg);
            bool ok = true;
            foreach (var conn in OrderedConnections()) ok &= conn.SendRaw(bytes, channelId, 0);
            return ok;
        }


        public static bool SendByChannelToReady(GameObject contextObj, short msgType, MessageBase msg, int channelId)
        {
            return SendBytesToReadyInternal(contextObj, Pack(msgType, msg), channelId, 0);
        }



        internal static bool SendBytesToReadyInternal(GameObject contextObj, byte[] bytes, int channelId, int serial)
        {
            bool ok = true;
            List<NetworkConnection> targets;
            if (contextObj == null) targets = OrderedConnections();
            else
            {
                var uv = contextObj.GetComponent<NetworkIdentity>();
                targets = uv == null ? new List<NetworkConnection>() : uv.OrderedObservers();
            }
            foreach (var conn in targets)
            {
                if (!conn.isReady) continue;
                bool sent = conn.SendRaw(bytes, channelId, serial);
                if (sent) CountBroadcastSend(serial);
                ok &= sent;
            }
            EndBroadcastSend(serial);
            return ok;
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            var conn = FindConnection(connectionId);
            if (conn != null) { conn.Send(msgType, msg); return; }
            if (LogFilter.logError) Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
        }


        static byte[] Pack(short msgType, MessageBase msg)
        {
            var w = new NetworkWriter();
            w.StartMessage(msgType);
            msg.Serialize(w);
            w.FinishMessage();
            return w.ToArray();
        }

        // The host's own connection first, so that the host's client handles object broadcasts before remote ones.
        static List<NetworkConnection> OrderedConnections()
        {
            var list = new List<NetworkConnection>();
            foreach (var c in s_Connections) if (c != null && c.m_IsLocal) list.Add(c);
            foreach (var c in s_Connections) if (c != null && !c.m_IsLocal) list.Add(c);
            return list;
        }

        // ---- internal message handlers ----
        static void OnClientReadyMessage(NetworkMessage netMsg) => SetClientReady(netMsg.conn);

        static void OnRemovePlayerMessage(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<RemovePlayerMessage>();
            if (netMsg.conn.GetPlayerController(msg.playerControllerId, out var player))
            {
                netMsg.conn.RemovePlayerController(msg.playerControllerId);
                if (player.unetView != null) DestroyObject(player.unetView, true);
            }
            else if (LogFilter.logError) Debug.LogError("Received remove player message but could not find the player ID: " + msg.playerControllerId);
        }

        static void OnCommandMessage(NetworkMessage netMsg)
        {
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            var netId = netMsg.reader.ReadNetworkId();
            if (!s_Objects.TryGetValue(netId, out var uv) || uv == null)
            {
                if (LogFilter.logWarn) Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            bool foundOwner = false;
            foreach (var pc in netMsg.conn.playerControllers)
                if (pc.gameObject != null && pc.unetView != null && pc.unetView.netId == netId) { foundOwner = true; break; }
            if (!foundOwner && uv.clientAuthorityOwner != netMsg.conn)
            {
                if (LogFilter.logWarn) Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            uv.HandleRemoteCall(cmdHash, netMsg.reader, "Command");
        }

        // ---- readiness ----
        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn == null || conn.isReady) return;
            conn.isReady = true;
            if (conn.m_IsLocal)
            {
                foreach (var uv in new List<NetworkIdentity>(s_Objects.Values))
                {
                    if (uv == null || uv.gameObject == null) continue;
                    if (uv.OnCheckObserver(conn)) uv.AddObserver(conn);
                    if (!uv.m_IsClient)
                    {
                        ClientScene.SetLocalObject(uv.netId, uv);
                        uv.OnStartClient();
                    }
                }
                return;
            }
            conn.Send(MsgType.SpawnFinished, new SpawnFinishedMessage { state = 0 });
            foreach (var uv in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (uv == null || uv.gameObject == null || !uv.gameObject.activeSelf) continue;
                if (uv.OnCheckObserver(conn)) uv.AddObserver(conn);
            }
            conn.Send(MsgType.SpawnFinished, new SpawnFinishedMessage { state = 1 });
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (conn == null || !conn.isReady) return;
            conn.isReady = false;
            conn.RemoveObservers();
            conn.Send(MsgType.NotReady, new NotReadyMessage());
        }

        public static void SetAllClientsNotReady()
        {
            foreach (var conn in OrderedConnections()) SetClientNotReady(conn);
        }

        // ---- spawning ----
        public static void Spawn(GameObject obj)
        {
            if (!s_Active)
            {
                if (LogFilter.logError) Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            if (obj == null) { if (LogFilter.logError) Debug.LogError("NetworkServer.Spawn: object is null"); return; }
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                if (LogFilter.logError) Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            if (uv.m_IsServer && !uv.netId.IsEmpty() && s_Objects.ContainsKey(uv.netId)) return;   // already spawned
            uv.Reset();
            uv.OnStartServer(false);
            uv.RebuildObservers(true);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (conn == null || !conn.isReady)
            {
                if (LogFilter.logError) Debug.LogError("SpawnWithClientAuthority NetworkConnection " + conn + " is not ready!");
                return false;
            }
            Spawn(obj);
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null || !uv.isServer) return false;
            return uv.AssignClientAuthority(conn);
        }

        // Spawns the network objects that belong to the loaded scenes (those with a scene id).
        public static bool SpawnObjects()
        {
            if (!s_Active) return true;
            foreach (var uv in Object.FindObjectsOfType<NetworkIdentity>())
            {
                if (uv == null || uv.sceneId.IsEmpty() || !uv.netId.IsEmpty()) continue;
                Spawn(uv.gameObject);
                uv.ForceAuthority(true);
            }
            return true;
        }

        internal static uint NextNetId() => s_NextNetId++;

        internal static void SendSpawnMessage(NetworkIdentity uv, NetworkConnection conn)
        {
            if (uv.serverOnly) return;
            var msg = new SpawnMessage
            {
                netId = uv.netId,
                assetId = uv.assetId,
                sceneId = uv.sceneId,
                position = uv.transform.position,
                rotation = uv.transform.rotation,
                payload = uv.SerializeAll(),
            };
            short type = uv.sceneId.IsEmpty() ? MsgType.ObjectSpawn : MsgType.ObjectSpawnScene;
            if (conn != null) { conn.Send(type, msg); return; }
            SendByChannelToReady(uv.gameObject, type, msg, Channels.DefaultReliable);
        }

        internal static void HideForConnection(NetworkIdentity uv, NetworkConnection conn)
        {
            conn.Send(MsgType.ObjectHide, new ObjectDestroyMessage { netId = uv.netId });
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) { if (LogFilter.logDev) Debug.Log("NetworkServer.Destroy: object is null"); return; }
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null) { Object.Destroy(obj); return; }
            DestroyObject(uv, true);
        }


        internal static void DestroyObject(NetworkIdentity uv, bool destroyServerObject)
        {
            if (uv == null) return;
            var netId = uv.netId;
            bool known = !netId.IsEmpty() && s_Objects.TryGetValue(netId, out var reg) && reg == uv;
            if (known) s_Objects.Remove(netId);
            uv.clientAuthorityOwner?.RemoveOwnedObject(uv);
            if (known)
            {
                var bytes = Pack(MsgType.ObjectDestroy, new ObjectDestroyMessage { netId = netId });
                foreach (var conn in uv.OrderedObservers()) conn.SendRaw(bytes, Channels.DefaultReliable, 0);
            }
            uv.ClearObservers();
            if (known && uv.m_IsClient)
            {
                uv.OnNetworkDestroy();
                ClientScene.SetLocalObject(netId, null);
            }
            if (destroyServerObject && uv.gameObject != null) Object.Destroy(uv.gameObject);
            uv.MarkForReset();
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            if (s_Objects.TryGetValue(netId, out var uv) && uv != null) return uv.gameObject;
            return null;
        }

        // ---- players ----
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            if (conn == null || player == null) return false;
            var uv = player.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                if (LogFilter.logError) Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            uv.Reset();
            if (!CheckPlayerControllerIdForConnection(conn, playerControllerId)) return false;
            if (conn.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
            {
                if (LogFilter.logError) Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            var pc = new PlayerController(player, playerControllerId);
            conn.SetPlayerController(pc);
            uv.SetConnectionToClient(conn, playerControllerId);
            SetClientReady(conn);
            if (SetupLocalPlayerForConnection(conn, uv, pc)) return true;
            FinishPlayerForConnection(conn, uv, player);
            if (uv.localPlayerAuthority) uv.SetClientOwner(conn);
            return true;
        }

        static bool CheckPlayerControllerIdForConnection(NetworkConnection conn, short playerControllerId)
        {
            if (playerControllerId < 0)
            {
                if (LogFilter.logError) Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " is negative");
                return false;
            }
            if (playerControllerId > PlayerController.MaxPlayersPerClient)
            {
                if (LogFilter.logError) Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " is too high. max is " + PlayerController.MaxPlayersPerClient);
                return false;
            }
            return true;
        }

        static bool SetupLocalPlayerForConnection(NetworkConnection conn, NetworkIdentity uv, PlayerController pc)
        {
            if (!conn.m_IsLocal) return false;
            if (uv.netId.IsEmpty())
            {
                uv.OnStartServer(true);
            }
            uv.RebuildObservers(true);
            uv.SetConnectionToServer(conn.m_Peer);
            ClientScene.InternalAddPlayer(uv, pc.playerControllerId, conn.m_Peer);
            uv.SetClientOwner(conn);
            uv.ForceAuthority(true);
            uv.SetLocalPlayer(pc.playerControllerId);
            return true;
        }

        static void FinishPlayerForConnection(NetworkConnection conn, NetworkIdentity uv, GameObject player)
        {
            if (uv.netId.IsEmpty()) Spawn(player);
            conn.Send(MsgType.Owner, new OwnerMessage { netId = uv.netId, playerControllerId = uv.playerControllerId });
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            if (conn.playerControllers.Count == 0)
            {
                if (LogFilter.logWarn) Debug.LogWarning("Empty player list given to NetworkServer.Destroy(), nothing to do.");
                return;
            }
            if (conn.clientOwnedObjects != null)
                foreach (var netId in new List<NetworkInstanceId>(conn.clientOwnedObjects))
                {
                    var go = FindLocalObject(netId);
                    if (go != null) DestroyObject(go.GetComponent<NetworkIdentity>(), true);
                }
            foreach (var pc in conn.playerControllers)
            {
                if (pc.IsValid && pc.unetView != null) DestroyObject(pc.unetView, true);
                pc.gameObject = null;
            }
            conn.playerControllers.Clear();
        }

        // ---- per frame: run the hooks of changed SyncVars and send dirty SyncVars of every spawned object ----
        internal static void Update()
        {
            if (!s_Active) return;
            foreach (var kv in new List<KeyValuePair<NetworkInstanceId, NetworkIdentity>>(s_Objects))
            {
                var uv = kv.Value;
                if (uv == null || uv.gameObject == null) { s_Objects.Remove(kv.Key); continue; }
                try
                {
                    foreach (var comp in uv.Behaviours)
                        if (comp != null) comp.RunSyncVarHooks();
                    uv.UNetUpdate();
                }
                catch (Exception e) { Debug.LogException(e, uv); }
            }
        }
    }

    // ---- engine-internal messages ----
    internal class SpawnMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public NetworkHash128 assetId;
        public NetworkSceneId sceneId;
        public Vector3 position;
        public Quaternion rotation;
        public byte[] payload;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            assetId = reader.ReadNetworkHash128();
            sceneId = reader.ReadSceneId();
            position = reader.ReadVector3();
            payload = reader.ReadBytesAndSize();
            rotation = reader.ReadQuaternion();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(assetId);
            writer.Write(sceneId);
            writer.Write(position);
            writer.WriteBytesFull(payload);
            writer.Write(rotation);
        }
    }

    internal class ObjectDestroyMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public override void Deserialize(NetworkReader reader) { netId = reader.ReadNetworkId(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(netId); }
    }

    internal class SpawnFinishedMessage : MessageBase
    {
        public uint state;
        public override void Deserialize(NetworkReader reader) { state = reader.ReadPackedUInt32(); }
        public override void Serialize(NetworkWriter writer) { writer.WritePackedUInt32(state); }
    }

    internal class OwnerMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public short playerControllerId;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            playerControllerId = (short)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.WritePackedUInt32((uint)playerControllerId);
        }
    }

    internal class ClientAuthorityMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public bool authority;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            authority = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(authority);
        }
    }
}
