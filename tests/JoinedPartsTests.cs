using System.Collections.Generic;
using System.Reflection;
using ProjectX;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.Data;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.Ragdoll;
using ProjectX.UI;
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

/// <summary>
/// Parts the game joins across objects: the sprint key read by the player's movement, the game-state
/// messages from the server's round to the clients' GameManager, and the attack direction handed to the
/// attack ability.
/// </summary>
public class JoinedPartsTests : GameTest
{
    [Fact]
    public void Holding_the_sprint_action_while_moving_makes_the_movement_step_a_sprint()
    {
        // The object stays inactive while its components are added and wired, so their Awake and
        // OnEnable run only at SetActive(true) and already see the player and controller fields.
        GameObject go = new GameObject("Player");
        go.SetActive(false);
        go.AddComponent<NetworkIdentity>();
        CharacterController controller = go.AddComponent<CharacterController>();
        ProjectX.Player.NetworkPlayer movement = go.AddComponent<ProjectX.Player.NetworkPlayer>();
        Set(movement, "player", go.transform);
        Set(movement, "characterController", controller);
        go.SetActive(true);
        // One frame lets the movement's Start run before the input component exists; the input is
        // then attached and wired by field.
        Frames(1);
        XPlayerInput input = go.AddComponent<XPlayerInput>();
        Set(movement, "m_PlayerInput", input);
        // Called directly because no network spawn here makes this object the local player.
        input.OnStartLocalPlayer();

        // Player 0's buttons are set by value; they stay held until ClearSetValues.
        Player keys = ReInput.players.GetPlayer(0);
        keys.SetButton(RewiredConsts.Action.Sprint, true);
        keys.SetButton(RewiredConsts.Action.MoveForward, true);
        NetworkMovement.Inputs inputs = default;
        movement.GetInputs(ref inputs);
        // Cleared before the asserts, so a failing assert does not leave Sprint and MoveForward
        // held for later tests.
        keys.ClearSetValues();
        Assert.Equal(1f, inputs.forward);
        Assert.True(inputs.sprint);
        // Sprint, fast walk and walk are exclusive, so holding Sprint clears the other two.
        Assert.False(inputs.fastWalk);                   // at most one gait
        Assert.False(inputs.walk);
    }

    /// <summary>
    /// The attack test listens on Port + 1, so its server never binds the same port as a listen
    /// host.
    /// </summary>
    const int Port = 7820;

    /// <summary>The boot scene's network objects and a "Lobby" level with a spawn point; the host started as LevelManager does.</summary>
    static UNetManager StartListenHost(NetworkMessageData messageData)
    {
        LobbyLevel(1);
        ServerConfigList.ServerConfig config = ScriptableObject.CreateInstance<ServerConfigList.ServerConfig>();
        // The preset list holds only this config, and it is made the current one.
        Create<ServerConfigList.ServerConfigManager>(null, ("serverConfigPresets", new[] { config })).CurrentServerConfig = config;

        UNetManager net = NetworkManagerObject(messageData);
        // Two frames so the network objects have woken before CreateGame uses them.
        Frames(2);

        Assert.True(net.CreateGame(Port, ServerType.Listen, "Lobby", "Test", LevelType.None, 0, ""));
        net.StartGame();
        Frames(3);
        return net;
    }

    /// <summary>Steps frames until the condition holds (the game's timers run on the real clock).</summary>
    static void Until(System.Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Gives up after 5 seconds of real time without failing; the caller's asserts then report
        // the state it stopped in. The sleep lets the real clock move between frames.
        while (!done() && clock.Elapsed.TotalSeconds < 5) { System.Threading.Thread.Sleep(5); Frames(1); }
    }

