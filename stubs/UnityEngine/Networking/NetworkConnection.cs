// Stand-in for the Unity engine's UNet NetworkConnection and PlayerController: one end of an in-process link that writes, carries and dispatches messages, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public float lastMessageTime;
        public bool logNetworkMessages;
        public NetworkError lastError;

        readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
        HashSet<NetworkInstanceId> m_ClientOwnedObjects;
        internal readonly HashSet<NetworkIdentity> m_VisList = new HashSet<NetworkIdentity>();
        Dictionary<short, NetworkMessageDelegate> m_Handlers;

        internal NetworkConnection m_Peer;       // the other end of the link
        internal bool m_Connected;
        internal bool m_ServerSide;              // owned by NetworkServer (else by a NetworkClient)
        internal bool m_IsLocal;                 // the host's own link between its server and local client
        internal NetworkClient m_Client;         // client-side ends: their NetworkClient
        internal int m_MsgsOut, m_MsgsIn, m_BytesOut, m_BytesIn;
        bool m_Disposed;

        public List<PlayerController> playerControllers => m_PlayerControllers;
        public HashSet<NetworkInstanceId> clientOwnedObjects => m_ClientOwnedObjects;
        public bool isConnected => m_Connected;

        public NetworkConnection() { }

        public void Dispose()
        {
            m_Disposed = true;
            GC.SuppressFinalize(this);
        }

        // Closes the link; the other end is told on the next frame.
        public void Disconnect()
        {
            address = string.Empty;
            isReady = false;
            ClientScene.HandleClientDisconnect(this);
            if (m_IsLocal) return;   // the host's own link is closed by stopping the host
            if (!m_Connected) return;
            if (m_ServerSide) NetworkServer.CloseRemote(this);
            else if (m_Client != null) m_Client.CloseFromClient();
            RemoveObservers();
        }

        internal void RemoveObservers()
        {
            foreach (var uv in new List<NetworkIdentity>(m_VisList)) uv.RemoveObserverInternal(this);
            m_VisList.Clear();
        }

        internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers) { m_Handlers = handlers; }


        public bool InvokeHandlerNoData(short msgType) => InvokeHandler(msgType, null, 0);

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            var msg = new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId };
            return InvokeHandler(msg);
        }

        public bool InvokeHandler(NetworkMessage netMsg)
        {
            if (m_Handlers != null && m_Handlers.TryGetValue(netMsg.msgType, out var handler) && handler != null)
            {
                handler(netMsg);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where the delay is passed on to each channel's
        /// buffer, so messages are never held back to be batched.
        /// </summary>
        public void SetMaxDelay(float seconds) { }

        public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, channelId);
        }

        public virtual bool SendWriter(NetworkWriter writer, int channelId) => SendRaw(writer.ToArray(), channelId, 0);

        internal bool SendRaw(byte[] bytes, int channelId, int serial)
        {
            if (!m_Connected || m_Peer == null)
            {
                if (LogFilter.logDebug) Debug.Log("NetworkConnection send on a closed connection " + connectionId);
                return false;
            }
            if (bytes.Length > NetworkMessage.MaxMessageSize + 4)
            {
                if (LogFilter.logError) Debug.LogError("NetworkConnection:SendBytes cannot send packet larger than " + NetworkMessage.MaxMessageSize + " bytes");
                return false;
            }
            m_MsgsOut++;
            m_BytesOut += bytes.Length;
            return Loopback.Send(this, bytes, channelId, serial);
        }

        // Splits received bytes into messages (2-byte size, 2-byte id, body) and hands each to its handler.
        internal void TransportReceive(byte[] bytes, int numBytes, int channelId, int serial)
        {
            var reader = new NetworkReader(bytes);
            while (reader.Position + 4 <= numBytes)
            {
                int start = (int)reader.Position;
                ushort size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                int end = start + 4 + size;
                if (end > numBytes) end = numBytes;
                var body = new byte[end - start - 4];
                Buffer.BlockCopy(bytes, start + 4, body, 0, body.Length);
                reader.Seek(end);
                m_MsgsIn++;
                m_BytesIn += size + 4;
                lastMessageTime = Time.time;
                if (logNetworkMessages) Debug.Log("ConnectionRecv con:" + connectionId + " bytes:" + size + " msgId:" + msgType);
                var msg = new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(body), channelId = channelId, serial = serial };
                if (!InvokeHandler(msg))
                {
                    if (LogFilter.logError) Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                }
            }
        }

        internal void ResetStats() { m_MsgsOut = m_MsgsIn = m_BytesOut = m_BytesIn = 0; }

        internal void AddOwnedObject(NetworkIdentity obj)
        {
            if (m_ClientOwnedObjects == null) m_ClientOwnedObjects = new HashSet<NetworkInstanceId>();
            m_ClientOwnedObjects.Add(obj.netId);
        }

        internal void RemoveOwnedObject(NetworkIdentity obj) { m_ClientOwnedObjects?.Remove(obj.netId); }

        internal void SetPlayerController(PlayerController player)
        {
            while (player.playerControllerId >= m_PlayerControllers.Count) m_PlayerControllers.Add(new PlayerController());
            m_PlayerControllers[player.playerControllerId] = player;
        }

        internal void RemovePlayerController(short playerControllerId)
        {
            for (int i = m_PlayerControllers.Count - 1; i >= 0; i--)
                if (m_PlayerControllers[i].playerControllerId == playerControllerId) { m_PlayerControllers[i] = new PlayerController(); break; }
            // trailing empty slots go, as the engine keeps the list no longer than the highest used id
            while (m_PlayerControllers.Count > 0 && !m_PlayerControllers[m_PlayerControllers.Count - 1].IsValid)
                m_PlayerControllers.RemoveAt(m_PlayerControllers.Count - 1);
        }

        internal bool GetPlayerController(short playerControllerId, out PlayerController playerController)
        {
            playerController = null;
            foreach (var p in m_PlayerControllers)
                if (p.IsValid && p.playerControllerId == playerControllerId) { playerController = p; return true; }
            return false;
        }

        /// <summary>
        /// The channel count is fixed at 2 in this stub, unlike Unity, which reports the number of
        /// channels the connection was set up with.
        /// </summary>
        public override string ToString() =>
            string.Format("hostId: {0} connectionId: {1} isReady: {2} channel count: {3}", hostId, connectionId, isReady, 2);
    }

    public class PlayerController
    {
        public const int MaxPlayersPerClient = 32;

        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController() { }

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid => playerControllerId != -1;

        public override string ToString() =>
            string.Format("ID={0} NetworkIdentity NetID={1} Player={2}", playerControllerId,
                unetView != null ? unetView.netId.ToString() : "null", gameObject != null ? gameObject.name : "null");
    }
}
