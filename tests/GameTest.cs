using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrareBex.UIListView;
using I2.Loc;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.Data;
using ProjectX.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;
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
        // Web requests the game makes (its public-address lookup, its internet check) go to a closed
        // port of this machine, never out; the local DynamoDB server is reached directly.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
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

    const int HostPort = 7840;
    protected ServerConfigList.ServerConfig config;

    /// <summary>
    /// The boot scene's network objects and a "Lobby" level with spawn points; the host started as
    /// LevelManager does. With a level, the level's GameManager is spawned (it opens the game to
    /// connections in its Start) and players get their lobby data. The player prefab is filled by
    /// <paramref name="player"/> when given.
    /// </summary>
    protected UNetManager Host(bool level = true, int minPlayers = 8, ServerType type = ServerType.Listen, string password = "", Action<GameObject> player = null, params NetworkMessageType[] shown)
    {
        LobbyLevel(4);
        config = ScriptableObject.CreateInstance<ServerConfigList.ServerConfig>();
        Create<ServerConfigList.ServerConfigManager>(null, ("serverConfigPresets", new[] { config })).CurrentServerConfig = config;
        GameData gameData = ScriptableObject.CreateInstance<GameData>();
        gameData.minNumberOfPlayers = minPlayers;
        Create<GameDataManager>(null, ("quarryAssData", ScriptableObject.CreateInstance<QuarryAssignmentData>()), ("gameData", gameData));
        Create<BrareBex.Achievements.AchievementsManager>();   // the boot scene's managers
        Create<ProjectX.PlayerXP.PlayerXPManager>(null, ("xpToNextLevelCurve", AnimationCurve.Linear(0, 1000, 100, 1000)), ("roundTo", 1000), ("maxLevel", 5));
        NetworkMessageData messages = ScriptableObject.CreateInstance<NetworkMessageData>();
        messages.messageDatas = shown.Select(t => new NetworkMessageData.MessageData { messageType = t }).ToList();

        LobbyPlayerData lobbyData = NetworkPrefab<LobbyPlayerData>("LobbyPlayerData");
        lobbyData.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
        UNetManager net = NetworkManagerObject(messages, level ? lobbyData : null);
        player?.Invoke(net.playerPrefab);
        Frames(2);

        Assert.True(net.CreateGame(HostPort, type, "Lobby", "Test", ProjectX.Levels.LevelType.None, 0, password));
        net.StartGame();
        Frames(3);
        if (level)
        {
            LevelGameManager(messages);
            Frames(2);
        }
        config = ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig;   // rebuilt from the lobby's copy
        return net;
    }

    /// <summary>The level's GameManager with the managers its OnStartServer spawns, woken and spawned on the running server.</summary>
    protected static GameManager LevelGameManager(NetworkMessageData messages)
    {
        GameObject game = new GameObject("GameManager");
        game.SetActive(false);
        game.AddComponent<NetworkIdentity>();
        GameManager manager = game.AddComponent<GameManager>();
        Set(manager, "rewardManagerPrefab", NetworkPrefab<RewardManager>("RewardManager"));
        Set(manager, "gameStatsManagerPrefab", NetworkPrefab<GameStatsManager>("GameStatsManager"));
        Set(manager, "uiManagerPrefab", NetworkPrefab<UINetworkManager>("UINetworkManager"));
        Set(manager, "messageNetworkManagerPrefab", NetworkPrefab<MessageNetworkManager>("MessageNetworkManager", ("networkMessageData", messages)));
        Set(manager, "exposureManagerPrefab", NetworkPrefab<ExposureManager>("ExposureManager", ("exposureData", ScriptableObject.CreateInstance<ExposureData>())));
        game.SetActive(true);
        NetworkServer.Spawn(game);
        return manager;
    }

    /// <summary>A client of this process joining the host as the game's client does: connect, details, add player.</summary>
    protected static NetworkClient Join(ulong lobbyID = 0, int frames = 70, Action<NetworkClient> listen = null, int port = HostPort)
    {
        NetworkClient remote = new NetworkClient();
        listen?.Invoke(remote);
        remote.Connect("127.0.0.1", port);
        Frames(2);
        remote.Send((short)FavourNetworkMsgType.ClientDetailsMessage, new ClientDetailsMessage { lobbyID = lobbyID });
        remote.Send(MsgType.AddPlayer, new AddPlayerMessage());
        Frames(frames);
        return remote;
    }

    protected static ProjectX.Player.XPlayer PlayerOf(NetworkClient remote)
    {
        var controllers = NetworkServer.connections[remote.connection.connectionId]?.playerControllers;
        return controllers == null || controllers.Count == 0 ? null : controllers[0].gameObject.GetComponent<ProjectX.Player.XPlayer>();
    }

    /// <summary>The level's weapon manager, knowing one weapon: the bat, of the bludgeon set.</summary>
    protected static ProjectX.Weapons.WeaponManager BatWeapons()
    {
        ProjectX.Weapons.WeaponTypeData bat = new ProjectX.Weapons.WeaponTypeData();
        Set(bat, "weaponType", ProjectX.Weapons.WeaponType.BaseballBat);
        Set(bat, "weaponSet", ProjectX.Weapons.WeaponSet.Bludgeon);
        ProjectX.Weapons.WeaponSetData bludgeon = new ProjectX.Weapons.WeaponSetData();
        Set(bludgeon, "weaponSet", ProjectX.Weapons.WeaponSet.Bludgeon);
        Set(bludgeon, "attackAnimLength", 1f);
        Set(bludgeon, "deathAnimLength", 1f);
        return Create<ProjectX.Weapons.WeaponManager>(null, ("weaponsData", Asset<ProjectX.Weapons.WeaponsData>(
            ("weaponTypeData", new List<ProjectX.Weapons.WeaponTypeData> { bat }), ("weaponSetData", new List<ProjectX.Weapons.WeaponSetData> { bludgeon }))));
    }

    /// <summary>
    /// A player carrying a bat, with its attack ability (then the other abilities given) driven by its
    /// character abilities; spawned when a server runs.
    /// </summary>
    protected static ProjectX.Player.XPlayer ArmedPlayer(string name, params Type[] otherAbilities)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
        ProjectX.Player.XPlayer player = go.AddComponent<ProjectX.Player.XPlayer>();
        Arm(go, otherAbilities);
        go.SetActive(true);
        if (UnityEngine.Networking.NetworkServer.active)
            UnityEngine.Networking.NetworkServer.Spawn(go);
        return player;
    }

    /// <summary>Gives a player object (or the player prefab of <see cref="Host"/>) the bat, the attack and the other abilities, as <see cref="ArmedPlayer"/> does.</summary>
    protected static void Arm(GameObject go, params Type[] otherAbilities)
    {
        go.AddComponent<ProjectX.Player.PlayerKill>();
        ProjectX.Weapons.PlayerWeapons weapons = go.AddComponent<ProjectX.Weapons.PlayerWeapons>();
        Set(weapons, "currentWeaponType", ProjectX.Weapons.WeaponType.BaseballBat);
        Set(weapons, "currentWeaponSet", ProjectX.Weapons.WeaponSet.Bludgeon);
        ProjectX.Abilities.XPlayerAttack attack = go.AddComponent<ProjectX.Abilities.XPlayerAttack>();
        Set(attack, "attackFrontAnimState", "Attack");
        List<Opsive.ThirdPersonController.Abilities.Ability> abilities = new List<Opsive.ThirdPersonController.Abilities.Ability> { attack };
        foreach (Type other in otherAbilities)
            abilities.Add((Opsive.ThirdPersonController.Abilities.Ability)go.AddComponent(other));
        Set(go.AddComponent<ProjectX.Abilities.PlayerAbilities>(), "m_Abilities", abilities.ToArray());
        go.AddComponent<Opsive.ThirdPersonController.AnimatorMonitor>();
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

    /// <summary>The row prefabs every list view takes, made in code.</summary>
    protected static (string, object)[] RowPrefabs()
    {
        GameObject titleHolder = new GameObject("Title (asset)");
        titleHolder.SetActive(false);
        GameObject titleGo = Child(titleHolder, "Title");
        UIListViewTitleElement title = titleGo.AddComponent<UIListViewTitleElement>();
        Set(title, "TextLocalisationElement", Child(titleGo, "Text").AddComponent<Localize>());
        return new (string, object)[] { ("titlePrefab", title),
            ("inputElementPrefab", Row<UIListViewInputElement>((go, r) => r.tmpInputField = Child(go, "Field").AddComponent<TMP_InputField>())),
            ("sliderElementPrefab", Row<UIListViewSliderElement>((go, r) =>
            {
                r.sliderField = Child(go, "Slider").AddComponent<Slider>();
                r.minValue = Child(go, "Min").AddComponent<TextMeshProUGUI>();
                r.maxValue = Child(go, "Max").AddComponent<TextMeshProUGUI>();
                r.currentValue = Child(go, "Value").AddComponent<TextMeshProUGUI>();
            })),
            ("toggleElementPrefab", Row<UIListViewToggleElement>((go, r) => { r.toggleField = Child(go, "Toggle").AddComponent<Toggle>(); r.toggleField.graphic = Child(go, "Check").AddComponent<Image>(); })),
            ("dropdownElementPrefab", Row<UIListViewDropdownElement>((go, r) => r.tmpDropdownField = Child(go, "Dropdown").AddComponent<TMP_Dropdown>())),
            ("remapControlElementPrefab", Row<UIListViewRemapControlElement>((go, r) =>
            {
                Set(r, "actionNameLabel", Child(go, "Action").AddComponent<TextMeshProUGUI>());
                Set(r, "remapButton", Child(go, "Button").AddComponent<Button>());
                Set(r, "remapButtonLabel", Child(go, "Key").AddComponent<TextMeshProUGUI>());
            })) };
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

/// <summary>Base of the tests of Steam games: the Steam stand-in keeps static state, so every test starts and ends with its API shut down.</summary>
public abstract class SteamGameTest : GameTest
{
    protected SteamGameTest() { Steamworks.SteamAPI.Shutdown(); Steamworks.GameServer.Shutdown(); }

    public override void Dispose()
    {
        base.Dispose();
        Steamworks.GameServer.Shutdown();
        Steamworks.SteamAPI.Shutdown();
    }
}
