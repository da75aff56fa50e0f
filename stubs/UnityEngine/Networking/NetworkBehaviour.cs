// Stand-in for the Unity engine's UNet NetworkBehaviour: network state of a script, SyncVar dirty bits and hooks, and Command/ClientRpc dispatch through registered delegates or, lacking the post-compile weaver, by reflection, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    [AddComponentMenu("")]
    public class NetworkBehaviour : MonoBehaviour
    {
        uint m_SyncVarDirtyBits;
        float m_LastSendTime;
        bool m_SyncVarGuard;
        NetworkIdentity m_MyView;

        const float k_DefaultSendInterval = 0.1f;

        public bool isServer => myView != null && myView.isServer;
        public bool isClient => myView != null && myView.isClient;
        public bool isLocalPlayer => myView != null && myView.isLocalPlayer;
        public bool hasAuthority => myView != null && myView.hasAuthority;
        public NetworkInstanceId netId => myView == null ? NetworkInstanceId.Zero : myView.netId;
        public NetworkConnection connectionToServer => myView?.connectionToServer;
        public NetworkConnection connectionToClient => myView?.connectionToClient;
        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
        protected bool syncVarHookGuard { get => m_SyncVarGuard; set => m_SyncVarGuard = value; }

        NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null)
                {
                    m_MyView = GetComponent<NetworkIdentity>();
                    if (m_MyView == null && LogFilter.logError) Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
                }
                return m_MyView;
            }
        }

        // ---- SyncVars ----
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            bool changed = value == null ? fieldValue != null : !value.Equals(fieldValue);
            if (!changed) return;
            fieldValue = value;
            SetDirtyBit(dirtyBit);
        }

        public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }

        // ---- SyncVar hooks: lacking a weaver, a hooked field written in source form is watched from frame to frame ----
        sealed class HookedSyncVar { public FieldInfo field; public MethodInfo hook; }
        static readonly Dictionary<Type, List<HookedSyncVar>> s_HookedSyncVars = new Dictionary<Type, List<HookedSyncVar>>();
        object[] m_SyncVarValues;

        // The [SyncVar(hook = ...)] fields of a type and their hooks; a field with its weaver-form setter
        // (a Network<field> property, which calls the hook itself) is left out.
        static List<HookedSyncVar> HookedSyncVars(Type type)
        {
            lock (s_HookedSyncVars)
            {
                if (s_HookedSyncVars.TryGetValue(type, out var list)) return list;
                list = new List<HookedSyncVar>();
                const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(declared))
                    {
                        var hookName = ((SyncVarAttribute)Attribute.GetCustomAttribute(f, typeof(SyncVarAttribute)))?.hook;
                        if (string.IsNullOrEmpty(hookName) || t.GetProperty("Network" + f.Name, declared) != null) continue;
                        MethodInfo hook = null;
                        for (var h = t; h != null && hook == null; h = h.BaseType)
                            foreach (var m in h.GetMethods(declared))
                                if (m.Name == hookName && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(f.FieldType)) { hook = m; break; }
                        if (hook != null) list.Add(new HookedSyncVar { field = f, hook = hook });
                        else if (LogFilter.logError) Debug.LogError("No SyncVar hook " + hookName + " on " + t.Name + " for " + f.Name);
                    }
                s_HookedSyncVars[type] = list;
                return list;
            }
        }

        // At spawn: the values a client starts from, no hook called.
        internal void TakeSyncVarValues()
        {
            var vars = HookedSyncVars(GetType());
            m_SyncVarValues = new object[vars.Count];
            for (int i = 0; i < vars.Count; i++) m_SyncVarValues[i] = vars[i].field.GetValue(this);
        }

        // Each frame, with a client active: a value changed since reaches its hook with the old one back in the field,
        // then is stored unless the hook stored one itself.
        internal void RunSyncVarHooks()
        {
            if (m_SyncVarValues == null) return;
            var vars = HookedSyncVars(GetType());
            for (int i = 0; i < vars.Count; i++)
            {
                var field = vars[i].field;
                object old = m_SyncVarValues[i], value = field.GetValue(this);
                if (Equals(old, value)) continue;
                if (NetworkClient.active)
                {
                    field.SetValue(this, old);
                    try { vars[i].hook.Invoke(this, new[] { value }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
                    if (Equals(field.GetValue(this), old)) field.SetValue(this, value);
                }
                m_SyncVarValues[i] = field.GetValue(this);
            }
        }

        public void ClearAllDirtyBits()
        {
            m_LastSendTime = Time.time;
            m_SyncVarDirtyBits = 0;
        }

        internal int GetDirtyChannel()
        {
            if (Time.time - m_LastSendTime >= GetNetworkSendInterval() && m_SyncVarDirtyBits != 0) return GetNetworkChannel();
            return -1;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        // ---- settings (read from [NetworkSettings], as the weaver would have compiled them in) ----
        public virtual int GetNetworkChannel()
        {
            var s = (NetworkSettingsAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NetworkSettingsAttribute), true);
            return s != null ? s.channel : Channels.DefaultReliable;
        }

        public virtual float GetNetworkSendInterval()
        {
            var s = (NetworkSettingsAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NetworkSettingsAttribute), true);
            return s != null ? s.sendInterval : k_DefaultSendInterval;
        }

        // ---- callbacks ----
        public virtual void PreStartClient() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
        public virtual void OnNetworkDestroy() { }
        public virtual void OnSetLocalVisibility(bool vis) { }
        public virtual bool OnCheckObserver(NetworkConnection conn) => true;
        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) => false;

        // ---- remote calls ----
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        enum UNetInvokeType { Command, ClientRpc, SyncEvent, SyncList }

        class Invoker
        {
            public UNetInvokeType invokeType;
            public Type invokeClass;
            public CmdDelegate invokeFunction;
            public string name;
        }

        static readonly Dictionary<int, Invoker> s_CmdHandlerDelegates = new Dictionary<int, Invoker>();

        static void Register(UNetInvokeType kind, Type invokeClass, int cmdHash, CmdDelegate func, string name)
        {
            lock (s_CmdHandlerDelegates)
            {
                // A second registration of a hash is dropped silently, even with another function;
                // Unity logs an error when two functions share a hash.
                if (s_CmdHandlerDelegates.ContainsKey(cmdHash)) return;
                s_CmdHandlerDelegates[cmdHash] = new Invoker { invokeType = kind, invokeClass = invokeClass, invokeFunction = func, name = name };
            }
        }

        public static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(UNetInvokeType.Command, invokeClass, cmdHash, func, func?.Method.Name);
        public static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(UNetInvokeType.ClientRpc, invokeClass, cmdHash, func, func?.Method.Name);
        public static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(UNetInvokeType.SyncList, invokeClass, cmdHash, func, func?.Method.Name);

        internal static bool GetInvoker(int cmdHash, out Type invokeClass, out CmdDelegate invokeFunction)
        {
            lock (s_CmdHandlerDelegates)
            {
                if (s_CmdHandlerDelegates.TryGetValue(cmdHash, out var inv))
                {
                    invokeClass = inv.invokeClass;
                    invokeFunction = inv.invokeFunction;
                    return true;
                }
            }
            invokeClass = null;
            invokeFunction = null;
            return false;
        }

        internal static string GetCmdHashHandlerName(int cmdHash)
        {
            lock (s_CmdHandlerDelegates)
                return s_CmdHandlerDelegates.TryGetValue(cmdHash, out var inv) ? inv.invokeType + ":" + inv.name : cmdHash.ToString();
        }

        // Lacking a weaver, a call whose hash nobody registered is bound by name to the method (e.g. CmdFire),
        // whose arguments are read back in order from the message by their declared types.
        void EnsureInvoker(UNetInvokeType kind, NetworkWriter writer, string name)
        {
            int hash;
            try
            {
                var r = new NetworkReader(writer.ToArray());
                r.Seek(4);
                hash = (int)r.ReadPackedUInt32();
            }
            catch (Exception) { return; }
            lock (s_CmdHandlerDelegates)
                if (s_CmdHandlerDelegates.ContainsKey(hash)) return;
            var method = FindMethod(GetType(), name);
            if (method == null)
            {
                if (LogFilter.logError) Debug.LogError("No method " + name + " on " + GetType().Name + " for an unregistered " + kind);
                return;
            }
            Register(kind, method.DeclaringType, hash, (obj, reader) =>
            {
                var ps = method.GetParameters();
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) args[i] = ReadArgument(reader, ps[i].ParameterType);
                try { method.Invoke(obj, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, obj); }
            }, name);
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name) return m;
            return null;
        }

        internal static object ReadArgument(NetworkReader r, Type t)
        {
            if (t.IsEnum) return Enum.ToObject(t, ReadArgument(r, Enum.GetUnderlyingType(t)));
            if (t == typeof(int)) return r.ReadInt32();
            if (t == typeof(uint)) return r.ReadUInt32();
            if (t == typeof(short)) return r.ReadInt16();
            if (t == typeof(ushort)) return r.ReadUInt16();
            if (t == typeof(byte)) return r.ReadByte();
            if (t == typeof(sbyte)) return r.ReadSByte();
            if (t == typeof(long)) return r.ReadInt64();
            if (t == typeof(ulong)) return r.ReadUInt64();
            if (t == typeof(float)) return r.ReadSingle();
            if (t == typeof(double)) return r.ReadDouble();
            if (t == typeof(decimal)) return r.ReadDecimal();
            if (t == typeof(bool)) return r.ReadBoolean();
            if (t == typeof(char)) return r.ReadChar();
            if (t == typeof(string)) return r.ReadString();
            if (t == typeof(byte[])) return r.ReadBytesAndSize();
            if (t == typeof(Vector2)) return r.ReadVector2();
            if (t == typeof(Vector3)) return r.ReadVector3();
            if (t == typeof(Vector4)) return r.ReadVector4();
            if (t == typeof(Quaternion)) return r.ReadQuaternion();
            if (t == typeof(Color)) return r.ReadColor();
            if (t == typeof(Color32)) return r.ReadColor32();
            if (t == typeof(Rect)) return r.ReadRect();
            if (t == typeof(NetworkInstanceId)) return r.ReadNetworkId();
            if (t == typeof(NetworkSceneId)) return r.ReadSceneId();
            if (t == typeof(NetworkHash128)) return r.ReadNetworkHash128();
            if (t == typeof(GameObject)) return r.ReadGameObject();
            if (t == typeof(Transform)) return r.ReadTransform();
            if (t == typeof(NetworkIdentity)) return r.ReadNetworkIdentity();
            if (typeof(MessageBase).IsAssignableFrom(t))
            {
                var msg = (MessageBase)Activator.CreateInstance(t);
                msg.Deserialize(r);
                return msg;
            }
            if (t.IsArray)
            {
                int n = r.ReadUInt16();
                var arr = Array.CreateInstance(t.GetElementType(), n);
                for (int i = 0; i < n; i++) arr.SetValue(ReadArgument(r, t.GetElementType()), i);
                return arr;
            }
            if (t.IsValueType)
            {
                object boxed = Activator.CreateInstance(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public)) f.SetValue(boxed, ReadArgument(r, f.FieldType));
                return boxed;
            }
            throw new ArgumentException("Cannot read a " + t + " from a network message");
        }

        // Sends a Command (a message the game's code has already written) from this client to the server.
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            var owner = myView?.clientAuthorityOwner ?? myView?.connectionToClient;
            // Besides the local player or an object with authority, which is all Unity lets
            // through, a command also goes out when the object's owner is a remote client of this
            // process, from that client's end of the link.
            bool remoteOwner = owner != null && !owner.m_IsLocal && owner.m_Peer != null;
            if (!(isLocalPlayer || hasAuthority || remoteOwner))
            {
                if (LogFilter.logWarn) Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            var conn = remoteOwner ? owner.m_Peer : ClientScene.readyConnection;
            if (conn == null)
            {
                if (LogFilter.logError) Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            EnsureInvoker(UNetInvokeType.Command, writer, cmdName);
            conn.SendRaw(writer.ToArray(), channelId, 0);
        }

        // Sends a ClientRpc (already written) from the server to every ready observer of this object.
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                if (LogFilter.logWarn) Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            EnsureInvoker(UNetInvokeType.ClientRpc, writer, rpcName);
            NetworkServer.SendBytesToReadyInternal(gameObject, writer.ToArray(), channelId, NetworkServer.NewBroadcast(false));
        }
    }
}
