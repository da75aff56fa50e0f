// Stand-in for the Unity engine's script messaging: finds Awake/Start/Update... by reflection, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        internal enum Kind { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, Count }

        static readonly string[] s_Names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit" };

        internal sealed class Set
        {
            internal readonly MethodInfo[] methods = new MethodInfo[(int)Kind.Count];
            internal bool any;
        }

        static readonly Dictionary<Type, Set> s_Sets = new Dictionary<Type, Set>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Named = new Dictionary<(Type, string), MethodInfo[]>();

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // All instance methods of that name on the type and its bases (most derived first), overrides collapsed.
        internal static MethodInfo[] FindAll(Type type, string name)
        {
            var key = (type, name);
            lock (s_Named)
            {
                if (s_Named.TryGetValue(key, out var found)) return found;
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(Flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        bool dup = false;
                        foreach (var e in list)
                            if (SameSignature(e, m)) { dup = true; break; }
                        if (!dup) list.Add(m);
                    }
                }
                found = list.ToArray();
                s_Named[key] = found;
                return found;
            }
        }

        static bool SameSignature(MethodInfo a, MethodInfo b)
        {
            var pa = a.GetParameters(); var pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
            return true;
        }

        internal static MethodInfo FindNoArg(Type type, string name)
        {
            foreach (var m in FindAll(type, name)) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        internal static Set GetSet(Type type)
        {
            lock (s_Sets)
            {
                if (s_Sets.TryGetValue(type, out var set)) return set;
                set = new Set();
                // Engine-side base classes (this assembly) only take part through methods they declare themselves.
                for (int i = 0; i < (int)Kind.Count; i++)
                {
                    var m = FindNoArg(type, s_Names[i]);
                    if (m != null && m.DeclaringType != typeof(Component) && m.DeclaringType != typeof(Object))
                    {
                        set.methods[i] = m;
                        set.any = true;
                    }
                }
                s_Sets[type] = set;
                return set;
            }
        }

        internal static bool Has(Component c, Kind k)
        {
            var set = c.m_Msgs ??= GetSet(c.GetType());
            return set.methods[(int)k] != null;
        }

        internal static object Call(Component c, Kind k)
        {
            var set = c.m_Msgs ??= GetSet(c.GetType());
            var m = set.methods[(int)k];
            if (m == null) return null;
            return Invoke(m, c, null);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }
    }
}
