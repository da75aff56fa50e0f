using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each test starts from an empty engine, with its own data folders, and
/// builds the objects it needs as a scene would (fields set before Awake).
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();

    /// <summary>What a test undoes when it ends, before the engine is reset (handlers it registered).</summary>
    protected readonly List<Action> undo = new List<Action>();

    static GameTest()
    {
        // Web requests the game makes (its public-address lookup) go to a closed port of this
        // machine, never out; the local DynamoDB server is reached directly.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
    }

    protected GameTest()
    {
        Directory.CreateDirectory(Folder);
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Folder, "persistent");
        Application.dataPath = Path.Combine(Folder, "Data");
        PlayerPrefs.FilePath = Path.Combine(Folder, "PlayerPrefs.json");
        Debug.isDebugBuild = true;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type) => Log.Add(condition);

    public virtual void Dispose()
    {
        undo.ForEach(u => u());
        Application.logMessageReceived -= OnLog;
        UnityEngine.Networking.NetworkTransport.Shutdown();
        ProjectX.Networking.UNetManager.hasShutdownNetwork = false;   // a dedicated server sets it for the rest of its process
        EngineLoop.Reset();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }

    /// <summary>Builds an object with T on it, sets the given fields, then wakes it.</summary>
    protected static T Create<T>(string name = null, params (string field, object value)[] fields) where T : Component
    {
        GameObject go = new GameObject(name ?? typeof(T).Name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        foreach (var (field, value) in fields)
            Set(component, field, value);
        go.SetActive(true);
        return component;
    }

    protected static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    protected static object Get(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>Registers a handler on the game's event bus for the length of the test.</summary>
    protected void On(ProjectX.EventSystem.EventID id, Action handler)
    {
        string name = ProjectX.EventSystem.Events.GetEventIDString(id);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(name, handler);
        undo.Add(() => Opsive.ThirdPersonController.EventHandler.UnregisterEvent(name, handler));
    }

    protected void On<T1>(ProjectX.EventSystem.EventID id, Action<T1> handler)
    {
        string name = ProjectX.EventSystem.Events.GetEventIDString(id);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(name, handler);
        undo.Add(() => Opsive.ThirdPersonController.EventHandler.UnregisterEvent(name, handler));
    }

    protected void On<T1, T2>(ProjectX.EventSystem.EventID id, Action<T1, T2> handler)
    {
        string name = ProjectX.EventSystem.Events.GetEventIDString(id);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(name, handler);
        undo.Add(() => Opsive.ThirdPersonController.EventHandler.UnregisterEvent(name, handler));
    }

    protected void On<T1, T2, T3>(ProjectX.EventSystem.EventID id, Action<T1, T2, T3> handler)
    {
        string name = ProjectX.EventSystem.Events.GetEventIDString(id);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(name, handler);
        undo.Add(() => Opsive.ThirdPersonController.EventHandler.UnregisterEvent(name, handler));
    }

    protected void On<T1, T2, T3, T4>(ProjectX.EventSystem.EventID id, Action<T1, T2, T3, T4> handler)
    {
        string name = ProjectX.EventSystem.Events.GetEventIDString(id);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(name, handler);
        undo.Add(() => Opsive.ThirdPersonController.EventHandler.UnregisterEvent(name, handler));
    }

    /// <summary>A data asset with the given fields set, as the editor saves one.</summary>
    protected static T Asset<T>(params (string field, object value)[] fields) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        foreach (var (field, value) in fields) Set(asset, field, value);
        return asset;
    }

    /// <summary>A networked prefab: kept inactive (as an asset is), its clones wake when instantiated.</summary>
    protected static T NetworkPrefab<T>(string name, params (string field, object value)[] fields) where T : Component
    {
        GameObject holder = new GameObject(name + " (asset)");
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        GameObject go = new GameObject(name);
        go.transform.SetParent(holder.transform, false);
        go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
        T component = go.AddComponent<T>();
        foreach (var (field, value) in fields) Set(component, field, value);
        return component;
    }

    /// <summary>A level manager with no level data, and a "Lobby" level holding the given number of spawn points.</summary>
    protected static void LobbyLevel(int spawnPoints)
    {
        UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Lobby", scene =>
        {
            GameObject spawns = new GameObject("SpawnLocations");
            for (int i = 0; i < spawnPoints; i++)
                new GameObject("Spawn" + i).AddComponent<ProjectX.SpawnLocation>().transform.SetParent(spawns.transform, false);
            Create<ProjectX.SpawnLocationManager>("SpawnLocationManager", ("normalSpawnLocations", spawns), ("playerSpawnMode", ProjectX.SpawnMode.Sequence));
        });
        ProjectX.Levels.LevelsData levels = ScriptableObject.CreateInstance<ProjectX.Levels.LevelsData>();
        levels.levelData = new List<ProjectX.Levels.LevelData>();
        Create<ProjectX.Levels.LevelManager>("LevelManager", ("levelsData", levels));
    }

    /// <summary>A level manager whose one level is Dancehall, its scene loaded directly (no asset bundles).</summary>
    protected static void DancehallLevel()
    {
        ProjectX.Levels.LevelData dancehall = new ProjectX.Levels.LevelData();
        Set(dancehall, "levelType", ProjectX.Levels.LevelType.Dancehall);
        Set(dancehall, "assetName", "Dancehall");
        ProjectX.Levels.LevelsData levels = ScriptableObject.CreateInstance<ProjectX.Levels.LevelsData>();
        levels.levelData = new List<ProjectX.Levels.LevelData> { dancehall };
        Create<ProjectX.Levels.LevelManager>("LevelManager", ("levelsData", levels), ("LoadScenesDirectNoAssetBundles", true));
    }

    /// <summary>
    /// The boot scene's network manager, tagged as the game looks it up, with its discovery, its
    /// manager and player prefabs and the message manager that lives on it; woken last.
    /// </summary>
    protected static ProjectX.Networking.UNetManager NetworkManagerObject(NetworkMessageData messages, ProjectX.LobbyPlayerData lobbyDataPrefab = null)
    {
        GameObject go = new GameObject("UNetManager");
        go.tag = "UNetManager";
        go.SetActive(false);
        ProjectX.Networking.UNetManager net = go.AddComponent<ProjectX.Networking.UNetManager>();
        net.netDiscovery = go.AddComponent<ProjectX.Networking.NetDiscovery>();
        net.managerPrefab = lobbyDataPrefab == null ? NetworkPrefab<ProjectX.LobbyNetworkManager>("LobbyNetworkManager")
            : NetworkPrefab<ProjectX.LobbyNetworkManager>("LobbyNetworkManager", ("lobbyPlayerDataPrefab", lobbyDataPrefab));
        net.timerManagerPrefab = NetworkPrefab<ProjectX.Networking.TimerNetworkManager>("TimerNetworkManager");
        net.ragdollManagerPrefab = NetworkPrefab<ProjectX.Ragdoll.ProjectXRagdollManager>("RagdollManager");
        net.playerPrefab = NetworkPrefab<ProjectX.Player.XPlayer>("Player").gameObject;
        Set(go.AddComponent<ProjectX.MessageNetworkManager>(), "networkMessageData", messages);
        go.SetActive(true);
        return net;
    }

    /// <summary>A new object under the parent.</summary>
    protected static GameObject Child(GameObject parent, string name)
    {
        GameObject c = new GameObject(name);
        c.transform.SetParent(parent.transform, false);
        return c;
    }

    /// <summary>A popup box as the UI scenes hold one: title, body, input field, timer text and three buttons.</summary>
    protected static SELDELOR.UI.UIPopupBox Popup(out UnityEngine.UI.Button[] buttons, out TMPro.TextMeshProUGUI title)
    {
        GameObject go = new GameObject("Popup");
        go.SetActive(false);
        buttons = new[] { Child(go, "One").AddComponent<UnityEngine.UI.Button>(), Child(go, "Two").AddComponent<UnityEngine.UI.Button>(), Child(go, "Three").AddComponent<UnityEngine.UI.Button>() };
        title = Child(go, "Title").AddComponent<TMPro.TextMeshProUGUI>();
        SELDELOR.UI.UIPopupBox popup = go.AddComponent<SELDELOR.UI.UIPopupBox>();
        foreach (var (field, value) in new (string, object)[] { ("bottomButtonOne", buttons[0]), ("bottomButtonTwo", buttons[1]), ("bottomButtonThree", buttons[2]),
            ("topTitle", title), ("middleBody", Child(go, "Body").AddComponent<TMPro.TextMeshProUGUI>()), ("middleInputField", Child(go, "Input").AddComponent<TMPro.TMP_InputField>()),
            ("fullTimer", Child(go, "Timer").AddComponent<TMPro.TextMeshProUGUI>()), ("fullBody", Child(go, "FullBody").AddComponent<TMPro.TextMeshProUGUI>()),
            ("buttonOneLabel", Child(go, "OneLabel").AddComponent<TMPro.TextMeshProUGUI>()) })
            Set(popup, field, value);
        go.SetActive(true);
        return popup;
    }

    /// <summary>A list-view row prefab (kept inactive, as an asset is) with its title text and localised title.</summary>
    protected static T Row<T>(Action<GameObject, T> fill) where T : BrareBex.UIListView.UIListViewElement
    {
        GameObject holder = new GameObject(typeof(T).Name + " (asset)");
        holder.SetActive(false);
        GameObject go = Child(holder, typeof(T).Name);
        T row = go.AddComponent<T>();
        Set(row, "titleTMPro", Child(go, "Title").AddComponent<TMPro.TextMeshProUGUI>());
        Set(row, "titleLocalisation", Child(go, "TitleTerm").AddComponent<I2.Loc.Localize>());
        fill(go, row);
        return row;
    }

    protected static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step();
    }
}
