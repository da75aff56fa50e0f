using System;
using System.Collections.Generic;
using System.Linq;
using ProjectX;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.Data;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.UI.HUD;
using ProjectX.Weapons;
using SELDELOR.AI;
using ServerConfigList;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Object = UnityEngine.Object;

/// <summary>
/// Players, bots, spawning, environment events, kill data, characters, weapons, NPCs and the HUD's
/// status queue, on a server of this process built as the level would hold it.
/// </summary>
public class PlayerAndAbilityTests : GameTest
{
    static T With<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields) Set(target, field, value);
        return target;
    }

    /// <summary>The server-side managers of a level, with the server listening.</summary>
    static ServerConfig Server(int port)
    {
        ServerConfig config = Asset<ServerConfig>();
        Create<ServerConfigManager>().CurrentServerConfig = config;
        Create<GameDataManager>(null, ("quarryAssData", Asset<QuarryAssignmentData>()), ("gameData", Asset<GameData>()),
            ("botNameData", Asset<BotNameData>(("botForenames", new[] { "Ada", "Bob", "Cy" }), ("botSurnames", new[] { "Dee", "Eve", "Fox" }))));
        Create<GameConfig>();
        GameObject net = new GameObject("UNetManager") { tag = "UNetManager" };
        net.AddComponent<ProjectX.Networking.UNetManager>().enabled = false;   // found by its tag; its boot is not under test
        GameManager game = Create<GameManager>();
        Create<PlayerManager>();
        Assert.True(NetworkServer.Listen(port));
        Spawned("LobbyNetworkManager", Vector3.zero, typeof(LobbyNetworkManager));
        Spawned("UINetworkManager", Vector3.zero, typeof(ProjectX.Networking.UINetworkManager));
        Set(game, "gameStateManager", new GameStateManager());              // as its OnStartServer builds it
        Frames(1);
        return config;
    }

    /// <summary>A networked object woken with its components and spawned on the running server, as the game's prefabs are.</summary>
    static GameObject Spawned(string name, Vector3 position, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<NetworkIdentity>();
        foreach (Type type in components) go.AddComponent(type);
        go.SetActive(true);
        NetworkServer.Spawn(go);
        return go;
    }

    static uint Player(Vector3 position, params Type[] more) =>
        Spawned("Player", position, new[] { typeof(XPlayer), typeof(PlayerKill) }.Concat(more).ToArray()).GetComponent<XPlayer>().PlayerID;

    static uint Bot(Vector3 position, params Type[] more) =>
        Spawned("Bot", position, new[] { typeof(XBotPlayer), typeof(PlayerKill) }.Concat(more).ToArray()).GetComponent<XPlayer>().PlayerID;

    static void Seconds(float seconds)
    {
        for (float t = 0; t < seconds - 0.001f; t += 0.05f) EngineLoop.Step(0.05f);
    }

    static WeaponManager Weapons(params (WeaponType type, WeaponSet set, bool overrides, float range)[] weapons)
    {
        var types = weapons.Select(w => With(new WeaponTypeData(), ("weaponType", w.type), ("weaponSet", w.set), ("overrideSetData", w.overrides), ("killRange", w.range))).ToList();
        var sets = weapons.Select(w => w.set).Distinct().Select(s => With(new WeaponSetData(), ("weaponSet", s), ("killRange", 2f))).ToList();
        return Create<WeaponManager>(null, ("weaponsData", Asset<WeaponsData>(("weaponTypeData", types), ("weaponSetData", sets))));
    }

    // ---- environment events ----

    static EnvironmentEvent EnvEvent(EnvironmentEventType type, bool interval, float period = 0f) =>
        With(new EnvironmentEvent(), ("eventType", type), ("isInterval", interval), ("timePeriod", period));

    [Fact]
    public void A_player_s_movement_swaps_its_repeating_environment_event_and_a_one_shot_fires_each_time_it_is_started()
    {
        Create<EnvironmentEventManager>(null, ("eventDefinitionsSO", Asset<EnvironmentEventDefinitions>(("environmentEvents", new List<EnvironmentEvent>
            { EnvEvent(EnvironmentEventType.PlayerRunning, true, 1f), EnvEvent(EnvironmentEventType.PlayerIdle, true, 2f), EnvEvent(EnvironmentEventType.Corpse, false) }))));
        Server(7861);
        var fired = new List<(GameObject source, EnvironmentEventType type, float at)>();
        Action<GameObject, Vector3, EnvironmentEvent, GameObject> onEvent = (source, at, e, other) => fired.Add((source, e.EventType, Time.time));
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EnvironmentEvent), onEvent);
        undo.Add(() => EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EnvironmentEvent), onEvent));
        GameObject player = Spawned("Player", Vector3.zero, typeof(XPlayer), typeof(EnvironmentEventGenerator), typeof(PlayerEvents));
        Frames(1);

        // As the player's movement reports a sprint start (NetworkPlayer.FireMovementEvent).
        float start = Time.time;
        EnvironmentEvent running = EnvironmentEventManager.Instance.GetEnvironmentEventForEventID(EventID.Running);
        EventHandler.ExecuteEvent(EventID.Running.ToString(), player.GetComponent<XPlayer>(), running);
        Seconds(2.5f);
        Assert.All(fired, f => Assert.Same(player, f.source));
        Assert.Equal(new[] { EnvironmentEventType.PlayerRunning, EnvironmentEventType.PlayerRunning, EnvironmentEventType.PlayerRunning }, fired.Select(f => f.type));
        Assert.InRange(fired[0].at - start, 0f, 0.3f);                    // within one 0.25 s poll
        Assert.InRange(fired[2].at - fired[1].at, 0.95f, 1.05f);           // then every TimePeriod

        fired.Clear();
        EventHandler.ExecuteEvent(EventID.Idle.ToString(), player.GetComponent<XPlayer>(), EnvironmentEventManager.Instance.GetEnvironmentEventForEventID(EventID.Idle));
        Seconds(3f);
        Assert.Equal(new[] { EnvironmentEventType.PlayerIdle, EnvironmentEventType.PlayerIdle }, fired.Select(f => f.type));   // running stopped

        fired.Clear();
        EnvironmentEventGenerator generator = player.GetComponent<EnvironmentEventGenerator>();
        generator.StartGeneratingEvent(EnvironmentEventType.Corpse);
        generator.StartGeneratingEvent(EnvironmentEventType.Corpse);      // one-shots are not held: each start fires
        generator.StartGeneratingEvent(EnvironmentEventType.PlayerIdle);  // already running: ignored
        generator.StartGeneratingEvent(EnvironmentEventType.Riposte);     // no definition: nothing
        Assert.Equal(new[] { EnvironmentEventType.Corpse, EnvironmentEventType.Corpse }, fired.Select(f => f.type));
    }

    // ---- kill data and its bonus flags ----

    [Fact]
    public void Kill_data_takes_the_bonus_flags_weapon_rank_and_exposure_band_from_the_attack_s_states()
    {
        Server(7862);
        GameObject a = Spawned("A", Vector3.zero, typeof(XPlayer), typeof(PlayerKill)), b = Spawned("B", Vector3.zero, typeof(XPlayer), typeof(PlayerKill));
        Frames(1);
        Weapons(new[] { (WeaponType.BaseballBat, WeaponSet.Bludgeon, false, 0f) });
        RewardModifier band = With(new RewardModifier(), ("minCompareVal", 50f), ("maxCompareVal", 100f), ("modifierValue", 2f));
        RewardManager rewards = Create<RewardManager>(null, ("exposureAdditives", new List<RewardModifier> { band }));
        Frames(1);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));   // every player gets an RFK table
        NetworkIdentity attacker = a.GetComponent<NetworkIdentity>(), victim = b.GetComponent<NetworkIdentity>();

        KillData kill = GameManager.GenerateKillData(attacker, victim, WeaponType.BaseballBat,
            new KillBonusStates { attackerInVignette = true, victimRevealed = true, exposureVal = 50f });
        Assert.Equal((attacker.netId.Value, victim.netId.Value), (kill.killerID, kill.deceasedID));
        Assert.Equal(KillBonus.Hidden | KillBonus.Ability, kill.killBonus);
        Assert.True(kill.victimRevealed);
        Assert.False(kill.killerDisguised);
        Assert.Equal(rewards.GetRankForWeapon(attacker.netId.Value, WeaponSet.Bludgeon), kill.weaponRank);
        Assert.InRange(kill.weaponRank, 0, 4);
        Assert.Equal(2f, kill.exposureMod);

        kill = GameManager.GenerateKillData(attacker, victim, WeaponType.BaseballBat,
            new KillBonusStates { victimExposed = true, attackerDisguised = true, exposureVal = 100f });
        Assert.Equal(KillBonus.Exposed | KillBonus.Ability, kill.killBonus);
        Assert.True(kill.killerDisguised);
        Assert.Equal(0f, kill.exposureMod);                                 // bands are [min, max)

        Assert.Equal(KillBonus.None, GameManager.GenerateKillData(attacker, victim, WeaponType.BaseballBat, new KillBonusStates()).killBonus);
        Assert.Equal(0u, GameManager.GenerateKillData(attacker, null, WeaponType.BaseballBat, null).killerID);
        KillData innocent = GameManager.GenerateInnocentKillData(attacker.netId.Value, 0);
        Assert.Equal((KillType.KILL_INNOCENT, attacker.netId.Value), (innocent.killType, innocent.killerID));
    }

    // ---- humiliation ----

    [Fact]
    public void A_completed_humiliation_is_resolved_on_the_server_and_pays_the_humiliation_bonus()
    {
        Server(7863);
        GameObject a = Spawned("A", Vector3.zero, typeof(XPlayer), typeof(PlayerKill));
        uint victim = Player(Vector3.zero);
        Frames(1);
        Create<RewardManager>();
        Frames(1);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));
        var scores = new List<(uint, int)>();
        Action<uint, int> onScore = (p, s) => scores.Add((p, s));
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ScoreChanged), onScore);
        undo.Add(() => EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ScoreChanged), onScore));
        var resolved = new List<(uint, uint)>();
        Action<uint, uint> onResolved = (p, v) => resolved.Add((p, v));
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.HumiliationResolved), onResolved);
        undo.Add(() => EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.HumiliationResolved), onResolved));
        uint me = a.GetComponent<XPlayer>().PlayerID;

        a.GetComponent<PlayerKill>().LocalCompleteHumiliate(victim);    // XHumiliate, when its animation ends
        a.GetComponent<PlayerKill>().LocalCompleteHumiliate(victim);
        Assert.Equal(new[] { (me, victim), (me, victim) }, resolved);
        Assert.Equal(new[] { (me, 3), (me, 6) }, scores);
    }

    [Fact]
    public void A_humiliation_that_stops_switches_humiliation_off_only_on_the_ragdolls_of_the_player_who_humiliated()
    {
        Create<ProjectX.Ragdoll.ProjectXRagdollManager>();
        GameObject mine = RagdollKilledBy(5), other = RagdollKilledBy(6);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HumiliationStopped), 5u);     // XHumiliate, player 5
        Assert.Equal((false, true), (mine.activeSelf, other.activeSelf));
    }

    /// <summary>A client ragdoll made for a character player killerID killed, humiliation on; returns its indicator.</summary>
    static GameObject RagdollKilledBy(uint killerID)
    {
        GameObject indicator = new GameObject("Indicator");
        ProjectX.Ragdoll.XClientRagdoll ragdoll = Create<ProjectX.Ragdoll.XClientRagdoll>(null, ("indicatorGameObject", indicator));
        ragdoll.Create(CharacterType.None, 0, new GameObject("Source"), 9, WeaponType.BaseballBat);
        ragdoll.KillerNetID = killerID;
        ragdoll.EnableHumiliate(true, killerID, 9);
        return indicator;
    }

    // ---- arrest ----

    [Fact]
    public void A_second_arrest_made_soon_after_an_early_release_lasts_its_full_time()
    {
        Server(7868);
        XPlayer player = ArmedPlayer("Player", typeof(Arrested));
        Frames(1);
        Arrested arrested = player.GetComponent<Arrested>();
        PlayerAbilities abilities = player.GetComponent<PlayerAbilities>();

        Assert.True(abilities.ServerTryStartAbility(arrested));              // arrest lasts 5 s
        Seconds(3f);
        Assert.True(abilities.ServerTryStopAbility(arrested, true));        // released early
        Assert.True(abilities.ServerTryStartAbility(arrested));
        Seconds(2.5f);                                                       // the first arrest's 5 s have passed
        Assert.True(arrested.IsActive);
        Seconds(3f);
        Assert.False(arrested.IsActive);                                     // the second's own 5 s end it
    }

    // ---- ability input ----

    [Fact]
    public void An_ability_button_runs_its_event_on_the_player_who_pressed_it_and_not_game_wide()
    {
        Host(player: go => { go.AddComponent<XPlayerInput>(); Arm(go); });
        XPlayer me = PlayerManager.Instance.GetPlayerByNetId(PlayerManager.Instance.LocalPlayerID);
        me.GetComponent<XPlayerInput>().OnStartLocalPlayer();
        typeof(PlayerAbilities).GetMethod("RegisterAbilityInput", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(me.GetComponent<PlayerAbilities>(), new object[] { "Ability 1", "OnAbility1Down", string.Empty });   // an ability's "OnAbilityRegisterInput"
        int onPlayer = 0, gameWide = 0;
        Action player = () => onPlayer++, everyone = () => gameWide++;
        EventHandler.RegisterEvent(me.gameObject, "OnAbility1Down", player);
        EventHandler.RegisterEvent("OnAbility1Down", everyone);
        undo.Add(() => EventHandler.UnregisterEvent("OnAbility1Down", everyone));

        Rewired.ReInput.players.GetPlayer(0).SetButton(RewiredConsts.Action.Ability_1, true);
        Frames(2);
        Rewired.ReInput.players.GetPlayer(0).ClearSetValues();
        Assert.True(onPlayer > 0);
        Assert.Equal(0, gameWide);
    }

    // ---- stun ----

    [Fact]
    public void On_the_server_each_stunned_player_waits_for_the_resolution_of_its_own_stun()
    {
        Server(7869);
        XPlayer a = ArmedPlayer("A", typeof(XStunned)), b = ArmedPlayer("B", typeof(XStunned));
        Frames(1);
        EventHandler.ExecuteEvent(a.gameObject, Events.GetEventIDString(EventID.Stun), new KillData { deceasedID = a.PlayerID });
        EventHandler.ExecuteEvent(b.gameObject, Events.GetEventIDString(EventID.Stun), new KillData { deceasedID = b.PlayerID });

        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StunResolved), new KillData { deceasedID = b.PlayerID, killType = KillType.KILL_HUNTER });
        Assert.Equal((false, true), (a.GetComponent<XStunned>().IsActive, b.GetComponent<XStunned>().IsActive));
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StunResolved), new KillData { deceasedID = a.PlayerID, killType = KillType.KILL_HUNTER });
        Assert.True(a.GetComponent<XStunned>().IsActive);
    }

    // ---- the player registry ----

    [Fact]
    public void Players_and_bots_are_registered_by_kind_a_leaver_is_announced_while_still_found_and_the_farthest_bot_is_kicked()
    {
        Server(7864);
        uint human = Player(Vector3.zero);
        uint near = Bot(new Vector3(3, 0, 0)), far = Bot(new Vector3(0, 0, 12)), beyond = Bot(new Vector3(30, 0, 0));
        Frames(1);
        PlayerManager players = PlayerManager.Instance;
        Assert.Equal((4, 3, 1), (players.PlayerCount, players.BotCount, players.HumanPlayerCount));
        Assert.Equal(new[] { human }, players.HumanPlayerIDs);

        Assert.Equal(beyond, players.GetBotToKick());                       // farthest from any human
        var left = new List<(uint, bool)>();
        On<uint>(EventID.PlayerDisconnected, id => left.Add((id, players.GetPlayerByNetId(id) != null)));
        players.RemovePlayer(new NetworkInstanceId(beyond));
        players.RemovePlayer(new NetworkInstanceId(beyond));                // unknown now: nothing
        Assert.Equal(new[] { (beyond, true) }, left);
        Assert.Null(players.GetPlayerByNetId(beyond));
        Assert.Equal(far, players.GetBotToKick());
        players.RemovePlayer(new NetworkInstanceId(far));
        Assert.Equal(near, players.GetBotToKick());                         // the last bot, wherever it is
        Assert.Equal((2, 1), (players.PlayerCount, players.BotCount));

        // A bot added while a round runs is told to join it and start the level.
        Set(Get(GameManager.Instance, "gameStateManager"), "currentState", GameState.GameInProgress);
        var joining = new List<uint>();
        On<uint>(EventID.PlayerReadyToJoinGameInProgress, joining.Add);
        On<uint>(EventID.ServerStartLevel, joining.Add);
        uint late = Bot(Vector3.zero);
        Player(Vector3.zero);
        Frames(1);
        Assert.Equal(new[] { late, late }, joining);
    }

    // ---- spawn and respawn ----

    /// <summary>A level's spawn points, each linked to its networked vignette, under a SpawnLocationManager.</summary>
    static void SpawnPoints(ProjectX.SpawnMode mode, params Vector3[] positions)
    {
        GameObject parent = new GameObject("SpawnLocations");
        foreach (Vector3 position in positions)
        {
            VignetteInteractable vignette = Spawned("Vignette", position, typeof(VignetteInteractable)).GetComponent<VignetteInteractable>();
            GameObject point = new GameObject("Spawn");
            point.SetActive(false);
            point.transform.position = position;
            Set(point.AddComponent<SpawnLocation>(), "vignette", vignette);
            point.transform.SetParent(parent.transform, false);
            point.SetActive(true);
        }
        Create<SpawnLocationManager>(null, ("normalSpawnLocations", parent), ("playerSpawnMode", mode));
        Frames(1);
    }

    [Fact]
    public void A_dead_bot_respawns_after_three_seconds_at_its_sequence_spawn_point_and_at_once_after_a_death_trigger()
    {
        Server(7865);
        Create<EndGameManager>();
        SpawnPoints(ProjectX.SpawnMode.Sequence, new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 0));
        XBotPlayer second = Spawned("Bot", Vector3.zero, typeof(XBotPlayer), typeof(PlayerKill), typeof(PlayerRespawn)).GetComponent<XBotPlayer>();
        XBotPlayer wrapped = Spawned("Bot", Vector3.zero, typeof(XBotPlayer), typeof(PlayerKill), typeof(PlayerRespawn)).GetComponent<XBotPlayer>();
        second.DebugSpawnSequenceIndex = 1;
        wrapped.DebugSpawnSequenceIndex = 5;                                 // past the end: the first point
        Frames(1);
        int respawned = 0;
        Action onRespawn = () => respawned++;
        EventHandler.RegisterEvent(second.gameObject, Events.GetEventIDString(EventID.OnRespawn), onRespawn);

        EventHandler.ExecuteEvent(second.gameObject, Events.GetEventIDString(EventID.Die), new KillData { killType = KillType.KILL_QUARRY });
        Seconds(2.8f);
        Assert.Equal(Vector3.zero, second.transform.position);
        Seconds(0.4f);
        Assert.Equal(new Vector3(20, 0, 0), second.transform.position);
        Assert.Equal(1, respawned);

        EventHandler.ExecuteEvent(wrapped.gameObject, Events.GetEventIDString(EventID.Die), new KillData { killType = KillType.KILL_DEATH_TRIGGER });
        Frames(1);
        Assert.Equal(new Vector3(10, 0, 0), wrapped.transform.position);
    }

    // ---- bot lifecycle and names ----

    static GameObject BotPrefab()
    {
        GameObject holder = new GameObject("Bot (asset)");
        holder.SetActive(false);
        Object.DontDestroyOnLoad(holder);
        GameObject go = new GameObject("Bot");
        go.transform.SetParent(holder.transform, false);
        go.AddComponent<NetworkIdentity>();
        go.AddComponent<XBotPlayer>();
        go.AddComponent<PlayerKill>();
        go.AddComponent<PlayerCharacter>();
        return go;
    }

    static CharacterData Character(CharacterType type, params CharacterSkinData[] skins) =>
        With(new CharacterData(), ("characterType", type), ("characterSkins", skins));

    static CharacterSkinData Skin(int index, SkinUnlockType unlock = SkinUnlockType.None, bool disabled = false, BrareBex.Achievements.Achievements achievement = default) =>
        With(new CharacterSkinData(), ("skinIndex", index), ("unlockType", unlock), ("disabled", disabled), ("achievementType", achievement));

    static CharacterManager Characters(GameObject botPrefab, params CharacterData[] characters)
    {
        var data = Asset<CharactersData>();
        data.characterData = characters.ToList();
        data.attachmentsData = new List<CharacterAttachmentsData>();
        return Create<CharacterManager>(null, ("charactersData", data), ("botPrefab", botPrefab));
    }

    [Fact]
    public void Bots_fill_the_configured_count_with_names_from_the_synced_seed_and_leave_or_replace_as_the_count_changes()
    {
        ServerConfig config = Server(7866);
        SpawnPoints(ProjectX.SpawnMode.Sequence, new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0), new Vector3(4, 0, 0));
        Characters(BotPrefab(), Character(CharacterType.Admiral, Skin(1), Skin(2)), With(Character(CharacterType.Brute, Skin(1)), ("disabled", true)));
        BotManager bots = Spawned("BotManager", Vector3.zero, typeof(BotManager)).GetComponent<BotManager>();
        Set(bots, "randomBotNameSeed", 1);
        Player(Vector3.zero, typeof(PlayerCharacter));                      // bots avoid the characters in use
        Frames(1);
        config.numberOfBots = 3;
        string NameOf(uint id) => PlayerManager.Instance.GetPlayerByNetId(id).GetComponent<XBotPlayer>().DisplayName;

        Assert.Equal(3, bots.InitBots());
        Frames(1);
        PlayerManager players = PlayerManager.Instance;
        Assert.Equal((4, 3), (players.PlayerCount, players.BotCount));
        Assert.Equal(new[] { "Bob Dee (Bot)", "Ada Eve (Bot)", "Ada Dee (Bot)" }, players.BotIDs.Select(NameOf));
        Assert.All(players.BotIDs, id => Assert.Equal(CharacterType.Admiral, players.GetPlayerByNetId(id).GetComponent<PlayerCharacter>().CharacterType));
        Assert.Equal(new[] { new Vector3(2, 0, 0), new Vector3(3, 0, 0), new Vector3(4, 0, 0) }, players.BotIDs.Select(id => players.GetPlayerByNetId(id).transform.position));

        config.numberOfBots = 4;                                             // a leaver is replaced under the count
        uint replacement = bots.PlayerDisconnected();
        Frames(1);
        Assert.Equal("Cy Fox (Bot)", NameOf(replacement));                   // the next name slot
        Assert.Equal(0u, bots.PlayerDisconnected());

        Assert.Equal(0, bots.InitBots());                                    // already there
        config.numberOfBots = 1;
        Assert.Equal(0, bots.InitBots());                                    // three removed, the farthest first
        Frames(1);
        Assert.Equal(new[] { replacement }, players.BotIDs);                 // the one nearest the human stays
    }

    // ---- skins ----

    [Fact]
    public void A_chosen_skin_is_kept_only_while_available_or_unlocked_and_locked_or_disabled_skins_fall_back_to_the_first()
    {
        string statsDir = Environment.GetEnvironmentVariable("STEAM_STATS_DIR");
        Steamworks.SteamAPI.Shutdown();
        Environment.SetEnvironmentVariable("STEAM_STATS_DIR", System.IO.Path.Combine(Folder, "steam"));   // this user's own, empty stats
        undo.Add(() => { Steamworks.SteamAPI.Shutdown(); Environment.SetEnvironmentVariable("STEAM_STATS_DIR", statsDir); });
        Create<SteamManager>();
        var statistics = Asset<BrareBex.Achievements.StatisticDatabase>();
        statistics.data = new List<BrareBex.Achievements.Statistic> { new BrareBex.Achievements.Statistic { Name = "kills_quarry" } };
        var triggers = Asset<BrareBex.Achievements.TriggerDatabase>();
        triggers.data = new List<BrareBex.Achievements.Trigger> { new BrareBex.Achievements.Trigger { Name = "One", Statistic = "kills_quarry", TriggerValue = 1 } };
        var achievement = new BrareBex.Achievements.Achievement { ID = "KILL_QUARRY_25", Name = "KILL_QUARRY_25" };
        achievement.Triggers.Add("One");
        var achievementData = Asset<BrareBex.Achievements.AchievementDatabase>();
        achievementData.data = new List<BrareBex.Achievements.Achievement> { achievement };
        var achievements = Create<BrareBex.Achievements.AchievementsManager>(null, ("achievementData", achievementData), ("triggerData", triggers),
            ("statisticData", statistics), ("statisticCategoryDatabase", Asset<BrareBex.Achievements.StatisticCategoryDatabase>()));
        Frames(3);
        CharacterManager characters = Characters(null, Character(CharacterType.Doxy, Skin(1), Skin(2), Skin(3, SkinUnlockType.Achievement, achievement: BrareBex.Achievements.Achievements.KILL_QUARRY_25),
            Skin(4, SkinUnlockType.DLC_Deluxe), Skin(5, disabled: true)));
        int Chosen(int skin) { UserPrefs.SetLastUsedCharacterSkin(skin, CharacterType.Doxy); return UserPrefs.GetLastUsedCharacterSkin(CharacterType.Doxy); }
        UserPrefs.SetLastUsedCharacter(CharacterType.Doxy);
        UserPrefs.GetLastUsedCharacterSkin(CharacterType.Doxy);            // a first read stores skin 0 for every character

        Assert.Equal(new[] { 1, 2, 3, 4 }, characters.GetAvailableCharacterSkins(CharacterType.Doxy).Select(s => s.SkinIndex));
        Assert.Equal(1, Chosen(1));                                          // no unlock needed
        Assert.Equal(0, Chosen(2));                                          // its achievement is still locked
        Assert.Equal(SkinState.Locked, characters.GetSkinState(characters.GetSkinData(CharacterType.Doxy, 2)));
        Assert.Equal(0, Chosen(3));                                          // DLC not owned
        Assert.Equal(0, Chosen(4));                                          // disabled
        Assert.Equal(SkinState.Disabled, characters.GetSkinState(characters.GetSkinData(CharacterType.Doxy, 4)));

        Assert.True(achievements.AddToStatistic(BrareBex.Achievements.Statistics.kills_quarry, 1));
        Frames(3);
        Assert.Equal(2, Chosen(2));                                          // unlocked now
        Assert.Equal(SkinState.Unlocked, characters.GetSkinState(characters.GetSkinData(CharacterType.Doxy, 2)));
    }

    // ---- weapon data ----

    [Fact]
    public void A_weapon_s_kill_range_is_its_own_only_when_it_overrides_a_set_it_keeps_otherwise_its_set_s()
    {
        WeaponManager weapons = Weapons((WeaponType.BaseballBat, WeaponSet.Bludgeon, false, 9f), (WeaponType.Blunderbuss, WeaponSet.Bludgeon, true, 5f),
            (WeaponType.BowieKnife, WeaponSet.None, true, 7f));
        Frames(1);
        Assert.Equal(2f, weapons.GetKillRange(WeaponType.BaseballBat));      // the set's
        Assert.Equal(5f, weapons.GetKillRange(WeaponType.Blunderbuss));      // its own override
        Assert.Equal(0f, weapons.GetKillRange(WeaponType.BowieKnife));            // an override without a set
        Assert.Equal(0f, weapons.GetKillRange(WeaponType.None));
        Assert.Equal(WeaponSet.Bludgeon, weapons.GetWeaponSet(WeaponType.Blunderbuss));
        Assert.Throws<KeyNotFoundException>(() => weapons.GetKillRange(WeaponType.Cleaver));
    }

    // ---- weapon pickup ----

    [Fact]
    public void A_weapon_pickup_cut_short_by_an_attack_never_hands_over_the_weapon()
    {
        BatWeapons();
        Host(player: go => { Arm(go, typeof(XWeaponPickup)); go.AddComponent<XNetworkInteractions>(); });
        XPlayer me = PlayerManager.Instance.GetPlayerByNetId(PlayerManager.Instance.LocalPlayerID);
        GameObject box = new GameObject("WeaponBox");                       // a shooting box where the host stands
        box.SetActive(false);
        box.AddComponent<NetworkIdentity>();
        Set(box.AddComponent<WeaponPickupInteractable>(), "weaponSpawner", With(box.AddComponent<WeaponSpawner>(), ("defaultWeaponSet", WeaponSet.Shooting)));
        box.transform.position = me.transform.position;
        box.SetActive(true);
        NetworkServer.Spawn(box);
        var granted = new List<WeaponSet>();
        Action<WeaponSet> onGranted = granted.Add;
        EventHandler.RegisterEvent(me.gameObject, Events.GetEventIDString(EventID.PickupWeaponComplete), onGranted);
        XWeaponPickup pickup = me.GetComponent<XWeaponPickup>();

        me.GetComponent<XNetworkInteractions>().AddInteractable(box.GetComponent<WeaponPickupInteractable>());
        Assert.True(me.GetComponent<PlayerAbilities>().ServerTryStartAbility(pickup));
        Seconds(0.2f);
        EventHandler.ExecuteEvent(me.gameObject, Events.GetEventIDString(EventID.Attacked), 0u);
        Assert.False(pickup.IsActive);
        Seconds(1f);                                                         // past the 0.5 s wait
        Assert.Empty(granted);
    }

    // ---- the NPC crowd ----

    [Fact]
    public void Spawned_NPCs_register_under_the_manager_freeze_and_unfreeze_together_and_leave_when_destroyed()
    {
        Server(7867);
        NPCManager manager = Spawned("NPCManager", Vector3.zero, typeof(NPCManager)).GetComponent<NPCManager>();
        ProjectX.AI.NPC first = Spawned("NPC", Vector3.zero, typeof(BehaviorDesigner.Runtime.BehaviorTree), typeof(ProjectX.AI.NPC)).GetComponent<ProjectX.AI.NPC>();
        ProjectX.AI.NPC second = Spawned("NPC", Vector3.zero, typeof(BehaviorDesigner.Runtime.BehaviorTree), typeof(ProjectX.AI.NPC)).GetComponent<ProjectX.AI.NPC>();
        Frames(1);
        Assert.Same(first, manager.GetNPCByID(first.netId.Value));
        Assert.Same(manager.transform, second.transform.parent);
        int frozen = 0;
        Action onFreeze = () => frozen++;
        EventHandler.RegisterEvent(first.gameObject, Events.GetEventIDString(EventID.Freeze), onFreeze);
        BehaviorDesigner.Runtime.BehaviorTree tree = second.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        tree.EnableBehavior();

        manager.FreezeAllNPCs();                                             // GameOver
        Assert.Equal(1, frozen);
        Assert.False(tree.ExecutionStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Running);
        manager.UnFreezeAllNPCs();
        Assert.True(tree.enabled);

        uint gone = second.netId.Value;
        Object.Destroy(second.gameObject);
        Frames(1);
        Assert.Null(manager.GetNPCByID(gone));
        Assert.Single(manager.Npcs);
    }

    // ---- the status updates queue ----

    [Fact]
    public void Status_updates_show_in_a_fixed_pool_one_per_frame_the_oldest_giving_way_after_its_minimum_time()
    {
        GameObject holder = new GameObject("StatusUpdate (asset)");       // a prefab: its clones wake when made
        holder.SetActive(false);
        Object.DontDestroyOnLoad(holder);
        GameObject element = new GameObject("StatusUpdate");
        element.transform.SetParent(holder.transform, false);
        element.AddComponent<TMPro.TextMeshProUGUI>();
        element.AddComponent<I2.Loc.Localize>();
        element.AddComponent<StatusUpdateElement>();
        StatusUpdatesHUD hud = Create<StatusUpdatesHUD>(null, ("statusUpdatePrefab", element.GetComponent<StatusUpdateElement>()),
            ("maxStatusesShown", 2), ("minMessageDuration", 1f), ("maxMessageDuration", 5f));
        Frames(1);
        var pool = hud.GetComponentsInChildren<StatusUpdateElement>(true);
        Assert.Equal(2, pool.Length);
        string[] Shown() => pool.Where(e => e.IsShown).Select(e => e.GetComponent<I2.Loc.Localize>().Term).OrderBy(t => t).ToArray();

        void Message(NetworkMessageType type) => EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage),
            new NetworkMessageData.MessageData { messageType = type, values = new object[] { 5 } });
        Message(NetworkMessageType.ArrestedDuringAttack);
        Message(NetworkMessageType.NewQuarry);
        Message(NetworkMessageType.StartGame);                               // not a status line: dropped
        hud.ShowMessage("Third");
        Frames(1);
        Assert.Equal(new[] { "HUD/StatusUpdate_Arrested" }, Shown());
        Frames(1);
        Assert.Equal(new[] { "HUD/NewQuarryText", "HUD/StatusUpdate_Arrested" }, Shown());
        Frames(1);
        Assert.Equal(2, Shown().Length);                                     // the third waits for a free element
        Seconds(1.2f);
        Assert.Equal(new[] { "HUD/NewQuarryText", "Third" }, Shown());       // the oldest gave way
        Seconds(5f);
        Assert.Empty(Shown());                                               // each fades after its time
    }
}
