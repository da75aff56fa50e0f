// Stand-in for the Unity engine's GameObject, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_ActiveInHierarchy;
        internal SceneRecord m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? string.Empty;
            Type tt = typeof(Transform);
            if (components != null)
                foreach (var t in components)
                    if (t != null && typeof(Transform).IsAssignableFrom(t)) tt = t;
            m_Transform = (Transform)CreateComponent(tt);
            m_Components.Add(m_Transform);
            m_Scene = SceneManager.ActiveRecord;
            m_Scene.roots.Add(this);
            m_ActiveInHierarchy = true;
            EngineLoop.RegisterGameObject(this);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }


        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public Scene scene => m_Scene != null ? new Scene(m_Scene.handle) : default;
        public bool activeSelf => m_ActiveSelf;
        /// <summary>
        /// A destroyed object reads as inactive here, where the engine throws
        /// MissingReferenceException on access to a destroyed GameObject.
        /// </summary>
        public bool activeInHierarchy => m_ActiveInHierarchy && !m_Destroyed;
        public bool isStatic { get; set; }
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        // ---- activation ----
        public void SetActive(bool value)
        {
            // SetActive on a destroyed object is silently ignored here; the engine throws
            // MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActiveInHierarchy();
        }

        internal bool ComputeActiveInHierarchy()
        {
            if (!m_ActiveSelf) return false;
            var p = m_Transform.m_Parent;
            return p == null || p.m_GameObject.m_ActiveInHierarchy;
        }

        // Recomputes activeInHierarchy below (and including) this object, sending Awake/OnEnable/OnDisable where it changes.
        internal void RefreshActiveInHierarchy()
        {
            bool now = ComputeActiveInHierarchy();
            if (now == m_ActiveInHierarchy) return;
            if (now)
            {
                // As the engine does, the whole hierarchy is active before the first Awake/OnEnable
                // runs, so a parent's Awake finds its active children.
                var woken = new List<GameObject>();
                MarkActiveInHierarchy(woken);
                foreach (var go in woken)
                    if (go.m_ActiveInHierarchy)
                        foreach (var c in go.m_Components.ToArray()) if (!c.m_Destroyed && c.m_GameObject == go) c.ActivateFromHierarchy();
                return;
            }
            m_ActiveInHierarchy = false;
            foreach (var c in m_Components.ToArray()) if (!c.m_Destroyed) c.DeactivateFromHierarchy();
            foreach (var child in m_Transform.m_Children.ToArray())
                if (!child.m_Destroyed) child.m_GameObject.RefreshActiveInHierarchy();
        }

        void MarkActiveInHierarchy(List<GameObject> into)
        {
            if (m_ActiveInHierarchy || !ComputeActiveInHierarchy()) return;
            m_ActiveInHierarchy = true;
            into.Add(this);
            foreach (var child in m_Transform.m_Children)
                if (!child.m_Destroyed) child.m_GameObject.MarkActiveInHierarchy(into);
        }

        internal void MoveToScene(SceneRecord rec)
        {
            if (m_Scene == rec) return;
            if (m_Transform.m_Parent == null)
            {
                if (m_Scene != null) RefList.Remove(m_Scene.roots, this);
                rec.roots.Add(this);
            }
            SetSceneRecursive(rec);
        }

        internal void SetSceneRecursive(SceneRecord rec)
        {
            m_Scene = rec;
            foreach (var child in m_Transform.m_Children) child.m_GameObject.SetSceneRecursive(rec);
        }

        // ---- components ----
        internal Component CreateComponent(Type type)
        {
            var prev = s_Constructing;
            s_Constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = this;
                return c;
            }
            finally { s_Constructing = prev; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // A destroyed object or a null type gives null here; on a destroyed object the engine
            // throws MissingReferenceException.
            if (m_Destroyed || componentType == null) return null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                return ReplaceTransform(componentType);
            }
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
                return null;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            }
            var comp = CreateComponent(componentType);
            m_Components.Add(comp);
            EngineLoop.RegisterComponent(comp);
            if (activeInHierarchy) comp.ActivateFromHierarchy();
            return comp;
        }

        Transform ReplaceTransform(Type t)
        {
            var old = m_Transform;
            var nt = (Transform)CreateComponent(t);
            nt.m_LocalPosition = old.m_LocalPosition;
            nt.m_LocalRotation = old.m_LocalRotation;
            nt.m_LocalScale = old.m_LocalScale;
            nt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int i = RefList.IndexOf(old.m_Parent.m_Children, old);
                old.m_Parent.m_Children[i] = nt;
            }
            nt.m_Children.AddRange(old.m_Children);
            foreach (var ch in nt.m_Children) ch.m_Parent = nt;
            old.m_Children.Clear();
            m_Components[RefList.IndexOf(m_Components, old)] = nt;
            m_Transform = nt;
            old.m_Destroyed = true;
            return nt;
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) results.Add(t);
        }

        internal void CollectInChildren(Type type, bool includeInactive, List<Component> into)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add(c);
            foreach (var ch in m_Transform.m_Children)
                if (!ch.m_Destroyed) ch.m_GameObject.CollectInChildren(type, includeInactive, into);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list);
            return list.Count > 0 ? (T)(object)list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list);
            results.Clear();
            foreach (var c in list) results.Add((T)(object)c);
        }

        internal void CollectInParent(Type type, bool includeInactive, List<Component> into)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                var go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add(c);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInParent(typeof(T), includeInactive, list);
            return list.Count > 0 ? (T)(object)list[0] : default;
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = path.Substring(0, slash), rest = path.Substring(slash + 1);
                foreach (var go in EngineLoop.AllGameObjects())
                {
                    if (!go.activeInHierarchy || go.m_Name != first) continue;
                    if (rooted && go.m_Transform.m_Parent != null) continue;
                    var t = go.m_Transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy && go.m_Name == name) return go;
            return null;
        }


        /// <summary>
        /// Any tag is accepted here and an unknown one just gives null; the engine throws when the
        /// tag is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) return go;
            return null;
        }

    }
}
