// Stand-in for the Unity engine's MonoBehaviour and ScriptableObject (coroutines, asset objects), so the game's scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
    }

    public class ScriptableObject : Object
    {
        internal bool m_Awoken;
        internal bool m_EnableCalled;

        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_Name = string.Empty;
            EngineLoop.RegisterScriptable(so);
            so.Wake();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void Wake()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                CallNoArg("Awake");
            }
            if (!m_EnableCalled && !m_Destroyed)
            {
                m_EnableCalled = true;
                CallNoArg("OnEnable");
            }
        }

        internal void CallNoArg(string method)
        {
            var m = Messages.FindNoArg(GetType(), method);
            if (m != null && m.DeclaringType != typeof(ScriptableObject)) Messages.Invoke(m, this, null);
        }
    }
}
