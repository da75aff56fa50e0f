// Stand-in for the Unity engine's UNet SyncList<T> and its int/uint/float kinds: a list that the server changes and whose changes are sent as messages to its observers, so the game's scripts run outside the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public abstract class SyncList<T> : IList<T>
    {
        public delegate void SyncListChanged(Operation op, int itemIndex);

        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }

        readonly List<T> m_Objects = new List<T>();
        NetworkBehaviour m_Behaviour;
        int m_CmdHash;
        SyncListChanged m_Callback;

        public int Count => m_Objects.Count;
        public bool IsReadOnly => false;
        public SyncListChanged Callback { get => m_Callback; set => m_Callback = value; }

        protected abstract void SerializeItem(NetworkWriter writer, T item);
        protected abstract T DeserializeItem(NetworkReader reader);

        public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
        {
            m_Behaviour = beh;
            m_CmdHash = cmdHash;
        }

        protected void SendMsg(Operation op, int itemIndex, T item)
        {
            if (m_Behaviour == null) return;
            var uv = m_Behaviour.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                if (LogFilter.logError) Debug.LogError("SyncList not initialized");
                return;
            }
            if (!uv.isServer) return;
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.SyncList);
            writer.Write(uv.netId);
            writer.WritePackedUInt32((uint)m_CmdHash);
            writer.Write((byte)op);
            writer.WritePackedUInt32((uint)itemIndex);
            SerializeItem(writer, item);
            writer.FinishMessage();
            // a client of this process that shares this list hears the change here, once
            bool shared = m_Behaviour.isServer && m_Behaviour.isClient;
            int serial = NetworkServer.NewBroadcast(shared);
            if (shared) m_Callback?.Invoke(op, itemIndex);
            NetworkServer.SendBytesToReadyInternal(uv.gameObject, writer.ToArray(), m_Behaviour.GetNetworkChannel(), serial);
        }

        protected void SendMsg(Operation op, int itemIndex) => SendMsg(op, itemIndex, default(T));

        // Applies a change received from the server (a list on an object this process also serves already holds it).
        public void HandleMsg(NetworkReader reader)
        {
            var op = (Operation)reader.ReadByte();
            int itemIndex = (int)reader.ReadPackedUInt32();
            T item = DeserializeItem(reader);
            bool shared = m_Behaviour != null && m_Behaviour.isServer;
            if (!shared)
            {
                switch (op)
                {
                    case Operation.OP_ADD: m_Objects.Add(item); break;
                    case Operation.OP_CLEAR: m_Objects.Clear(); break;
                    case Operation.OP_INSERT: m_Objects.Insert(itemIndex, item); break;
                    case Operation.OP_REMOVE: m_Objects.Remove(item); break;
                    case Operation.OP_REMOVEAT: m_Objects.RemoveAt(itemIndex); break;
                    case Operation.OP_SET:
                    case Operation.OP_DIRTY: m_Objects[itemIndex] = item; break;
                }
            }
            m_Callback?.Invoke(op, itemIndex);
        }

        internal void AddInternal(T item) => m_Objects.Add(item);
        internal void ClearInternal() => m_Objects.Clear();

        public void Add(T item)
        {
            m_Objects.Add(item);
            SendMsg(Operation.OP_ADD, m_Objects.Count - 1, item);
        }

        public void Clear()
        {
            m_Objects.Clear();
            SendMsg(Operation.OP_CLEAR, 0);
        }

        public bool Contains(T item) => m_Objects.Contains(item);
        public void CopyTo(T[] array, int index) => m_Objects.CopyTo(array, index);
        public int IndexOf(T item) => m_Objects.IndexOf(item);

        public void Insert(int index, T item)
        {
            m_Objects.Insert(index, item);
            SendMsg(Operation.OP_INSERT, index, item);
        }

        public bool Remove(T item)
        {
            bool result = m_Objects.Remove(item);
            if (result) SendMsg(Operation.OP_REMOVE, 0, item);
            return result;
        }

        public void RemoveAt(int index)
        {
            m_Objects.RemoveAt(index);
            SendMsg(Operation.OP_REMOVEAT, index);
        }

        public T this[int i]
        {
            get => m_Objects[i];
            set
            {
                bool changed = m_Objects[i] == null ? value != null : !m_Objects[i].Equals(value);
                m_Objects[i] = value;
                if (changed) SendMsg(Operation.OP_SET, i, value);
            }
        }

        public IEnumerator<T> GetEnumerator() => m_Objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SyncListFloat : SyncList<float>
    {
        protected override void SerializeItem(NetworkWriter writer, float item) => writer.Write(item);
        protected override float DeserializeItem(NetworkReader reader) => reader.ReadSingle();

        public static void ReadReference(NetworkReader reader, SyncListFloat syncList)
        {
            ushort count = reader.ReadUInt16();
            syncList.ClearInternal();
            for (int i = 0; i < count; i++) syncList.AddInternal(reader.ReadSingle());
        }

        public static void WriteInstance(NetworkWriter writer, SyncListFloat items)
        {
            writer.Write((ushort)items.Count);
            foreach (var item in items) writer.Write(item);
        }
    }

    public class SyncListInt : SyncList<int>
    {
        protected override void SerializeItem(NetworkWriter writer, int item) => writer.WritePackedUInt32((uint)item);
        protected override int DeserializeItem(NetworkReader reader) => (int)reader.ReadPackedUInt32();
    }

    public class SyncListUInt : SyncList<uint>
    {
        protected override void SerializeItem(NetworkWriter writer, uint item) => writer.WritePackedUInt32(item);
        protected override uint DeserializeItem(NetworkReader reader) => reader.ReadPackedUInt32();
    }
}
