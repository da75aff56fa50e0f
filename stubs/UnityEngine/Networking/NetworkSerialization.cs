// Stand-in for the Unity engine's UNet serialization: NetworkWriter/NetworkReader (little-endian bytes, packed integers), MessageBase, NetworkMessage and the system messages, so the game's scripts run outside the engine.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        const int k_MaxStringLength = 1024 * 32;
        byte[] m_Buffer;
        int m_Pos;

        public NetworkWriter() { m_Buffer = new byte[64]; }

        public byte[] ToArray()
        {
            var copy = new byte[m_Pos];
            Buffer.BlockCopy(m_Buffer, 0, copy, 0, m_Pos);
            return copy;
        }

        public void SeekZero() { m_Pos = 0; }

        public void StartMessage(short msgType)
        {
            SeekZero();
            Write((short)0);
            Write(msgType);
        }

        // Writes the body length (everything after the 4-byte header) into the header.
        public void FinishMessage()
        {
            int body = m_Pos - 4;
            if (body < 0) body = 0;
            m_Buffer[0] = (byte)(body & 0xff);
            m_Buffer[1] = (byte)((body >> 8) & 0xff);
        }

        void Grow(int extra)
        {
            int need = m_Pos + extra;
            if (need <= m_Buffer.Length) return;
            int size = Math.Max(need, m_Buffer.Length * 2);
            Array.Resize(ref m_Buffer, size);
        }

        void Put(byte b) { Grow(1); m_Buffer[m_Pos++] = b; }

        void PutLE(ulong v, int bytes)
        {
            Grow(bytes);
            for (int i = 0; i < bytes; i++) m_Buffer[m_Pos++] = (byte)(v >> (8 * i));
        }

        // Variable-length unsigned integers: 1 byte up to 240, 2 up to 2287, 3 up to 67823, then a length byte and 3..8 bytes.
        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);

        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240) { Put((byte)value); return; }
            if (value <= 2287)
            {
                Put((byte)((value - 240) / 256 + 241));
                Put((byte)((value - 240) % 256));
                return;
            }
            if (value <= 67823)
            {
                Put(249);
                Put((byte)((value - 2288) / 256));
                Put((byte)((value - 2288) % 256));
                return;
            }
            int n = 3;
            while (n < 8 && value >= (1UL << (8 * n))) n++;
            Put((byte)(250 + n - 3));
            PutLE(value, n);
        }

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(NetworkSceneId value) => WritePackedUInt32(value.Value);
        public void Write(byte value) => Put(value);
        public void Write(short value) => PutLE((ushort)value, 2);
        public void Write(ushort value) => PutLE(value, 2);
        public void Write(int value) => PutLE((uint)value, 4);
        public void Write(uint value) => PutLE(value, 4);
        public void Write(float value) => Write(BitConverter.SingleToUInt32Bits(value));
        public void Write(bool value) => Put((byte)(value ? 1 : 0));

        public void Write(string value)
        {
            if (value == null) { Write((ushort)0); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= k_MaxStringLength)
                throw new IndexOutOfRangeException("Serialize(string) too long: " + bytes.Length);
            Write((ushort)bytes.Length);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null || count <= 0) return;
            Grow(count);
            Buffer.BlockCopy(buffer, offset, m_Buffer, m_Pos, count);
            m_Pos += count;
        }

        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count <= 0) { Write((ushort)0); return; }
            if (count > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter WriteBytesAndSize: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
            Write((ushort)count);
            Write(buffer, 0, count);
        }

        public void WriteBytesFull(byte[] buffer) => WriteBytesAndSize(buffer, buffer == null ? 0 : buffer.Length);

        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(Quaternion v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }

        public void Write(NetworkHash128 value)
        {
            var b = value.ToBytes();
            Write(b, 0, 16);
        }
    }

    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        readonly int m_Length;
        int m_Pos;

        public NetworkReader() : this(new byte[0]) { }

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer ?? new byte[0];
            m_Length = m_Buffer.Length;
        }

        public uint Position => (uint)m_Pos;

        internal void Seek(int pos) { m_Pos = pos; }

        byte Get()
        {
            if (m_Pos >= m_Length)
                throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
            return m_Buffer[m_Pos++];
        }

        ulong GetLE(int bytes)
        {
            if (m_Pos + bytes > m_Length)
                throw new IndexOutOfRangeException("NetworkReader: read of " + bytes + " bytes out of range:" + ToString());
            ulong v = 0;
            for (int i = 0; i < bytes; i++) v |= (ulong)m_Buffer[m_Pos++] << (8 * i);
            return v;
        }

        public uint ReadPackedUInt32()
        {
            ulong v = ReadPackedUInt64();
            if (v > uint.MaxValue) throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + v);
            return (uint)v;
        }

        public ulong ReadPackedUInt64()
        {
            byte a0 = Get();
            if (a0 < 241) return a0;
            if (a0 <= 248) return 240 + 256 * (ulong)(a0 - 241) + Get();
            if (a0 == 249)
            {
                byte a1 = Get(), a2 = Get();
                return 2288 + 256 * (ulong)a1 + a2;
            }
            return GetLE(a0 - 250 + 3);
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public NetworkSceneId ReadSceneId() => new NetworkSceneId(ReadPackedUInt32());
        public byte ReadByte() => Get();
        public sbyte ReadSByte() => (sbyte)Get();
        public short ReadInt16() => (short)GetLE(2);
        public ushort ReadUInt16() => (ushort)GetLE(2);
        public int ReadInt32() => (int)GetLE(4);
        public uint ReadUInt32() => (uint)GetLE(4);
        public long ReadInt64() => (long)GetLE(8);
        public ulong ReadUInt64() => GetLE(8);
        /// <summary>
        /// This stub reads a char as two little-endian bytes. Unity's NetworkReader.ReadChar reads
        /// a single byte, so a char written by Unity's writer would not read back the same here.
        /// </summary>
        public float ReadSingle() => BitConverter.UInt32BitsToSingle((uint)GetLE(4));
        public double ReadDouble() => BitConverter.UInt64BitsToDouble(GetLE(8));
        public char ReadChar() => (char)GetLE(2);
        public bool ReadBoolean() => Get() == 1;

        public decimal ReadDecimal() => new decimal(new[] { ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32() });

        public string ReadString()
        {
            int n = ReadUInt16();
            if (n == 0) return string.Empty;
            var s = Encoding.UTF8.GetString(ReadBytes(n));
            return s;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0) throw new IndexOutOfRangeException("NetworkReader ReadBytes " + count);
            if (m_Pos + count > m_Length)
                throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + ToString());
            var b = new byte[count];
            Buffer.BlockCopy(m_Buffer, m_Pos, b, 0, count);
            m_Pos += count;
            return b;
        }

        public byte[] ReadBytesAndSize()
        {
            int n = ReadUInt16();
            return n == 0 ? new byte[0] : ReadBytes(n);
        }

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(Get(), Get(), Get(), Get());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Rect ReadRect() => new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkHash128 ReadNetworkHash128() => NetworkHash128.FromBytes(ReadBytes(16));

        public NetworkIdentity ReadNetworkIdentity()
        {
            var go = ReadGameObject();
            return go == null ? null : go.GetComponent<NetworkIdentity>();
        }

        public Transform ReadTransform()
        {
            var go = ReadGameObject();
            return go == null ? null : go.transform;
        }

        public GameObject ReadGameObject()
        {
            var id = ReadNetworkId();
            if (id.IsEmpty()) return null;
            // When the server is active and has no object with this id, this stub falls back to
            // ClientScene. Unity's reader looks only in NetworkServer in that case and returns
            // null.
            GameObject go = NetworkServer.active ? NetworkServer.FindLocalObject(id) : null;
            if (go == null) go = ClientScene.FindLocalObject(id);
            if (go == null && LogFilter.logDebug) Debug.Log("ReadGameObject netId:" + id + " go: null");
            return go;
        }

        public override string ToString() => "NetBuf sz:" + m_Length + " pos:" + m_Pos;
    }

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);
    public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);
    public delegate void UnSpawnDelegate(GameObject spawned);

    public class NetworkMessage
    {
        public const int MaxMessageSize = (64 * 1024) - 1;

        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        // Sequence number of an object-directed broadcast (Rpc, SyncList, UpdateVars), so that in-process
        // clients sharing the server's objects apply it once.
        internal int serial;


        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase => msg.Deserialize(reader);
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;
        public StringMessage() { }
        public StringMessage(string v) { value = v; }
        public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
    }

    public class EmptyMessage : MessageBase
    {
        public override void Deserialize(NetworkReader reader) { }
        public override void Serialize(NetworkWriter writer) { }
    }

    public class ErrorMessage : MessageBase
    {
        public int errorCode;
        public override void Deserialize(NetworkReader reader) { errorCode = reader.ReadUInt16(); }
        public override void Serialize(NetworkWriter writer) { writer.Write((ushort)errorCode); }
    }

    public class ReadyMessage : EmptyMessage { }

    public class NotReadyMessage : EmptyMessage { }

    public class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public int msgSize;
        public byte[] msgData;

        public override void Deserialize(NetworkReader reader)
        {
            playerControllerId = (short)reader.ReadUInt16();
            msgData = reader.ReadBytesAndSize();
            msgSize = msgData == null ? 0 : msgData.Length;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((ushort)playerControllerId);
            writer.WriteBytesAndSize(msgData, msgSize);
        }
    }

    public class RemovePlayerMessage : MessageBase
    {
        public short playerControllerId;
        public override void Deserialize(NetworkReader reader) { playerControllerId = (short)reader.ReadUInt16(); }
        public override void Serialize(NetworkWriter writer) { writer.Write((ushort)playerControllerId); }
    }

    public class PeerAuthorityMessage : MessageBase
    {
        public int connectionId;
        public NetworkInstanceId netId;
        public bool authorityState;

        public override void Deserialize(NetworkReader reader)
        {
            connectionId = (int)reader.ReadPackedUInt32();
            netId = reader.ReadNetworkId();
            authorityState = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)connectionId);
            writer.Write(netId);
            writer.Write(authorityState);
        }
    }

    public struct PeerInfoPlayer
    {
        public NetworkInstanceId netId;
        public short playerControllerId;
    }

    public class PeerInfoMessage : MessageBase
    {
        public int connectionId;
        public string address;
        public int port;
        public bool isHost;
        public bool isYou;
        public PeerInfoPlayer[] playerIds;

        public override void Deserialize(NetworkReader reader)
        {
            connectionId = (int)reader.ReadPackedUInt32();
            address = reader.ReadString();
            port = (int)reader.ReadPackedUInt32();
            isHost = reader.ReadBoolean();
            isYou = reader.ReadBoolean();
            uint n = reader.ReadPackedUInt32();
            if (n > 0)
            {
                playerIds = new PeerInfoPlayer[n];
                for (int i = 0; i < n; i++)
                    playerIds[i] = new PeerInfoPlayer { netId = reader.ReadNetworkId(), playerControllerId = (short)reader.ReadPackedUInt32() };
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)connectionId);
            writer.Write(address);
            writer.WritePackedUInt32((uint)port);
            writer.Write(isHost);
            writer.Write(isYou);
            if (playerIds == null) { writer.WritePackedUInt32(0); return; }
            writer.WritePackedUInt32((uint)playerIds.Length);
            foreach (var p in playerIds)
            {
                writer.Write(p.netId);
                writer.WritePackedUInt32((uint)p.playerControllerId);
            }
        }

        public override string ToString() => "PeerInfo conn:" + connectionId + " addr:" + address + ":" + port + " host:" + isHost + " isYou:" + isYou;
    }

    public class PeerListMessage : MessageBase
    {
        public PeerInfoMessage[] peers;
        public int oldServerConnectionId;

        public override void Deserialize(NetworkReader reader)
        {
            oldServerConnectionId = (int)reader.ReadPackedUInt32();
            int n = reader.ReadUInt16();
            peers = new PeerInfoMessage[n];
            for (int i = 0; i < n; i++)
            {
                peers[i] = new PeerInfoMessage();
                peers[i].Deserialize(reader);
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)oldServerConnectionId);
            writer.Write((ushort)(peers == null ? 0 : peers.Length));
            if (peers != null) foreach (var p in peers) p.Serialize(writer);
        }
    }
}
