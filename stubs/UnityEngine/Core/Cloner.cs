// Stand-in for the Unity engine's Instantiate: copies a GameObject hierarchy with its components' serialized fields, remapping internal references, so the game's scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (!Object.IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldSpace, setPose, pos, rot);
                case Component c:
                {
                    var root = CloneGameObject(c.m_GameObject, parent, worldSpace, setPose, pos, rot, out var map);
                    return (Object)map[c];
                }
                case ScriptableObject so:
                {
                    var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    map[so] = copy;
                    CopyFields(so, copy, map);
                    copy.m_Name = so.name + "(Clone)";
                    EngineLoop.RegisterScriptable(copy);
                    copy.Wake();
                    return copy;
                }
                default:
                {
                    var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                    Object copy;
                    try { copy = (Object)Activator.CreateInstance(original.GetType(), true); }
                    catch (MissingMethodException) { copy = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(original.GetType()); }
                    map[original] = copy;
                    CopyFields(original, copy, map);
                    copy.m_Name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        static GameObject CloneGameObject(GameObject go, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot)
            => CloneGameObject(go, parent, worldSpace, setPose, pos, rot, out _);

        static GameObject CloneGameObject(GameObject src, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot,
            out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            // 1. build the hierarchy, inactive at the root so nothing wakes before the fields are in place
            var root = BuildCopy(src, null, map, pairs, true);
            root.m_Name = src.m_Name + "(Clone)";
            // 2. copy the components' fields with references into the original remapped
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            // 3. place it
            var t = root.m_Transform;
            if (parent != null) t.SetParent(parent, false);
            if (setPose)
            {
                t.position = pos;
                t.rotation = rot;
            }
            else if (parent == null || worldSpace)
            {
                t.position = src.m_Transform.position;
                t.rotation = src.m_Transform.rotation;
            }
            // 4. wake it as the engine does
            root.m_ActiveSelf = src.m_ActiveSelf;
            root.RefreshActiveInHierarchy();
            return root;
        }

        static GameObject BuildCopy(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs, bool isRoot)
        {
            Type tt = src.m_Transform.GetType();
            var go = new GameObject(src.m_Name, tt == typeof(Transform) ? null : new[] { tt });
            if (isRoot)
            {
                go.m_ActiveSelf = false;
                go.m_ActiveInHierarchy = false;
            }
            else
            {
                go.m_ActiveSelf = src.m_ActiveSelf;
                go.m_ActiveInHierarchy = false;
            }
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            var t = go.m_Transform;
            t.m_LocalPosition = src.m_Transform.m_LocalPosition;
            t.m_LocalRotation = src.m_Transform.m_LocalRotation;
            t.m_LocalScale = src.m_Transform.m_LocalScale;
            map[src.m_Transform] = t;
            pairs.Add((src.m_Transform, t));
            if (parent != null)
            {
                if (go.m_Scene != null) RefList.Remove(go.m_Scene.roots, go);
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed || c is Transform) continue;
                var copy = go.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                go.m_Components.Add(copy);
                EngineLoop.RegisterComponent(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var ch in src.m_Transform.m_Children)
                if (!ch.m_Destroyed) BuildCopy(ch.m_GameObject, t, map, pairs, false);
            return go;
        }

        // Fields copied: for the game's scripts, what the engine serializes (public or [SerializeField], not [NonSerialized]);
        // for the engine's own stand-in components, all their state.
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)
                        || t == typeof(Transform)) continue;
                    bool engineType = t.Assembly == s_EngineAssembly;
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsInitOnly && !engineType) continue;
                        if (!engineType && (!IsSerialized(fi) || !IsSerializableType(fi.FieldType))) continue;
                        list.Add(fi);
                    }
                }
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        internal static bool IsSerialized(FieldInfo fi)
        {
            if (fi.IsStatic || fi.IsLiteral || fi.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (fi.IsPublic) return true;
            return fi.IsDefined(typeof(SerializeField), true);
        }

        // Whether the engine would serialize a field of this type.
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var e = t.GetGenericArguments()[0];
                return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(e);
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == s_EngineAssembly) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return t == typeof(decimal);
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var fi in FieldsOf(from.GetType()))
            {
                try { fi.SetValue(to, CopyValue(fi.GetValue(from), map, 0)); }
                catch (Exception) { }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field stays null here, while Unity's serializer fills a null field of a
            // [Serializable] class with a new instance.
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is Delegate || depth > 8) return v;
            if (v is Array arr)
            {
                if (arr.Rank != 1) return arr.Clone();
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(type, src.Count);
                foreach (var e in src) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (type.IsValueType) return v;
            // [Serializable] plain classes are held by value by the engine: copy them
            if (v is IDictionary dict && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            bool sys = type.Namespace != null && type.Namespace.StartsWith("System");
            // The copy keeps the value's runtime type. Unity stores such a field as its declared
            // type, so subclass data would be lost there.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !sys)
            {
                // Repeated references to one object become one shared copy here, while Unity gives
                // each field its own copy.
                if (map.TryGetValue(v, out var done)) return done;
                object copy;
                try { copy = Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
                map[v] = copy;
                foreach (var fi in SerializableFields(type))
                {
                    try { fi.SetValue(copy, CopyValue(fi.GetValue(v), map, depth + 1)); }
                    catch (Exception) { }
                }
                return copy;
            }
            return v;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_PlainFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializableFields(Type type)
        {
            lock (s_PlainFields)
            {
                if (s_PlainFields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                bool engineType = type.Assembly == s_EngineAssembly;
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (engineType || (IsSerialized(fi) && IsSerializableType(fi.FieldType))) list.Add(fi);
                f = list.ToArray();
                s_PlainFields[type] = f;
                return f;
            }
        }
    }
}
