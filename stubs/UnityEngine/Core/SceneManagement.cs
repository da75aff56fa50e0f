// Stand-in for the Unity engine's UnityEngine.SceneManagement (scenes as named groups of objects; loading changes the active scene and clears the old one), so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneRecord
    {
        internal int handle;
        internal string name;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneRecord Record => SceneManager.Find(m_Handle);

        public string name => Record?.name;
        public bool isLoaded => Record?.isLoaded ?? false;

        public bool IsValid() => Record != null;

        public GameObject[] GetRootGameObjects()
        {
            var r = Record;
            if (r == null) return new GameObject[0];
            return r.roots.FindAll(g => !g.m_Destroyed).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override string ToString() => name ?? "(invalid scene)";
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, SceneRecord> s_Records = new Dictionary<int, SceneRecord>();
        static readonly List<SceneRecord> s_Loaded = new List<SceneRecord>();
        static readonly List<string> s_BuildScenes = new List<string>();
        static readonly Dictionary<string, Action<Scene>> s_Builders = new Dictionary<string, Action<Scene>>(StringComparer.OrdinalIgnoreCase);
        static readonly List<Action> s_Pending = new List<Action>();
        static SceneRecord s_Active;
        static SceneRecord s_DontDestroy;
        static int s_NextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // ---- for host/ and tests ----
        // The scenes of the build, by build index.
        public static void SetBuildScenes(params string[] names)
        {
            s_BuildScenes.Clear();
            s_BuildScenes.AddRange(names);
        }

        // Code that creates a scene's objects when it loads (scenes aren't written out; without a builder a scene loads empty).
        public static void RegisterSceneBuilder(string sceneName, Action<Scene> build) => s_Builders[sceneName] = build;

        // The first scene, as if the player had just started with it.
        public static Scene CreateFirstScene(string name)
        {
            if (s_Active != null && s_Active.roots.Count == 0 && s_Loaded.Count == 1)
            {
                s_Active.name = name;
                return new Scene(s_Active.handle);
            }
            var r = NewRecord(name);
            s_Loaded.Add(r);
            s_Active = r;
            return new Scene(r.handle);
        }

        // ---- internals ----
        internal static SceneRecord Find(int handle) => handle != 0 && s_Records.TryGetValue(handle, out var r) ? r : null;

        internal static SceneRecord ActiveRecord
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = NewRecord(s_BuildScenes.Count > 0 ? s_BuildScenes[0] : "Main");
                    s_Loaded.Add(s_Active);
                }
                return s_Active;
            }
        }

        internal static SceneRecord DontDestroyOnLoadRecord
        {
            get
            {
                if (s_DontDestroy == null)
                {
                    s_DontDestroy = new SceneRecord { handle = s_NextHandle++, name = "DontDestroyOnLoad", isLoaded = true };
                    s_Records[s_DontDestroy.handle] = s_DontDestroy;
                }
                return s_DontDestroy;
            }
        }

        static string NameOf(string sceneNameOrPath)
        {
            var n = sceneNameOrPath ?? string.Empty;
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            return n;
        }

        static SceneRecord NewRecord(string name)
        {
            var r = new SceneRecord { handle = s_NextHandle++, name = NameOf(name), isLoaded = true };
            s_Records[r.handle] = r;
            return r;
        }

        internal static void Reset()
        {
            s_Records.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Builders.Clear();
            s_Active = null;
            s_DontDestroy = null;
            // Handlers of objects that the reset destroyed are dropped with them.
            sceneLoaded = Alive(sceneLoaded);
            sceneUnloaded = Alive(sceneUnloaded);
            activeSceneChanged = Alive(activeSceneChanged);
        }

        static T Alive<T>(T handlers) where T : Delegate
        {
            Delegate kept = null;
            if (handlers != null)
                foreach (Delegate d in handlers.GetInvocationList())
                    if (!(d.Target is Object o) || Object.IsAlive(o)) kept = Delegate.Combine(kept, d);
            return (T)kept;
        }

        // Runs the loads and unloads asked for during the last frame.
        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0) return;
            var ops = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var op in ops)
            {
                try { op(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void DoLoad(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (op != null && !op.allowSceneActivation)
            {
                s_Pending.Add(() => DoLoad(name, mode, op));
                return;
            }
            var previous = ActiveRecord;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var r in s_Loaded.ToArray()) DoUnload(r, false);
            }
            // Any name loads, even one missing from the build scenes, which Unity refuses with an
            // error.
            var rec = NewRecord(name);
            s_Loaded.Add(rec);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = rec;
                Time.s_LevelLoadTime = Time.s_Time;
                RaiseActiveChanged(previous, rec);
            }
            if (s_Builders.TryGetValue(rec.name, out var build))
            {
                var keep = s_Active;
                s_Active = rec;
                try { build(new Scene(rec.handle)); }
                catch (Exception e) { Debug.LogException(e); }
                finally { if (keep != rec && s_Records.ContainsKey(keep.handle) && keep.isLoaded) s_Active = keep; }
            }
            var scene = new Scene(rec.handle);
            if (sceneLoaded != null)
                foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                {
                    try { h(scene, mode); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            op?.Complete();
        }

        static void DoUnload(SceneRecord rec, bool pickNewActive = true)
        {
            if (!rec.isLoaded) return;
            EngineLoop.DestroyScene(rec);
            rec.isLoaded = false;
            s_Loaded.Remove(rec);
            var scene = new Scene(rec.handle);
            if (sceneUnloaded != null)
                foreach (UnityAction<Scene> h in sceneUnloaded.GetInvocationList())
                {
                    try { h(scene); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            s_Records.Remove(rec.handle);
            if (s_Active == rec)
            {
                s_Active = null;
                if (pickNewActive && s_Loaded.Count > 0)
                {
                    s_Active = s_Loaded[0];
                    RaiseActiveChanged(rec, s_Active);
                }
            }
        }

        static void RaiseActiveChanged(SceneRecord from, SceneRecord to)
        {
            if (from == to || activeSceneChanged == null) return;
            var a = new Scene(from?.handle ?? 0); var b = new Scene(to.handle);
            foreach (UnityAction<Scene, Scene> h in activeSceneChanged.GetInvocationList())
            {
                try { h(a, b); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- the engine's API ----
        public static int sceneCount { get { var _ = ActiveRecord; return s_Loaded.Count; } }

        public static Scene GetActiveScene() => new Scene(ActiveRecord.handle);

        public static bool SetActiveScene(Scene scene)
        {
            var r = scene.Record;
            if (r == null || !r.isLoaded || r == s_DontDestroy) return false;
            var prev = ActiveRecord;
            s_Active = r;
            RaiseActiveChanged(prev, r);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            var _ = ActiveRecord;
            if (index < 0 || index >= s_Loaded.Count) throw new ArgumentException("Invalid scene index " + index);
            return new Scene(s_Loaded[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            var n = NameOf(name);
            var _ = ActiveRecord;
            foreach (var r in s_Loaded)
                if (string.Equals(r.name, n, StringComparison.OrdinalIgnoreCase)) return new Scene(r.handle);
            return default;
        }


        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_Pending.Add(() => DoLoad(sceneName, mode, null));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_Pending.Add(() => DoLoad(sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadRecord(scene.Record);

        static AsyncOperation UnloadRecord(SceneRecord r)
        {
            if (r == null || !r.isLoaded || r == s_DontDestroy) return null;
            if (s_Loaded.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + r.name + " is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add(() => { DoUnload(r); op.Complete(); });
            return op;
        }



        public static Scene CreateScene(string sceneName)
        {
            var r = NewRecord(sceneName);
            s_Loaded.Add(r);
            return new Scene(r.handle);
        }
    }
}