    [Fact]
    public void The_round_s_countdown_start_and_end_reach_the_host_client_s_game_manager()
    {
        NetworkMessageData messages = ScriptableObject.CreateInstance<NetworkMessageData>();
        // Only StartGame is listed, so it is the only message type the clients show.
        messages.messageDatas = new List<NetworkMessageData.MessageData> { new NetworkMessageData.MessageData { messageType = NetworkMessageType.StartGame } };
        GameData gameData = ScriptableObject.CreateInstance<GameData>();
        // A minimum of 1 lets the host alone start the round.
        gameData.minNumberOfPlayers = 1;
        Create<GameDataManager>(null, ("quarryAssData", ScriptableObject.CreateInstance<QuarryAssignmentData>()), ("gameData", gameData));
        Create<BrareBex.Achievements.AchievementsManager>();   // the boot scene's managers
        Create<SELDELOR.AI.NPCManager>();
        Create<SELDELOR.AI.GuardManager>();
        StartListenHost(messages);
        ServerConfigList.ServerConfig config = ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig;
        // With zero-length countdowns the round starts, and ends, as soon as the states are
        // checked.
        config.lobbyCountdownSecs = 0;
        config.gameCountdownMins = 0;
        TimerData timers = ScriptableObject.CreateInstance<TimerData>();
        timers.timerInfo = new TimerInfo[7];
        // One 0.3-second timer for each of the 7 TimerID values 0 to 6, so any timer the round
        // starts ends within the 5-second wait.
        for (int i = 0; i < timers.timerInfo.Length; i++) timers.timerInfo[i] = new TimerInfo(UITimerElement.TimerType.Lobby, (TimerInfo.TimerID)i, 0.3f);
        Set(TimerNetworkManager.Instance, "timersData", timers);

        var meter = new List<bool>();
        System.Action<bool> onMeter = meter.Add;
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), onMeter);
        var shown = new List<NetworkMessageType>();
        System.Action<NetworkMessageData.MessageData> onShown = m => shown.Add(m.messageType);
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage), onShown);

        // The level's GameManager, spawned on the host with the managers its OnStartServer spawns.
        GameManager game = LevelGameManager(messages);
        GameStateManager states = (GameStateManager)Get(game, "gameStateManager");

        // Both the console flag and the two recorders are read here, at the round's start, before
        // the round's end adds to them.
        Until(() => states.CurrentState == GameState.GameInProgress);
        Frames(2);
        bool inGameplay = ProjectX.Console.ConsoleManager.Instance.LocalInGameplay;
        var atCountdown = (meter.ToArray(), shown.ToArray());
        Until(() => states.CurrentState == GameState.GameOver);   // a round of 0 minutes ends as it starts
        Frames(2);
        // Unregistered before the asserts, so a failing assert does not leave handlers on the
        // shared event bus.
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), onMeter);
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage), onShown);

        Assert.True(inGameplay);                                   // the initial countdown
        Assert.Equal(new[] { true }, atCountdown.Item1);
        Assert.Empty(atCountdown.Item2);                           // the round starts with the GameStart timer
        Assert.Equal(new[] { NetworkMessageType.StartGame }, shown);
        Assert.Equal(new[] { true, false }, meter);                // the round's end hides the meter
    }

    /// <summary>A networked object as a level holds it: fields set before it wakes, spawned on the running server.</summary>
    static GameObject Networked(string name, System.Action<GameObject> build)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<NetworkIdentity>();
        build(go);
        go.SetActive(true);
        // Spawned only while a server runs. In the attack test the GameManager is made before
        // NetworkServer.Listen, so it is never spawned.
        if (NetworkServer.active) NetworkServer.Spawn(go);
        return go;
    }

    [Fact]
    public void The_direction_the_server_starts_an_attack_with_picks_the_attacker_s_animation()
    {
        Networked("GameManager", go => go.AddComponent<GameManager>());
        Create<SELDELOR.AI.NPCManager>();
        BatWeapons();
        Frames(1);
        // Port + 1 keeps clear of the port the listen-host tests use.
        Assert.True(NetworkServer.Listen(Port + 1));
        Networked("ExposureManager", go => Set(go.AddComponent<ExposureManager>(), "exposureData", ScriptableObject.CreateInstance<ExposureData>()));
        GameObject front = ArmedPlayer("Front").gameObject, still = ArmedPlayer("Still").gameObject;
        GameObject victim = Networked("Victim", go => { go.AddComponent<XPlayer>(); go.AddComponent<PlayerKill>(); });
        Frames(1);

        // PlayerKill's StartAttack, as ServerStartAttack and RpcStartAttack run it on the attacker's object.
        MethodInfo startAttack = typeof(PlayerKill).GetMethod("StartAttack", BindingFlags.Instance | BindingFlags.NonPublic, null,
            new[] { typeof(NetworkInstanceId), typeof(NetworkInstanceId), typeof(AttackDirectionState), typeof(Vector3), typeof(Quaternion), typeof(bool), typeof(bool) }, null);
        // A throw inside StartAttack comes out of Invoke wrapped in a TargetInvocationException.
        bool Start(GameObject attacker, AttackDirectionState direction) => (bool)startAttack.Invoke(attacker.GetComponent<PlayerKill>(),
            new object[] { attacker.GetComponent<XPlayer>().netId, victim.GetComponent<XPlayer>().netId, direction, Vector3.zero, Quaternion.identity, false, false });

        Assert.True(Start(front, AttackDirectionState.AttackFromFront));
        Assert.True(Start(still, AttackDirectionState.None));
        Assert.Equal("Bludgeon_One.Attack", front.GetComponent<Opsive.ThirdPersonController.AnimatorMonitor>().BaseLayerState);
        // With no attack direction the attack still starts but sets no base layer state, which
        // stays empty.
        Assert.Equal("", still.GetComponent<Opsive.ThirdPersonController.AnimatorMonitor>().BaseLayerState);
    }
}
