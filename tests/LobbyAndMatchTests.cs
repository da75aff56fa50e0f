using System;
using System.Collections.Generic;
using System.Linq;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.Ragdoll;
using ProjectX.UI;
using ProjectX.Utils;
using ProjectX.Utils.DebugMap;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Object = UnityEngine.Object;

/// <summary>
/// Hosting and the match: admission of connections, leaving, the lobby's ready and level-loaded rules,
/// the message bus and clock sync, networked timers, the match state machine's later states, ranking
/// and the honour rules, on a listen host as LevelManager starts it.
/// </summary>
public class LobbyAndMatchTests : GameTest
{
    // ---- admission ----

    [Fact]
    public void Players_wait_until_the_game_is_ready_and_one_more_than_the_game_holds_is_turned_away()
    {
        // No level is loaded, so the game is not yet ready for players.
        UNetManager net = Host(level: false);
        NetworkClient early = Join();
        Assert.Null(PlayerOf(early));                       // the level has not opened yet
        Assert.Equal(0, net.numPlayers);

        net.SetGameReadyForPlayersToConnect(true);          // GameManager.Start
        Frames(2);
        Assert.NotNull(PlayerOf(early));
        // The count includes the host's own player.
        Assert.Equal(2, net.numPlayers);

        // With the host and the guest already in, a limit of 2 leaves no seat for a third.
        net.maxConnections = 2;
        NetworkClient third = Join();
        Assert.False(third.isConnected);
        Assert.Equal(2, net.numPlayers);
    }

    [Fact]
    public void Seats_reserved_for_a_Steam_lobby_count_as_taken_until_its_members_come_or_60_seconds_pass()
    {
        Steamworks.SteamAPI.Shutdown();
        // Shut down before and after the test, so no Steam state carries over between tests.
        undo.Add(Steamworks.SteamAPI.Shutdown);
        Create<SteamManager>();                              // reservations arrive over Steam
        UNetManager net = Host(level: false);
        net.SetGameReadyForPlayersToConnect(true);
        net.maxConnections = 3;                              // the host and two seats
        // Two seats for lobby 77. With the host's seat that fills the limit of 3, so lobby 78's
        // one-seat request is refused.
        LobbyReservation seats = new LobbyReservation(77, 2, 0);
        Assert.True(net.GetReservation(seats));
        Assert.False(net.GetReservation(new LobbyReservation(78, 1, 0)));

        // Host plus two reserved seats equals maxConnections, so a connection from no lobby is
        // refused.
        Assert.False(Join().isConnected);                    // a stranger finds the game full
        Assert.NotNull(PlayerOf(Join(lobbyID: 77)));         // a lobby member takes a reserved seat
        Assert.Equal(1, seats.MemberCount);

        // Backdating the request by 61 seconds passes the 60-second expiry without waiting for it.
        seats.TimeOfRequest = DateTime.UtcNow.AddSeconds(-61);
        Assert.NotNull(PlayerOf(Join()));                    // the unclaimed seat has expired
        Assert.Equal(3, net.numPlayers);
    }

    // ---- leaving ----

    [Fact]
    public void A_client_that_disconnects_loses_its_player_and_lobby_entry_and_PlayerDisconnected_names_it()
    {
        Host();
        NetworkClient remote = Join();
        // The id is kept now, because once the client has disconnected its player can no longer be
        // looked up.
        uint id = PlayerOf(remote).PlayerID;
        Assert.Equal(2, LobbyNetworkManager.Instance.LobbyPlayerDatas.Count);
        var left = new List<uint>();
        On<uint>(EventID.PlayerDisconnected, left.Add);

        remote.Disconnect();
        Frames(3);
        Assert.Equal(new[] { id }, left);
        Assert.Null(PlayerManager.Instance.GetPlayerByNetId(id));
        Assert.Equal(1, PlayerManager.Instance.HumanPlayerCount);
        Assert.Single(LobbyNetworkManager.Instance.LobbyPlayerDatas);
        // The entry left is the host's own.
        Assert.Equal(PlayerManager.Instance.LocalPlayerID, LobbyNetworkManager.Instance.LobbyPlayerDatas[0].OwnerPlayerID);
    }

