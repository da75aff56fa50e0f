// Stand-in for the Unity engine's Component and Behaviour (attachment to a GameObject, enabled state, lifecycle bookkeeping), so the game's scripts run outside the engine.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableCalled;
        internal Messages.Set m_Msgs;

        public Component()
        {
            m_GameObject = GameObject.s_Constructing;
        }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        internal virtual bool IsEnabledForMessages => true;

        internal bool IsRunning => !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy && IsEnabledForMessages;

        internal void ActivateFromHierarchy()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, Messages.Kind.Awake);
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (IsEnabledForMessages && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Messages.Call(this, Messages.Kind.OnEnable);
            }
        }

        internal void DeactivateFromHierarchy()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Call(this, Messages.Kind.OnDisable);
            }
            if (this is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        internal override bool IsEnabledForMessages => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken) return;
                if (value && !m_EnableCalled)
                {
                    m_EnableCalled = true;
                    Messages.Call(this, Messages.Kind.OnEnable);
                }
                else if (!value && m_EnableCalled)
                {
                    m_EnableCalled = false;
                    Messages.Call(this, Messages.Kind.OnDisable);
                }
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
