using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.Data;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.PlayerXP;
using ProjectX.Weapons;
using ServerConfigList;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

/// <summary>
/// The match loop on the server: quarry ring and re-assignment, kill resolution, scoring, the XP
/// table and the state machine, driven through the game's managers and its event bus.
/// </summary>
public class GameLoopTests : GameTest
{
    /// <summary>
    /// Set only by Quarries, so it stays null in tests that never build a quarry manager.
    /// </summary>
    QuarryManager quarries;
    readonly List<KillData> resolved = new List<KillData>();
    readonly List<(uint hunter, uint quarry)> quarryChanges = new List<(uint, uint)>();

    /// <summary>
    /// Ends the quarry manager's game before base.Dispose unregisters the handlers and resets the
    /// engine, while everything it talks to still exists.
    /// </summary>
    public override void Dispose()
    {
        quarries?.GameEnd();
        base.Dispose();
    }

    /// <summary>The server-side managers QuarryManager leans on, then a quarry manager ready for a game.</summary>
    ServerConfig Quarries(int numberOfQuarries = (int)ServerConfig.QuarryAmountType.All, float delay = 1f)
    {
        // With killsForKillStreak at 2, the second quarry kill in a row carries
        // KillBonus.KillStreak.
        ServerConfig config = Asset<ServerConfig>(("numberOfQuarries", numberOfQuarries), ("killsForKillStreak", 2));
        Create<ServerConfigManager>().CurrentServerConfig = config;
        // The minimum of 3 players is what the lobby test counts humans and bots against.
        Create<GameDataManager>(null, ("quarryAssData", Asset<QuarryAssignmentData>()), ("gameData", Asset<GameData>(("minNumberOfPlayers", 3))));
        // The delay set here is the value HunterWaitingForQuarry reports, and how long a requeued
        // hunter waits.
        Create<GameConfig>(null, ("timeForQuarryAfterKill", delay));
        Create<GameManager>();
        Create<PlayerManager>();
        // One frame lets the managers start before the handlers and the quarry manager that use
        // them are set up.
        Frames(1);
        // Both handlers are registered before StartGame, so the first ring of assignments is
        // recorded too.
        On<KillData>(EventID.KillResolved, resolved.Add);
        On<uint, uint>(EventID.QuarryChanged, (hunter, quarry) => quarryChanges.Add((hunter, quarry)));
        quarries = new QuarryManager();
        quarries.PrepareToStartGame();
        return config;
    }

