// Stand-in for the Third Person Controller library's EventHandler, the named-event bus the game's systems talk through.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// Named events, global or bound to one object, with 0 to 4 typed arguments. Handlers run in
    /// registration order; a handler may register or unregister while an event executes (a copy of
    /// the list is invoked). Executing an event nobody registered does nothing.
    /// </summary>
    public static class EventHandler
    {
        private sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }

        private static readonly object s_Lock = new object();
        private static readonly Dictionary<string, List<Delegate>> s_GlobalEvents = new Dictionary<string, List<Delegate>>();
        private static readonly Dictionary<object, Dictionary<string, List<Delegate>>> s_ObjectEvents =
            new Dictionary<object, Dictionary<string, List<Delegate>>>(new RefComparer());

        private static void Add(object obj, string eventName, Delegate handler)
        {
            if (eventName == null || handler == null) { return; }
            lock (s_Lock) {
                Dictionary<string, List<Delegate>> table;
                if (obj == null) {
                    table = s_GlobalEvents;
                } else if (!s_ObjectEvents.TryGetValue(obj, out table)) {
                    table = new Dictionary<string, List<Delegate>>();
                    s_ObjectEvents.Add(obj, table);
                }
                List<Delegate> list;
                if (!table.TryGetValue(eventName, out list)) {
                    list = new List<Delegate>();
                    table.Add(eventName, list);
                }
                list.Add(handler);
            }
        }

        private static void Remove(object obj, string eventName, Delegate handler)
        {
            if (eventName == null || handler == null) { return; }
            lock (s_Lock) {
                Dictionary<string, List<Delegate>> table;
                if (obj == null) {
                    table = s_GlobalEvents;
                } else if (!s_ObjectEvents.TryGetValue(obj, out table)) {
                    return;
                }
                List<Delegate> list;
                if (!table.TryGetValue(eventName, out list)) { return; }
                for (int i = 0; i < list.Count; ++i) {
                    if (Equals(list[i], handler)) { list.RemoveAt(i); break; }
                }
                if (list.Count == 0) {
                    table.Remove(eventName);
                    if (obj != null && table.Count == 0) { s_ObjectEvents.Remove(obj); }
                }
            }
        }

        private static Delegate[] Handlers(object obj, string eventName)
        {
            if (eventName == null) { return null; }
            lock (s_Lock) {
                Dictionary<string, List<Delegate>> table;
                if (obj == null) {
                    table = s_GlobalEvents;
                } else if (!s_ObjectEvents.TryGetValue(obj, out table)) {
                    return null;
                }
                List<Delegate> list;
                if (!table.TryGetValue(eventName, out list) || list.Count == 0) { return null; }
                return list.ToArray();
            }
        }

        /// <summary>The engine's reset drops the handlers of the objects it destroyed, and the events bound to them.</summary>
        internal static void DropDestroyed()
        {
            lock (s_Lock) {
                Drop(s_GlobalEvents);
                foreach (var obj in new List<object>(s_ObjectEvents.Keys)) {
                    var table = s_ObjectEvents[obj];
                    if (obj is UnityEngine.Object o && !UnityEngine.Object.IsAlive(o)) { table.Clear(); } else { Drop(table); }
                    if (table.Count == 0) { s_ObjectEvents.Remove(obj); }
                }
            }
        }

        private static void Drop(Dictionary<string, List<Delegate>> table)
        {
            foreach (var eventName in new List<string>(table.Keys)) {
                var list = table[eventName];
                list.RemoveAll(d => d.Target is UnityEngine.Object o && !UnityEngine.Object.IsAlive(o));
                if (list.Count == 0) { table.Remove(eventName); }
            }
        }

        /// <summary>
        /// A handler whose parameter types differ from the executed ones (e.g. registered for uint,
        /// executed with an int literal) is still called when the arguments convert.
        /// </summary>
        private static void InvokeLoose(Delegate handler, params object[] args)
        {
            var parameters = handler.Method.GetParameters();
            if (parameters.Length != args.Length) {
                UnityEngine.Debug.LogWarning("EventHandler: handler " + handler.Method.Name + " takes " + parameters.Length + " arguments, the event has " + args.Length + ".");
                return;
            }
            var converted = new object[args.Length];
            for (int i = 0; i < args.Length; ++i) {
                var type = parameters[i].ParameterType;
                var arg = args[i];
                if (arg == null || type.IsInstanceOfType(arg)) {
                    converted[i] = arg;
                } else if (type.IsEnum && arg is IConvertible) {
                    converted[i] = Enum.ToObject(type, arg);
                } else if (arg is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) {
                    converted[i] = Convert.ChangeType(arg, type);
                } else {
                    UnityEngine.Debug.LogWarning("EventHandler: handler " + handler.Method.Name + " can not take a " + arg.GetType().Name + " as argument " + i + ".");
                    return;
                }
            }
            try {
                handler.DynamicInvoke(converted);
            } catch (System.Reflection.TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        #region Global events
        public static void RegisterEvent(string eventName, Action handler) { Add(null, eventName, handler); }
        public static void RegisterEvent<T1>(string eventName, Action<T1> handler) { Add(null, eventName, handler); }
        public static void RegisterEvent<T1, T2>(string eventName, Action<T1, T2> handler) { Add(null, eventName, handler); }
        public static void RegisterEvent<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler) { Add(null, eventName, handler); }
        public static void RegisterEvent<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler) { Add(null, eventName, handler); }

        public static void UnregisterEvent(string eventName, Action handler) { Remove(null, eventName, handler); }
        public static void UnregisterEvent<T1>(string eventName, Action<T1> handler) { Remove(null, eventName, handler); }
        public static void UnregisterEvent<T1, T2>(string eventName, Action<T1, T2> handler) { Remove(null, eventName, handler); }
        public static void UnregisterEvent<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler) { Remove(null, eventName, handler); }
        public static void UnregisterEvent<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler) { Remove(null, eventName, handler); }

        public static void ExecuteEvent(string eventName) { Run(Handlers(null, eventName)); }
        public static void ExecuteEvent<T1>(string eventName, T1 arg1) { Run(Handlers(null, eventName), arg1); }
        public static void ExecuteEvent<T1, T2>(string eventName, T1 arg1, T2 arg2) { Run(Handlers(null, eventName), arg1, arg2); }
        public static void ExecuteEvent<T1, T2, T3>(string eventName, T1 arg1, T2 arg2, T3 arg3) { Run(Handlers(null, eventName), arg1, arg2, arg3); }
        public static void ExecuteEvent<T1, T2, T3, T4>(string eventName, T1 arg1, T2 arg2, T3 arg3, T4 arg4) { Run(Handlers(null, eventName), arg1, arg2, arg3, arg4); }
        #endregion

        #region Events bound to an object
        public static void RegisterEvent(object obj, string eventName, Action handler) { if (obj != null) { Add(obj, eventName, handler); } }
        public static void RegisterEvent<T1>(object obj, string eventName, Action<T1> handler) { if (obj != null) { Add(obj, eventName, handler); } }
        public static void RegisterEvent<T1, T2>(object obj, string eventName, Action<T1, T2> handler) { if (obj != null) { Add(obj, eventName, handler); } }
        public static void RegisterEvent<T1, T2, T3>(object obj, string eventName, Action<T1, T2, T3> handler) { if (obj != null) { Add(obj, eventName, handler); } }

        public static void UnregisterEvent(object obj, string eventName, Action handler) { if (obj != null) { Remove(obj, eventName, handler); } }
        public static void UnregisterEvent<T1>(object obj, string eventName, Action<T1> handler) { if (obj != null) { Remove(obj, eventName, handler); } }
        public static void UnregisterEvent<T1, T2>(object obj, string eventName, Action<T1, T2> handler) { if (obj != null) { Remove(obj, eventName, handler); } }
        public static void UnregisterEvent<T1, T2, T3>(object obj, string eventName, Action<T1, T2, T3> handler) { if (obj != null) { Remove(obj, eventName, handler); } }

        public static void ExecuteEvent(object obj, string eventName) { if (obj != null) { Run(Handlers(obj, eventName)); } }
        public static void ExecuteEvent<T1>(object obj, string eventName, T1 arg1) { if (obj != null) { Run(Handlers(obj, eventName), arg1); } }
        public static void ExecuteEvent<T1, T2>(object obj, string eventName, T1 arg1, T2 arg2) { if (obj != null) { Run(Handlers(obj, eventName), arg1, arg2); } }
        #endregion

        #region Invocation
        private static void Run(Delegate[] handlers)
        {
            if (handlers == null) { return; }
            for (int i = 0; i < handlers.Length; ++i) {
                var h = handlers[i] as Action;
                if (h != null) { h(); } else { InvokeLoose(handlers[i]); }
            }
        }

        private static void Run<T1>(Delegate[] handlers, T1 arg1)
        {
            if (handlers == null) { return; }
            for (int i = 0; i < handlers.Length; ++i) {
                var h = handlers[i] as Action<T1>;
                if (h != null) { h(arg1); } else { InvokeLoose(handlers[i], arg1); }
            }
        }

        private static void Run<T1, T2>(Delegate[] handlers, T1 arg1, T2 arg2)
        {
            if (handlers == null) { return; }
            for (int i = 0; i < handlers.Length; ++i) {
                var h = handlers[i] as Action<T1, T2>;
                if (h != null) { h(arg1, arg2); } else { InvokeLoose(handlers[i], arg1, arg2); }
            }
        }

        private static void Run<T1, T2, T3>(Delegate[] handlers, T1 arg1, T2 arg2, T3 arg3)
        {
            if (handlers == null) { return; }
            for (int i = 0; i < handlers.Length; ++i) {
                var h = handlers[i] as Action<T1, T2, T3>;
                if (h != null) { h(arg1, arg2, arg3); } else { InvokeLoose(handlers[i], arg1, arg2, arg3); }
            }
        }

        private static void Run<T1, T2, T3, T4>(Delegate[] handlers, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (handlers == null) { return; }
            for (int i = 0; i < handlers.Length; ++i) {
                var h = handlers[i] as Action<T1, T2, T3, T4>;
                if (h != null) { h(arg1, arg2, arg3, arg4); } else { InvokeLoose(handlers[i], arg1, arg2, arg3, arg4); }
            }
        }
        #endregion
    }
}
