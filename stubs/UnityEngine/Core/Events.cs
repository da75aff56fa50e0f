// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent and UnityAction), so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();

        internal void Add(Delegate d) { if (d != null) m_Calls.Add(d); }

        public void RemoveAllListeners() => m_Calls.Clear();


        internal Delegate[] Snapshot() => m_Calls.ToArray();

        // A listener's exception is logged and the others still run, as in the engine.
        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (UnityAction d in Snapshot()) Guard(() => d());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> d in Snapshot()) Guard(() => d(arg0));
        }
    }
}