    static GameStateManager States() => (GameStateManager)Get(GameManager.Instance, "gameStateManager");
    /// <summary>
    /// Single throws when a player has no lobby entry or has several.
    /// </summary>
    static LobbyPlayerData DataOf(uint player) => LobbyNetworkManager.Instance.LobbyPlayerDatas.Single(d => d.OwnerPlayerID == player);

    /// <summary>Steps frames until the condition holds (the timers run on the real clock).</summary>
    static void Until(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 5) { System.Threading.Thread.Sleep(5); Frames(1); }
    }

    /// <summary>The timer asset: every timer of the given display type and length (the config overrides the two countdowns).</summary>
    static void Timers(float seconds, UITimerElement.TimerType type = UITimerElement.TimerType.Lobby)
    {
        TimerData timers = ScriptableObject.CreateInstance<TimerData>();
        // TimerID values 0 to 6 are cast from the index, one timer each.
        timers.timerInfo = Enumerable.Range(0, 7).Select(i => new TimerInfo(type, (TimerInfo.TimerID)i, seconds)).ToArray();
        Set(TimerNetworkManager.Instance, "timersData", timers);
    }

    // ---- lobby readiness and level loading ----

    [Fact]
    public void The_lobby_is_ready_only_when_everyone_is_and_a_ready_toggle_during_a_game_joins_it()
    {
        Host();
        LobbyNetworkManager lobby = LobbyNetworkManager.Instance;
        uint guest = PlayerOf(Join()).PlayerID;
        LobbyPlayerData host = DataOf(PlayerManager.Instance.LocalPlayerID), guestData = DataOf(guest);

        guestData.ToggleIsReady();
        Assert.False(lobby.AllConnectionsReady());           // the host is not ready yet
        // The guest is already ready and is left alone; a plain toggle of every entry would turn
        // it off again.
        lobby.ServerSetAllReadyStates(true);                 // only those not ready are toggled
        Assert.True(host.IsReady && guestData.IsReady);
        Assert.True(lobby.AllConnectionsReady());

        guestData.CmdSetLevelLoaded(false);
        Assert.False(lobby.ServerEveryoneLoadedLevel());
        guestData.CmdSetLevelLoaded(true);
        // The server's own loaded flag is kept apart from the lobby entries, and
        // ServerEveryoneLoadedLevel needs both.
        lobby.SetLevelLoaded(false);                         // the server's own load (its client reports it too)
        host.CmdSetLevelLoaded(true);
        Assert.False(lobby.ServerEveryoneLoadedLevel());     // every entry loaded, the server still loading
        lobby.SetLevelLoaded(true);
        Assert.True(lobby.ServerEveryoneLoadedLevel());

        // A debug build starts as soon as all are ready, with no lobby countdown.
        Frames(3);                                           // a debug build starts once all are ready
        Assert.True(GameManager.Instance.IsGameRunning());
        var joining = new List<uint>();
        On<uint>(EventID.PlayerReadyToJoinGameInProgress, joining.Add);
        // Two toggles turn the guest off and back on. Turning ready on again while a game runs
        // raises the join event.
        guestData.ToggleIsReady();
        guestData.ToggleIsReady();
        host.ToggleIsReady();
        // The host raises no join event, so only the guest's id is recorded.
        host.ToggleIsReady();                                // the host's own client is already in it
        Assert.Equal(new[] { guest }, joining);
    }

    // ---- parts joined in the lobby: the host's start key, the debug map, the UI loading debug switch ----

    [Fact]
    public void The_host_s_start_key_starts_the_game_the_debug_map_shows_the_current_level_and_ui_loading_debug_is_a_switch_and_command()
    {
        // bDebug is static, so it is reset after the test for the tests that follow.
        undo.Add(() => SELDELOR.UI.SceneManagement.UISceneManager.bDebug = false);
        Create<SELDELOR.Utils.CommandLine>("CommandLine", ("useOverride", true), ("overrideCommandLine", new[] { "-ui_loading_debug" }));
        Create<SELDELOR.UI.SceneManagement.UISceneManager>();
        Frames(1);
        Assert.True(SELDELOR.UI.SceneManagement.UISceneManager.bDebug);
        // The console command flips the switch the command line turned on and logs the new state.
        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("ui_loading_debug"));
        Assert.False(SELDELOR.UI.SceneManagement.UISceneManager.bDebug);
        Assert.Contains("UI Scene Manager debug: OFF", Log);

        Host();
        // The start key is taken only from the host, and with a current level set.
        Set(LevelManager.Instance, "_isHost", true);
        Set(LevelManager.Instance, "currentLevel", LevelType.Dancehall);
        Create<Lobby>();
        Frames(2);
        Assert.Equal(GameState.LobbyWaiting, States().CurrentState);
        // The key is held for exactly one frame, then released.
        Input.SetKey(KeyCode.P, true);
        Frames(1);
        Input.SetKey(KeyCode.P, false);
        Frames(2);
        Assert.NotEqual(GameState.LobbyWaiting, States().CurrentState);   // the request, taken by LobbyWaiting

        DM_LevelData level = new DM_LevelData();
        Set(level, "level", LevelType.Dancehall);
        Set(level, "allFloors", new List<DM_FloorData> { new DM_FloorData(), new DM_FloorData() });
        GameObject template = new GameObject("Floor", typeof(RectTransform));
        // The floor template stays inactive; one copy is made per floor, so two floors give two
        // children.
        template.SetActive(false);
        DM_UIMapFloor floor = template.AddComponent<DM_UIMapFloor>();
        Set(floor, "mapImage", template.AddComponent<UnityEngine.UI.RawImage>());
        GameObject map = new GameObject("DebugMap", typeof(RectTransform));
        map.SetActive(false);
        UIDebugMap debugMap = map.AddComponent<UIDebugMap>();
        Set(debugMap, "floorTemplate", floor);
        Set(debugMap, "allLevels", new List<DM_LevelData> { level });
        // The map is woken only after its fields are set, so it builds the floors for the current
        // level.
        map.SetActive(true);
        Assert.Equal(LevelType.Dancehall, debugMap.CurrentLevel);
        Assert.Equal(2, map.transform.childCount);
    }

    // ---- the kill messages and their remapping on each client ----

    [Fact]
    public void Resolved_kills_reach_the_clients_typed_by_the_host_and_each_client_sees_them_from_its_side()
    {
        Host(shown: new[] { NetworkMessageType.QuarryKill, NetworkMessageType.KilledByHunter, NetworkMessageType.HunterKill, NetworkMessageType.KilledByQuarry,
            NetworkMessageType.InnocentKill, NetworkMessageType.KilledInnocently, NetworkMessageType.InnocentKillSelfDefence,
            NetworkMessageType.ArrestedDuringAttack, NetworkMessageType.NewQuarry });
        NetworkClient remote = Join();
        uint me = PlayerManager.Instance.LocalPlayerID, guest = PlayerOf(remote).PlayerID;
        var sent = new List<MessageNetworkManager.NetworkMsgManagerKillMessage>();
        // The raw kill messages, as the host types them, before any client remaps them.
        remote.RegisterHandler((short)FavourNetworkMsgType.Kill, m => sent.Add(m.ReadMessage<MessageNetworkManager.NetworkMsgManagerKillMessage>()));
        var shown = new List<NetworkMessageData.MessageData>();
        On<NetworkMessageData.MessageData>(EventID.ReceivedNetworkMessage, shown.Add);

        void Resolve(uint killer, uint victim, KillType type, bool riposte = false, bool arrested = false)
        {
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.KillResolved),
                new KillData { killerID = killer, deceasedID = victim, killType = type, isRiposte = riposte, arrested = arrested });
            Frames(2);
        }
        Resolve(guest, me, KillType.KILL_QUARRY);
        Resolve(me, guest, KillType.KILL_HUNTER);
        Resolve(guest, me, KillType.KILL_INNOCENT);
        Resolve(me, guest, KillType.KILL_SELFDEFENSE, riposte: true);
        Resolve(me, guest, KillType.KILL_QUARRY, arrested: true);
        Resolve(guest, me, KillType.KILL_DEATH_TRIGGER);     // an environmental death sends nothing

        // The riposte is sent as a plain InnocentKill. Only the receiving client turns it into
        // InnocentKillSelfDefence.
        Assert.Equal(new[] { NetworkMessageType.QuarryKill, NetworkMessageType.HunterKill, NetworkMessageType.InnocentKill,
            NetworkMessageType.InnocentKill, NetworkMessageType.ArrestedDuringAttack }, sent.Select(m => m.messageType));
        // The host remaps each kill from its own side. In the first kill the guest killed the host
        // as quarry, so QuarryKill is shown to the host as KilledByHunter. In the second the host
        // was the killer, so HunterKill stays HunterKill.
        Assert.Equal(new[] { NetworkMessageType.KilledByHunter, NetworkMessageType.HunterKill, NetworkMessageType.KilledInnocently,
            NetworkMessageType.InnocentKillSelfDefence, NetworkMessageType.ArrestedDuringAttack }, shown.Select(m => m.messageType));
        // The shown values put the host first and the guest second, with the kill type at index 4,
        // whichever player killed. There are 11 values in all.
        Assert.Equal(new object[] { me, guest, KillType.KILL_QUARRY }, new[] { shown[0].values[0], shown[0].values[1], shown[0].values[4] });
        Assert.Equal(11, shown[0].values.Length);

        shown.Clear();
        var newQuarry = new MessageNetworkManager.NetworkMsgManagerMessage { messageType = NetworkMessageType.NewQuarry };
        // Sent twice on purpose: the first NewQuarry of a round is dropped, so exactly one shows.
        PlayerManager.Instance.SafeSendToAll((short)FavourNetworkMsgType.String, newQuarry);
        PlayerManager.Instance.SafeSendToAll((short)FavourNetworkMsgType.String, newQuarry);
        Frames(2);
        Assert.Single(shown);                                // the round's first one is dropped
    }

    // ---- generic messages and the clock sync ----

    [Fact]
    public void A_time_sync_round_trip_sets_the_offset_to_server_time_plus_half_the_round_trip_minus_now()
    {
        UNetManager net = Host(level: false);
        net.SetGameReadyForPlayersToConnect(true);
        double before = Network.time;
        TimeSyncMessage.SendTimeSyncRequest();               // short-circuited on the host, echoed as bytes
        // The sleep makes the round trip at least 0.3 seconds, so -rtt/2 is at most -0.15. With an
        // rtt of 0.32, for example, the offset is -0.16.
        System.Threading.Thread.Sleep(300);
        Frames(2);
        double roundTrip = Network.time - before, offset = (double)Get(net, "netTimeOffset");

        // One clock here, stamped at the request: offset = t0 + rtt/2 - (t0 + rtt) = -rtt/2.
        Assert.InRange(offset, -roundTrip / 2 - 0.01, -0.15 + 0.01);
        double synced = net.SyncedNetTime;
        // Network.time is read after SyncedNetTime, so the difference may be slightly negative but
        // never positive.
        Assert.InRange(synced - (Network.time + offset), -0.05, 0.0);
    }

    // ---- networked timers ----

    [Fact]
    public void Clients_are_shown_the_soonest_timer_of_a_kind_and_a_finished_one_is_reported_before_it_goes()
    {
        Host(level: false);
        TimerNetworkManager timers = TimerNetworkManager.Instance;
        Timers(0.3f, UITimerElement.TimerType.Gameplay);
        // The config's 2 minutes replace the asset's 0.3 seconds for this countdown only, giving
        // 120.
        config.gameCountdownMins = 2;
        var started = new List<(TimerInfo.TimerID, double)>();
        Action<UITimerElement.TimerType, TimerInfo.TimerID, double> onStart = (type, id, left) => started.Add((id, left));
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.StartTimer), onStart);
        undo.Add(() => EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.StartTimer), onStart));
        var finished = new List<(TimerInfo.TimerID, bool)>();
        // IsTimerRunning is read inside the handler, so it shows the timer is still listed when
        // its end is reported.
        On<TimerInfo.TimerID>(EventID.TimerFinished, id => finished.Add((id, timers.IsTimerRunning(id))));

        timers.ServerStartTimer(TimerInfo.TimerID.GameCountdown);
        Assert.True(timers.GetTimer(TimerInfo.TimerID.GameCountdown, out TimerInfo countdown));
        Assert.Equal(120f, countdown.timerDuration);         // minutes from the server config
        timers.ServerStartTimer(TimerInfo.TimerID.GameStart);     // sooner: the clients switch to it
        // Restarting a running timer replaces its entry rather than adding one, and the clients
        // are not switched to it because GameStart ends sooner.
        timers.ServerStartTimer(TimerInfo.TimerID.GameCountdown); // restarted, not doubled, and later: not shown
        Assert.Equal(2, ((System.Collections.IList)Get(timers, "runningTimers")).Count);
        Assert.Equal(new[] { TimerInfo.TimerID.GameCountdown, TimerInfo.TimerID.GameStart }, started.Select(s => s.Item1));

        Until(() => finished.Count > 0);
        Assert.Equal(new[] { (TimerInfo.TimerID.GameStart, true) }, finished);
        Assert.False(timers.IsTimerRunning(TimerInfo.TimerID.GameStart));
        Assert.Equal(TimerInfo.TimerID.GameCountdown, started.Last().Item1);   // back to the countdown, with its time left
        // About 0.3 seconds and a few frames have passed since the restart, so 115 to 120 of the
        // 120 seconds are left.
        Assert.InRange(started.Last().Item2, 115, 120);
    }

    [Fact]
    public void A_round_countdown_stopped_early_sends_no_round_end_warning()
    {
        Host(shown: NetworkMessageType.RoundEnd60);
        Timers(0.3f, UITimerElement.TimerType.Gameplay);
        config.gameCountdownMins = 2;
        GameObject hud = new GameObject("GameTimer");
        hud.SetActive(false);
        UITimerElement element = hud.AddComponent<UITimerElement>();
        element.elementType = UITimerElement.TimerType.Gameplay;
        Set(element, "uiTimerText", Child(hud, "Text").AddComponent<TMPro.TextMeshProUGUI>());
        Set(element, "timerCallEvents", new List<TimerCallEvent> { new TimerCallEvent
            { timerID = TimerInfo.TimerID.GameCountdown, callAtTimeLeft = 60, networkMsgType = UITimerCallEvents.RoundEnd60s } });
        hud.SetActive(true);
        var shown = new List<NetworkMessageType>();
        On<NetworkMessageData.MessageData>(EventID.ReceivedNetworkMessage, m => shown.Add(m.messageType));

        TimerNetworkManager.Instance.ServerStartTimer(TimerInfo.TimerID.GameCountdown);
        Frames(2);
        // Stopped with about two minutes left, so the 60-seconds-left call is never reached by the
        // clock; the stop alone must not send it.
        TimerNetworkManager.Instance.ServerStopTimer(TimerInfo.TimerID.GameCountdown);   // the round ends 2 minutes early
        Frames(4);

        Assert.Empty(shown);
    }

    /// <summary>
    /// Like the local Resolve in the kill test, but it can also raise StunResolved instead of
    /// KillResolved.
    /// </summary>
    static void Resolve(uint killer, uint victim, KillType type, bool riposte = false, bool arrested = false, EventID resolved = EventID.KillResolved)
    {
        EventHandler.ExecuteEvent(Events.GetEventIDString(resolved),
            new KillData { killerID = killer, deceasedID = victim, killType = type, isRiposte = riposte, arrested = arrested });
        Frames(2);
    }

    /// <summary>The debug console's set_score, as a developer types it on the server.</summary>
    static void Score(uint player, int score) => UConsoleDB.ExecuteFromInput($"set_score {player} {score}");

    /// <summary>Steps the game a quarter second at a time and notes each state entered with its time.</summary>
    static List<(GameState state, float at)> Run(float seconds, Action eachFrame = null)
    {
        var seen = new List<(GameState, float)>();
        GameState last = States().CurrentState;
        for (float t = 0; t < seconds; t += 0.25f)
        {
            // Game time is stepped by 0.25 seconds instead of waiting on the real clock, so state
            // times land on 0.25-second steps.
            EngineLoop.Step(0.25f);
            eachFrame?.Invoke();
            if (States().CurrentState != last) seen.Add((last = States().CurrentState, Time.time));
        }
        return seen;
    }

    // ---- the lobby countdown ----

    [Fact]
    public void The_countdown_starts_with_enough_players_stops_when_one_leaves_and_when_it_runs_out_readies_everyone()
    {
        Debug.isDebugBuild = false;                          // a debug build skips the countdown
        // With a minimum of 2, the guest's join starts the countdown and its leaving stops it.
        Host(minPlayers: 2);
        Timers(0.3f);
        config.lobbyCountdownSecs = 1;
        TimerNetworkManager timers = TimerNetworkManager.Instance;
        NetworkClient guest = Join();
        Assert.Equal(GameState.LobbyCountdownToStart, States().CurrentState);
        Assert.True(timers.IsTimerRunning(TimerInfo.TimerID.LobbyCountdown));

        guest.Disconnect();
        Frames(3);
        Assert.Equal(GameState.LobbyWaiting, States().CurrentState);
        Assert.False(timers.IsTimerRunning(TimerInfo.TimerID.LobbyCountdown));

        Join();
        Assert.Equal(GameState.LobbyCountdownToStart, States().CurrentState);
        // The lobby countdown does not mark anyone ready; only the countdown running out does
        // that.
        Assert.DoesNotContain(LobbyNetworkManager.Instance.LobbyPlayerDatas, d => d.IsReady);
        Until(() => GameManager.Instance.LobbyFinalCountdown());
        Assert.All(LobbyNetworkManager.Instance.LobbyPlayerDatas, d => Assert.True(d.IsReady));   // forced ready
        Assert.True(timers.IsTimerRunning(TimerInfo.TimerID.LobbyAllPlayersReady));
        Until(() => States().CurrentState == GameState.GameInProgress);
        Assert.Equal(GameState.GameInProgress, States().CurrentState);
    }

    // ---- the winner of a round played to a score ----

    [Fact]
    public void In_a_round_to_a_score_the_first_to_reach_it_wins_unless_a_higher_score_follows_before_the_round_ends()
    {
        Host();
        uint me = PlayerManager.Instance.LocalPlayerID, guest = PlayerOf(Join()).PlayerID;
        config.gameEndCondition = 1;
        config.winningScore = 5;
        LobbyNetworkManager.Instance.ServerSetAllReadyStates(true);
        Frames(3);
        GameInProgress round = Assert.IsType<GameInProgress>(States().GetCurrentState);

        Score(me, 4);
        Frames(2);
        Assert.Equal(GameState.GameInProgress, States().CurrentState);
        Score(guest, 5);
        // An equal score does not replace the first to reach the winning score.
        Score(me, 5);                                        // a tie does not take it
        Assert.Equal(guest, (uint)Get(round, "winner"));
        Score(me, 7);
        // A higher score replaces the winner. The state change to GameOver waits for the next
        // frame.
        Assert.Equal(me, (uint)Get(round, "winner"));
        Frames(1);
        Assert.Equal(GameState.GameOver, States().CurrentState);
    }

    // ---- the end of a match, back to the lobby ----

    [Fact]
    public void After_a_match_ends_the_ranks_go_out_and_game_over_winner_and_scores_run_their_times_back_to_the_lobby()
    {
        // The winner's podium, as the level's end-game data holds it (no characters to pose on it).
        EndGameData podium = NetworkPrefab<EndGameData>("EndGameData", ("endGameCharacterObj", new GameObject("Podium")),
            ("cameraArchetypeTransitions", new EndGameData.EndGameArchetypeTransition[0]));
        ((GameObject)Get(podium, "endGameCharacterObj")).transform.SetParent(podium.transform, false);
        var characters = ScriptableObject.CreateInstance<ProjectX.Characters.CharactersData>();
        characters.characterData = new List<ProjectX.Characters.CharacterData>();
        characters.attachmentsData = new List<ProjectX.Characters.CharacterAttachmentsData>();
        Create<ProjectX.Characters.CharacterManager>(null, ("charactersData", characters));
        Create<EndGameManager>(null, ("gameOverShowRank", true), ("endGameDataPrefab", podium), ("confettiVFXPrefab", NetworkPrefab<ParticleSystem>("Confetti")));
        Create<ProjectX.Stats.StatsManager>(null, ("playerProfileData", ScriptableObject.CreateInstance<PlayerProfileData>()));
        Create<SELDELOR.AI.NPCManager>();
        Create<SELDELOR.AI.GuardManager>();
        Create<XUILoadingScreenManager>();
        // A dedicated server has no local client, so both players are remote and the ranks can be
        // seen arriving.
        Host(type: ServerType.DedicatedLAN);                // no client here: the podium is the clients' part
        var ranks = new List<(int client, int rank)>();
        NetworkClient Listening(int n) => Join(listen: client => client.RegisterHandler((short)FavourNetworkMsgType.Int,
            m => ranks.Add((n, m.ReadMessage<MessageNetworkManager.NetworkMsgManagerIntMessage>().value))));
        Listening(1);
        NetworkClient second = Listening(2);
        LobbyNetworkManager.Instance.ServerSetAllReadyStates(true);
        Frames(3);
        Assert.True(GameManager.Instance.IsGameRunning());

        Score(PlayerOf(second).PlayerID, 3);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.TriggerEndGame));
        Frames(1);
        Assert.Equal(GameState.GameOver, States().CurrentState);
        float over = Time.time;
        var inGame = new Dictionary<GameState, bool>();
        var seen = Run(25f, () => inGame[States().CurrentState] = GameManager.Instance.InGame());

        // Client 2 scored 3 and client 1 scored nothing, so client 2 gets rank 1.
        Assert.Equal(new[] { (1, 2), (2, 1) }, ranks.OrderBy(r => r.client));
        Assert.Equal(new[] { GameState.GameShowWinner, GameState.GameShowScores, GameState.LobbyChangeMap, GameState.LobbyWaiting }, seen.Select(s => s.state));
        // Each gap is checked to within 0.5 seconds because Run steps time in 0.25-second steps.
        Assert.InRange(seen[0].at - over, 5f, 5.5f);         // GameOverDuration
        Assert.InRange(seen[1].at - seen[0].at, 6f, 6.5f);   // ShowWinnerDuration
        Assert.InRange(seen[2].at - seen[1].at, 10f, 10.5f); // ShowScoresDuration
        Assert.InRange(seen[3].at - seen[2].at, 0f, 0.5f);   // everyone has the level: back to the lobby
        // InGame is true only while the winner and the scores are shown.
        Assert.Equal(new Dictionary<GameState, bool> { [GameState.GameOver] = false, [GameState.GameShowWinner] = true,
            [GameState.GameShowScores] = true, [GameState.LobbyChangeMap] = false, [GameState.LobbyWaiting] = false }, inGame);
        // The return to the lobby clears every ready state.
        Assert.DoesNotContain(LobbyNetworkManager.Instance.LobbyPlayerDatas, d => d.IsReady);
    }

    // ---- match statistics and rank order ----

    [Fact]
    public void Kills_deaths_and_stuns_are_counted_by_kind_and_rank_by_score_kills_stuns_fewer_deaths_then_id()
    {
        Host();
        uint a = PlayerManager.Instance.LocalPlayerID, b = PlayerOf(Join()).PlayerID, c = PlayerOf(Join()).PlayerID, d = PlayerOf(Join()).PlayerID;
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));
        GameStatsManager stats = GameStatsManager.Instance;

        Resolve(b, c, KillType.KILL_QUARRY);
        // A suicide counts as a death, so c has 2: the kill by b and its own.
        Resolve(c, c, KillType.KILL_SUICIDE);
        Resolve(d, b, KillType.KILL_INNOCENT);
        // A resolved stun counts as a hunter stun for d and as no kill or death for either player.
        Resolve(d, a, KillType.KILL_HUNTER, resolved: EventID.StunResolved);
        Assert.Equal((1, 0, 0), (stats.GetPlayerKills(b), stats.GetPlayerDeaths(b), stats.GetPlayerHunterStuns(b)));
        Assert.Equal((0, 2), (stats.GetPlayerKills(c), stats.GetPlayerDeaths(c)));
        Assert.Equal((0, 0, 1), (stats.GetPlayerKills(d), stats.GetPlayerDeaths(d), stats.GetPlayerHunterStuns(d)));
        // With every score but a's at 0, the order among them falls to kills, then stuns, then
        // fewer deaths.
        foreach (uint p in new[] { b, c, d }) Score(p, 0);
        Score(a, 9);

        // The order is a with score 9, then b with a kill, then d with a stun. Next come 900 and
        // 901, which have no deaths, by id. Then c with 2 deaths, and 0 last.
        var order = new List<uint> { 0, c, d, 901, b, 900, a };   // 900 and 901: no scores, no stats
        order.Sort(RankSorting.rankSorter);
        Assert.Equal(new uint[] { a, b, d, 900, 901, c, 0 }, order);
        // GetPlayerRank counts from 1 and ranks only a, b, d and c. The ids 900 and 901 get
        // FailedToObtainRank.
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { a, b, d, c }.Select(RankSorting.GetPlayerRank));
        Assert.Equal(RankSorting.FailedToObtainRank, RankSorting.GetPlayerRank(900));
        // GetPlayerByRank indexes from 0, so index 2 is d, and index 4, past the last player,
        // gives 0.
        Assert.Equal(new[] { a, d, 0u }, new[] { 0, 2, 4 }.Select(RankSorting.GetPlayerByRank));
    }

    // ---- honour ----

    [Fact]
    public void Innocent_kills_warn_then_dishonour_and_a_dishonoured_leaver_is_warned_and_restored_on_rejoining()
    {
        Create<HonourManager>(null, ("honourData", ScriptableObject.CreateInstance<HonourData>()), ("checkHonourOnGameJoin", true));
        Host(password: "pw");                                // not quick play: no season ratings to fetch
        HonourManager honour = HonourManager.Instance;
        var warned = new List<NetworkMessageType>();
        Action<NetworkClient> listen = client => client.RegisterHandler((short)FavourNetworkMsgType.String,
            m => warned.Add(m.ReadMessage<MessageNetworkManager.NetworkMsgManagerMessage>().messageType));
        uint me = PlayerManager.Instance.LocalPlayerID;
        NetworkClient remote = Join(listen: listen);
        uint guest = PlayerOf(remote).PlayerID;
        // The same Steam id is still set when the guest rejoins, so the new player is matched to
        // the dishonoured one.
        GameConfig.Instance.playerSteamID = 111;              // the guest's Steam id, sent by its lobby data
        DataOf(guest).ClientSetPlayerSteamID();
        int Stage(uint player) => ((Dictionary<uint, PlayerHonourData>)Get(honour, "currentPlayers"))[player].stage;

        Resolve(guest, me, KillType.KILL_INNOCENT);         // below the minimum: a warning and a short stun
        Assert.Equal(new[] { NetworkMessageType.HonourWarning }, warned);
        Assert.True(honour.IsDishonoured(guest));
        honour.FinishStunPlayer(guest);                      // XHonour, when the stun ends
        Assert.False(honour.IsDishonoured(guest));
        Resolve(guest, me, KillType.KILL_QUARRY);           // a fair kill changes nothing
        Assert.False(honour.IsDishonoured(guest));
        // This second innocent kill moves the guest to stage 2 with no second warning.
        Resolve(guest, me, KillType.KILL_INNOCENT);         // the minimum reached: stunned, no warning
        Assert.True(honour.IsDishonoured(guest));
        Assert.Equal(2, Stage(guest));
        Assert.Single(warned);

        remote.Disconnect();
        Frames(3);
        warned.Clear();
        // The rejoining player gets a new player id, so only the Steam id links it to its earlier
        // honour record.
        uint again = PlayerOf(Join(listen: listen)).PlayerID;
        DataOf(again).ClientSetPlayerSteamID();
        Assert.False(honour.IsDishonoured(again));
        // The warning and the stage 2 dishonour return only when the rejoined player starts the
        // level, not on connecting.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ServerStartLevel), again);   // its player's CmdStartGame
        Frames(2);
        Assert.Equal(new[] { NetworkMessageType.HonourRejoinWarning }, warned);
        Assert.True(honour.IsDishonoured(again));
        Assert.Equal(2, Stage(again));
    }
}