    /// <summary>
    /// Relies on PlayerKilled being resolved within the call. If no KillResolved was ever raised,
    /// Last() throws.
    /// </summary>
    KillType Kill(uint killer, uint victim, bool riposte = false, KillType type = KillType.NONE, KillBonus bonus = KillBonus.None, WeaponType weapon = WeaponType.None, float exposureMod = 0f)
    {
        // exposureMod and bonus only matter to scoring; the kill type is decided from the killer,
        // the victim, riposte and type.
        KillData kill = new KillData { killerID = killer, deceasedID = victim, isRiposte = riposte, killType = type, killBonus = bonus, weaponType = weapon, exposureMod = exposureMod };
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.PlayerKilled), kill);
        return resolved.Last().killType;
    }

    /// <summary>Players spawned on a running server as the game's player prefab would be, registered by their Start.</summary>
    List<uint> Players(params Vector3[] positions)
    {
        // Listens only once, so a second call adds players to the server already running.
        if (!NetworkServer.active) NetworkServer.Listen(7777);
        List<GameObject> spawned = new List<GameObject>();
        foreach (Vector3 position in positions)
        {
            GameObject go = new GameObject("Player");
            // Kept inactive until placed and given both components, so they wake together in
            // position.
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<XPlayer>();
            go.AddComponent<PlayerKill>();
            go.SetActive(true);
            NetworkServer.Spawn(go);
            spawned.Add(go);
        }
        // One frame runs the players' Start, which registers them and gives them their IDs.
        Frames(1);
        // IDs come back in the order the positions were given.
        return spawned.Select(go => go.GetComponent<XPlayer>().PlayerID).ToList();
    }

    /// <summary>
    /// Steps in quarter seconds until the total reaches the given time: 1.5 s is 6 steps and 0.5 s
    /// is 2. Adding 0.25 is exact in binary, so no extra step creeps in.
    /// </summary>
    static void Seconds(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.25f) EngineLoop.Step(0.25f);
    }

    [Fact]
    public void Starting_the_game_rings_the_players_and_a_leaver_s_hunter_waits_for_a_new_quarry()
    {
        Quarries();
        var huntersOf = new Dictionary<uint, List<uint>>();
        On<uint, List<uint>>(EventID.HuntersChanged, (player, hunters) => huntersOf[player] = hunters);
        var waiting = new List<uint>();
        On<uint, float>(EventID.HunterWaitingForQuarry, (hunter, delay) => waiting.Add(hunter));

        // A single player cannot start a game.
        Assert.False(quarries.StartGame(new List<uint> { 7 }));
        Assert.True(quarries.StartGame(new List<uint> { 4, 9, 2, 6 }));

        // Each player hunts the next one in the list, and the last hunts the first.
        Assert.Equal(new[] { (4u, 9u), (9u, 2u), (2u, 6u), (6u, 4u) }, quarryChanges);
        Assert.Equal(new uint[] { 9, 2, 6, 4 }, new uint[] { 4, 9, 2, 6 }.Select(quarries.GetQuarryForPlayer));
        // 4 is hunted only by 6, the player before it in the ring.
        Assert.Equal(new uint[] { 6 }, huntersOf[4]);
        Assert.Equal(new uint[] { 2 }, huntersOf[6]);
        Assert.All(new uint[] { 4, 9, 2, 6 }, p => Assert.Equal(1u, quarries.GetHunterCountForPlayer(p)));

        quarries.PlayerDisconnected(2);                     // 9 hunted 2, 2 hunted 6
        // Only the leaver's hunter is requeued, and with quarry 0. 2's quarry 6 is not handed on,
        // so 6 is left with no hunter.
        Assert.Equal(new uint[] { 9 }, waiting);
        Assert.Equal((9u, 0u), quarryChanges.Last());
        Assert.Equal(0u, quarries.GetHunterCountForPlayer(6));
    }

    [Fact]
    public void A_kill_resolves_by_who_hunts_whom_after_suicide_and_before_start_checks()
    {
        Quarries();
        Assert.Equal(KillType.KILL_INNOCENT, Kill(1, 2));   // game not started: honour system
        quarries.StartGame(new List<uint> { 1, 2, 3, 4 });  // 1 -> 2 -> 3 -> 4 -> 1

        // Killer 0 and a self-kill both resolve as suicide, before any hunting relation is looked
        // at.
        Assert.Equal(KillType.KILL_SUICIDE, Kill(0, 3));
        Assert.Equal(KillType.KILL_SUICIDE, Kill(3, 3));
        // A death trigger keeps its type whoever hunts whom, and so does a riposte below.
        Assert.Equal(KillType.KILL_DEATH_TRIGGER, Kill(1, 3, type: KillType.KILL_DEATH_TRIGGER));
        Assert.Equal(KillType.KILL_SELFDEFENSE, Kill(1, 3, riposte: true));
        Assert.Equal(KillType.KILL_INNOCENT, Kill(1, 3));
        Assert.Equal(2u, quarries.GetQuarryForPlayer(1));   // innocent kills keep quarries by default

        Assert.Equal(KillType.KILL_HUNTER, Kill(3, 2));     // 2 hunted 3: the hunter loses its quarry
        Assert.Equal(0u, quarries.GetQuarryForPlayer(2));
        Assert.Equal(0u, quarries.GetHunterCountForPlayer(3));

        Assert.Equal(KillType.KILL_QUARRY, Kill(1, 2));     // the killer waits for a new quarry
        Assert.Equal((1u, 0u), quarryChanges.Last());
        Assert.False(quarries.HasQuarry(1));

        // A two-player ring makes a mutual pair. Killing the one who hunts you resolves as a
        // quarry kill, not a hunter kill.
        quarries.StartGame(new List<uint> { 1, 2 });        // each hunts the other
        Assert.Equal(KillType.KILL_QUARRY, Kill(2, 1));
    }

    [Fact]
    public void With_quarries_off_no_one_is_assigned_and_every_kill_counts_as_a_quarry_kill()
    {
        Quarries((int)ServerConfig.QuarryAmountType.None);
        var waiting = new List<uint>();
        On<uint, float>(EventID.HunterWaitingForQuarry, (hunter, delay) => waiting.Add(hunter));

        Assert.True(quarries.StartGame(new List<uint> { 1, 2, 3 }));
        // No QuarryChanged ever names a quarry. Only clears (quarry 0) may be raised.
        Assert.DoesNotContain(quarryChanges, c => c.quarry != 0);
        Assert.False(quarries.HasQuarry(1));

        Assert.Equal(KillType.KILL_QUARRY, Kill(2, 3));
        quarries.PlayerConnected(4);                         // a late joiner is not queued for a quarry
        Assert.Empty(waiting);
    }

    [Fact]
    public void A_quarry_kill_requeues_the_killer_who_then_gets_the_best_scored_quarry_and_a_streak()
    {
        Quarries(delay: 1f);
        // a -> b -> c -> d -> e -> a; c stands near a, d far from it.
        var ids = Players(Vector3.zero, new Vector3(5, 0, 50), new Vector3(5, 0, 0), new Vector3(60, 0, 0), new Vector3(5, 0, 45));
        uint a = ids[0], b = ids[1], c = ids[2], d = ids[3];
        Create<RewardManager>();
        var waiting = new List<(uint, float)>();
        On<uint, float>(EventID.HunterWaitingForQuarry, (hunter, delay) => waiting.Add((hunter, delay)));
        quarries.StartGame(ids);

        Assert.Equal(KillType.KILL_QUARRY, Kill(a, b));
        Assert.Equal(KillBonus.None, resolved.Last().killBonus);
        Assert.Equal((a, 0u), quarryChanges.Last());
        // The wait reported is the configured timeForQuarryAfterKill.
        Assert.Equal(new[] { (a, 1f) }, waiting);
        Assert.Equal(0u, quarries.GetQuarryForPlayer(b));   // the dead hunter waits for its respawn

        // At 0.5 s the 1 s wait has not run out, so a still has no quarry. The next second passes
        // it.
        Seconds(0.5f);
        Assert.Equal(0u, quarries.GetQuarryForPlayer(a));
        Seconds(1f);
        // c (no hunter left, 5 m) scores 0 + 1.5 + 1.8; d (one hunter, 60 m) 10 + 1.5 + 1.2.
        Assert.Equal(d, quarries.GetQuarryForPlayer(a));
        Assert.Equal((a, d), quarryChanges.Last());

        Assert.Equal(KillType.KILL_QUARRY, Kill(a, d));    // second quarry kill in a row
        Assert.Equal(KillBonus.KillStreak, resolved.Last().killBonus);
        // The killer's streak counts up, while the victim's is reset.
        Assert.Equal(2, PlayerManager.Instance.GetKillStreak(a));
        Assert.Equal(0, PlayerManager.Instance.GetKillStreak(d));
    }

    [Fact]
    public void A_respawned_player_is_not_given_its_last_quarry_again()
    {
        Quarries(delay: 1f);
        var ids = Players(Vector3.zero, new Vector3(5, 0, 50), new Vector3(5, 0, 0), new Vector3(60, 0, 0), new Vector3(5, 0, 45));
        uint a = ids[0], b = ids[1], c = ids[2];
        Create<RewardManager>();
        quarries.StartGame(ids);
        Kill(a, b);                                          // b, hunting c, dies
        // Lets a's delayed reassignment settle before b respawns.
        Seconds(1.5f);

        quarries.PlayerRespawned(b);
        // A respawn clears b's quarry and queues it with the same delay as a quarry kill.
        Assert.Equal((b, 0u), quarryChanges.Last());
        Seconds(1.5f);
        // c, 50 m off with no hunter, would score highest; a, 50 m off with one hunter, is next.
        Assert.Equal(a, quarries.GetQuarryForPlayer(b));
    }

    [Fact]
    public void A_new_quarry_with_too_few_clues_outside_the_hunter_s_sector_gives_none_and_returns()
    {
        // The flag is static and outlives the engine reset, so its old value is restored through
        // undo.
        bool disabled = ClueManager.CluesDisabled;
        ClueManager.CluesDisabled = false;                   // on for this test only
        undo.Add(() => ClueManager.CluesDisabled = disabled);
        ServerConfig config = Quarries();
        // Three clues are needed outside the hunter's sector, but the four made below all share
        // the players' one sector.
        Set(config, "numberOfClues", 3);
        var ids = Players(Vector3.zero, Vector3.zero);
        // Each player gets a PlayerSector with a SECTR_Member child, which places it in the sector
        // made next.
        foreach (uint id in ids)
            new GameObject("Member").AddComponent<SECTR_Member>().transform.SetParent(PlayerManager.Instance.GetPlayerByNetId(id).gameObject.AddComponent<PlayerSector>().transform, false);
        new GameObject("Sector").AddComponent<SECTR_Sector>();  // holds both players and every clue
        ClueManager clues = Create<ClueManager>();
        NetworkServer.Spawn(clues.gameObject);
        // The clues are added straight into the manager's private list, not found in a scene.
        List<Clue> all = (List<Clue>)Get(clues, "allClues");
        for (int i = 0; i < 4; i++)
        {
            GameObject vignette = new GameObject("Vignette");
            vignette.AddComponent<SECTR_Member>();
            Clue clue = Create<Clue>("Clue", ("clueType", ClueType.Generic));
            clue.Vignette = vignette.AddComponent<VignetteInteractable>();
            NetworkServer.Spawn(clue.gameObject);
            all.Add(clue);
        }
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.LevelLoaded), ProjectX.Levels.LevelType.None);

        quarries.StartGame(ids);                             // each player's QuarryChanged assigns its clues
        // Both players still get a quarry: one QuarryChanged each, even though no clue could be
        // assigned.
        Assert.Equal(2, quarryChanges.Count);
        Assert.DoesNotContain(all, clue => ids.Any(clue.IsAssigned));
    }

    [Fact]
    public void A_quarry_kill_pays_the_weapon_rank_plus_exposure_and_bonuses_and_moves_the_weapon_last()
    {
        ServerConfig config = Quarries();
        // The bonus values differ from one another, so each term of the score can be told apart
        // below.
        Set(config, "hiddenKillBonus", 2); Set(config, "abilityKillBonus", 3); Set(config, "exposedKillBonus", 7); Set(config, "hunterKillBonus", 4);
        var ids = Players(Vector3.zero, Vector3.zero, Vector3.zero);
        uint a = ids[0], b = ids[1], c = ids[2];
        WeaponTypeData bat = new WeaponTypeData();
        Set(bat, "weaponType", WeaponType.BaseballBat); Set(bat, "weaponSet", WeaponSet.Bludgeon);
        Create<WeaponManager>(null, ("weaponsData", Asset<WeaponsData>(("weaponTypeData", new List<WeaponTypeData> { bat }), ("weaponSetData", new List<WeaponSetData>()))));
        RewardManager rewards = Create<RewardManager>();
        Frames(1);
        var scores = new List<(uint, int)>();
        On<uint, int>(EventID.ScoreChanged, (player, score) => scores.Add((player, score)));
        // GameStart is raised before StartGame so the reward manager is running when the first
        // kill is scored.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));
        quarries.StartGame(ids);                             // a -> b -> c -> a

        int rank = rewards.GetRankForWeapon(a, WeaponSet.Bludgeon);
        // Rank 0 pays 5 stars and rank 4 pays 1. The rank is read, not assumed, because the reward
        // manager picks it.
        int stars = new[] { 5, 4, 3, 2, 1 }[rank];
        // The weapon's set moves to the end of the list, and the other sets keep their order.
        var rfk = rewards.GetRFKForPlayer(a).Where(set => set != WeaponSet.Bludgeon).Append(WeaponSet.Bludgeon).ToList();
        Kill(a, b, bonus: KillBonus.Hidden | KillBonus.Ability, weapon: WeaponType.BaseballBat, exposureMod: 1f);
        // stars + exposureMod 1 + hidden 2 + ability 3. At rank 0 that is 5 + 1 + 2 + 3 = 11.
        Assert.Equal((a, stars + 1 + 2 + 3), scores.Last());
        Assert.Equal(rfk, rewards.GetRFKForPlayer(a));

        Assert.Equal(KillType.KILL_HUNTER, Kill(a, c));      // c hunted a
        // The score is a running total: the hunter kill adds only hunterKillBonus 4 to the stars +
        // 6 of the first kill.
        Assert.Equal((a, stars + 6 + 4), scores.Last());
        int events = scores.Count;
        Assert.Equal(KillType.KILL_INNOCENT, Kill(b, a));
        Assert.Equal(events, scores.Count);                  // a zero penalty sends nothing
    }

    [Fact]
    public void The_lobby_waits_until_humans_and_configured_bots_reach_the_minimum_then_counts_down()
    {
        Debug.isDebugBuild = false;                          // a debug build starts as soon as everyone is ready
        ServerConfig config = Quarries();
        config.numberOfBots = 1;                             // minimum 3: one human + one bot is short
        GameObject net = new GameObject("UNetManager") { tag = "UNetManager" };
        net.AddComponent<ProjectX.Networking.UNetManager>().enabled = false;   // found by its tag; its boot is not under test
        LobbyNetworkManager lobby = Create<LobbyNetworkManager>();
        Create<ProjectX.Networking.TimerNetworkManager>();
        GameStateManager states = new GameStateManager();   // as GameManager.OnStartServer builds it
        Set(GameManager.Instance, "gameStateManager", states);

        Players(Vector3.zero);
        // Three frames let the lobby and state managers react to the first player joining.
        Frames(3);
        Assert.Equal(GameState.LobbyWaiting, states.CurrentState);
        // Two waiting players: the one human plus the configured bot.
        Assert.Equal(2, lobby.lobbyWaitingPlayerCount);

        // A second human brings the count to the minimum of 3.
        Players(Vector3.zero);
        Frames(1);
        Assert.Equal(GameState.LobbyCountdownToStart, states.CurrentState);
        Assert.Equal(0, lobby.lobbyWaitingPlayerCount);     // the lobby screens power down on exit
    }

    [Fact]
    public void Exposure_stops_at_zero_only_falls_in_a_vignette_and_cools_a_full_interval_after_the_last_rise()
    {
        Quarries();
        var ids = Players(Vector3.zero, Vector3.zero);
        uint a = ids[0], b = ids[1];
        // Everyone starts at 20 and cools by 5 every 10 s.
        ExposureData data = Asset<ExposureData>(("startingExposure", 20f), ("cooldownAmount", 5f), ("cooldownInterval", 10f));
        ExposureManager exposure = Create<ExposureManager>(null, ("exposureData", data));
        NetworkServer.Spawn(exposure.gameObject);            // as GameManager.OnStartServer spawns it
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));
        Assert.Equal(20f, exposure.GetExposure(a));

        exposure.ServerIncrementExposure(a, 30f, EnvironmentEventType.PlayerRunning);
        // From the vignette's start, rises are ignored for a: 20 + 30 = 50 stays 50 after the +10
        // below.
        EventHandler.ExecuteEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), a, null);
        exposure.ServerIncrementExposure(a, 10f, EnvironmentEventType.PlayerRunning);
        Assert.Equal(50f, exposure.GetExposure(a));
        exposure.ServerIncrementExposure(a, -10f, EnvironmentEventType.PlayerIdle);
        Assert.Equal(40f, exposure.GetExposure(a));
        exposure.ServerIncrementExposure(a, -100f, EnvironmentEventType.PlayerIdle);
        // Falls stop at 0: 40 − 100 gives 0, not −60.
        Assert.Equal(0f, exposure.GetExposure(a));

        // b sits at 20 for 9 s with no cooldown applied.
        Seconds(9f);
        exposure.ServerIncrementExposure(b, 10f, EnvironmentEventType.PlayerRunning);   // restarts the cooldown
        Seconds(2f);
        // At 11 s the 10 s mark has passed without cooling, because the rise at 9 s restarted the
        // interval.
        Assert.Equal(30f, exposure.GetExposure(b));
        Seconds(9f);
        // At 20 s, a full 10 s after the rise, one cooldown applies: 30 − 5 = 25.
        Assert.Equal(25f, exposure.GetExposure(b));
    }

    [Fact]
    public void The_xp_table_sums_the_rounded_curve_per_level_and_caps_at_the_top_level()
    {
        // XP to go from level i to i+1 is 1000*i + 300, rounded to 1000: 1000, 2000, 3000, 4000.
        AnimationCurve curve = new AnimationCurve(new Keyframe(0, 300, 1000, 1000), new Keyframe(100, 100300, 1000, 1000));
        PlayerXPManager xp = Create<PlayerXPManager>(null, ("xpToNextLevelCurve", curve), ("roundTo", 1000), ("maxLevel", 5));

        // Level 1 needs 0, and level n needs the sum of the first n − 1 amounts: 1000 + 2000 +
        // 3000 + 4000 = 10000 for level 5.
        Assert.Equal(new[] { 0, 1000, 3000, 6000, 10000 }, Enumerable.Range(1, 5).Select(xp.GetXPToUnlockLevel));
        // Thresholds are inclusive: 1000 is level 2. XP past the top (500000) stays at level 5.
        Assert.Equal(new[] { 1, 1, 2, 2, 3, 4, 5, 5 }, new[] { 0, 999, 1000, 2999, 3000, 9999, 10000, 500000 }.Select(xp.GetPlayerLevel));
        Assert.Equal(10000, xp.GetMaxXP());
    }
}
