// Stand-in for the Unity engine's player loop (object registry, frame phases, deferred destruction), run by host/ and tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Scripts = new List<Component>();
        static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
        static readonly List<(Object obj, float time)> s_Delayed = new List<(Object, float)>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();
        static bool s_GameObjectsDirty;
        internal static bool s_QuitRequested;
        internal static int s_ExitCode;
        static bool s_QuitHandled;
        static float s_FixedAccumulator;

        public static bool QuitRequested => s_QuitRequested;
        public static int ExitCode => s_ExitCode;

        // Runs after the update phase of every frame (for other stand-ins that simulate something per frame).
        public static event Action AfterUpdate;

        // ---- registry ----
        internal static void RegisterGameObject(GameObject go) => s_GameObjects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            c.m_Msgs ??= Messages.GetSet(c.GetType());
            if (c.m_Msgs.any) s_Scripts.Add(c);
        }

        internal static void RegisterScriptable(ScriptableObject so) => s_Scriptables.Add(so);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var arr = s_GameObjects.ToArray();
            foreach (var go in arr) if (!go.m_Destroyed) yield return go;
        }

        // Live objects of the type: components on active objects (enabled Behaviours only), GameObjects, ScriptableObjects.
        internal static IEnumerable<Object> EnumerateLive(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
                foreach (var go in AllGameObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (var go in AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components.ToArray())
                    {
                        if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                        if (!includeInactive && c is Behaviour b && !b.m_Enabled) continue;
                        yield return c;
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
                foreach (var so in s_Scriptables.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        // ---- main-thread queue ----
        public static void RunOnMainThread(Action a)
        {
            if (a != null) s_MainThread.Enqueue(a);
        }


        static void DrainMainThread()
        {
            int n = s_MainThread.Count;
            while (n-- > 0 && s_MainThread.TryDequeue(out var a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) s_Delayed.Add((obj, Time.time + t));
            else if (!obj.m_DestroyPending)
            {
                obj.m_DestroyPending = true;
                s_PendingDestroy.Add(obj);
            }
        }

        static void ProcessDestroys()
        {
            if (s_Delayed.Count > 0)
            {
                float now = Time.time;
                for (int i = 0; i < s_Delayed.Count; i++)
                {
                    if (s_Delayed[i].time > now) continue;
                    var o = s_Delayed[i].obj;
                    s_Delayed.RemoveAt(i--);
                    if (Object.IsAlive(o) && !o.m_DestroyPending) { o.m_DestroyPending = true; s_PendingDestroy.Add(o); }
                }
            }
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 100)
            {
                var batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Component c:
                    // Destroying a Transform destroys its whole GameObject here; the engine
                    // refuses to destroy a Transform and logs an error instead.
                    if (c is Transform) { DestroyGameObject(c.m_GameObject); break; }
                    DestroyComponent(c, true);
                    break;
                case ScriptableObject so:
                    if (so.m_EnableCalled) { so.m_EnableCalled = false; so.CallNoArg("OnDisable"); }
                    so.CallNoArg("OnDestroy");
                    so.m_Destroyed = true;
                    RefList.Remove(s_Scriptables, so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool detach, bool notify = true)
        {
            if (c.m_Destroyed) return;
            if (c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                Messages.Call(c, Messages.Kind.OnDisable);
            }
            if (notify && c.m_Awoken) Messages.Call(c, Messages.Kind.OnDestroy);
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (detach && c.m_GameObject != null) RefList.Remove(c.m_GameObject.m_Components, c);
            RefList.Remove(s_Scripts, c);
        }

        static void CollectHierarchy(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) CollectHierarchy(ch.m_GameObject, into);
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.m_Destroyed) return;
            var all = new List<GameObject>();
            CollectHierarchy(root, all);
            foreach (var go in all) go.m_DestroyPending = true;
            foreach (var go in all)
                foreach (var c in go.m_Components.ToArray())
                    if (c.m_EnableCalled)
                    {
                        c.m_EnableCalled = false;
                        Messages.Call(c, Messages.Kind.OnDisable);
                    }
            // Every OnDestroy runs while the object's other components are still alive, then all go.
            foreach (var go in all)
                foreach (var c in go.m_Components.ToArray())
                    if (c.m_Awoken && !c.m_Destroyed) Messages.Call(c, Messages.Kind.OnDestroy);
            foreach (var go in all)
                foreach (var c in go.m_Components.ToArray()) DestroyComponent(c, false, notify: false);
            var t = root.m_Transform;
            if (t.m_Parent != null) RefList.Remove(t.m_Parent.m_Children, t);
            else if (root.m_Scene != null) RefList.Remove(root.m_Scene.roots, root);
            foreach (var go in all)
            {
                go.m_Destroyed = true;
                go.m_ActiveInHierarchy = false;
            }
            s_GameObjectsDirty = true;
        }

        // Destroys every object of the scene (used when a scene unloads).
        internal static void DestroyScene(SceneRecord rec)
        {
            foreach (var go in rec.roots.ToArray()) DestroyNow(go);
        }

        // ---- the frame ----
        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (var c in s_Scripts.ToArray())
                {
                    if (c.m_Started || !c.m_Awoken || !c.IsRunning) continue;
                    c.m_Started = true;
                    any = true;
                    var r = Messages.Call(c, Messages.Kind.Start);
                    if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && mb.isActiveAndEnabled) mb.StartCoroutine(e);
                }
                if (!any) break;
            }
        }

        static void RunPhase(Messages.Kind kind)
        {
            foreach (var c in s_Scripts.ToArray())
                if (c.m_Started && c.IsRunning && Messages.Has(c, kind)) Messages.Call(c, kind);
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            if (deltaTime < 0f) deltaTime = 0f;
            float dt = Math.Min(deltaTime, Time.maximumDeltaTime);
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = deltaTime;
            Time.s_UnscaledTime += deltaTime;
            Time.s_DeltaTime = dt * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;
            Time.s_SmoothDeltaTime += (Time.s_DeltaTime - Time.s_SmoothDeltaTime) * 0.2f;

            DrainMainThread();
            SceneManager.ProcessPending();
            RunStarts();

            // fixed steps catch up with game time
            float fdt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
            s_FixedAccumulator += Time.s_DeltaTime;
            int steps = 0;
            while (s_FixedAccumulator >= fdt && steps < 50)
            {
                s_FixedAccumulator -= fdt;
                steps++;
                Time.s_FixedTime += fdt;
                Time.s_FixedUnscaledTime += fdt;
                Time.s_InFixedStep = true;
                try
                {
                    RunPhase(Messages.Kind.FixedUpdate);
                    Coroutines.Tick(true, false);
                }
                finally { Time.s_InFixedStep = false; }
            }

            RunStarts();
            RunPhase(Messages.Kind.Update);
            Coroutines.Tick(false, false);
            try { AfterUpdate?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            RunPhase(Messages.Kind.LateUpdate);
            Coroutines.Tick(false, true);
            ProcessDestroys();
            DrainMainThread();
            if (s_GameObjectsDirty)
            {
                s_GameObjectsDirty = false;
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
            }
            if (s_QuitRequested && !s_QuitHandled) HandleQuit();
        }

        static void HandleQuit()
        {
            s_QuitHandled = true;
            Application.RaiseQuitting();
            foreach (var c in s_Scripts.ToArray())
                if (!c.m_Destroyed && Messages.Has(c, Messages.Kind.OnApplicationQuit)) Messages.Call(c, Messages.Kind.OnApplicationQuit);
            foreach (var so in s_Scriptables.ToArray())
                if (!so.m_Destroyed) so.CallNoArg("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // Steps frames in real time (about targetFrameRate, default 60 fps) until Application.Quit or stop() says so.
        public static void Run(Func<bool> stop = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = clock.Elapsed.TotalSeconds;
            float dt = 1f / 60f;
            while (!s_QuitRequested && (stop == null || !stop()))
            {
                Step(dt);
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double frame = 1.0 / fps;
                double now = clock.Elapsed.TotalSeconds;
                double wait = frame - (now - last);
                if (wait > 0.0005) Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = clock.Elapsed.TotalSeconds;
                dt = (float)(now - last);
                last = now;
            }
            if (s_QuitRequested && !s_QuitHandled) HandleQuit();
        }


        // Destroys every object and resets time, scenes, the quit flag and registered resources; the event handlers of the destroyed objects go with them.
        public static void Reset()
        {
            // A few passes, so objects a script makes while being destroyed (a singleton fetched in OnDestroy) go too.
            for (int pass = 0; pass < 4 && s_GameObjects.Exists(g => !g.m_Destroyed); pass++)
                foreach (var go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (var so in s_Scriptables.ToArray()) DestroyNow(so);
            s_GameObjects.Clear();
            s_Scripts.Clear();
            s_Scriptables.Clear();
            s_Delayed.Clear();
            s_PendingDestroy.Clear();
            while (s_MainThread.TryDequeue(out _)) { }
            Coroutines.Clear();
            Time.Reset();
            s_FixedAccumulator = 0f;
            s_QuitRequested = false;
            s_QuitHandled = false;
            s_ExitCode = 0;
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Rewired.ReInput.Reset();
            Opsive.ThirdPersonController.EventHandler.DropDestroyed();
        }
    }
}
