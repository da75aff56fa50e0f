using System;
using System.Collections.Generic;
using System.IO;
using BrareBex.Achievements;
using SELDELOR.SteamLobby;
using Steamworks;
using ProjectX.Networking;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// The game's Steam paths (SteamManager and what it owns, achievements, lobbies, authentication)
/// on the Steam stand-in. The stand-in keeps static state, so every test starts and ends with
/// the API shut down, and its stored stats live in this test's own folder.
/// </summary>
public class SteamTests : GameTest
{
    readonly string statsDirBefore = Environment.GetEnvironmentVariable("STEAM_STATS_DIR");

    public SteamTests()
    {
        SteamAPI.Shutdown();
        Environment.SetEnvironmentVariable("STEAM_STATS_DIR", Path.Combine(Folder, "steam"));
    }

    public override void Dispose()
    {
        base.Dispose();
        SteamAPI.Shutdown();
        AchievementsSteamInterface.debug = false;
        Environment.SetEnvironmentVariable("STEAM_STATS_DIR", statsDirBefore);
    }

    // ---- achievements ----

    [Fact]
    public void A_statistic_crossing_its_trigger_unlocks_the_achievement_and_Steam_stores_it()
    {
        SteamHolds("kills_quarry", 24);
        AchievementsSteamInterface.debug = true;
        AchievementsManager achievements = StartAchievements(
            new[] { Trig("Kill25Quarries", "kills_quarry", 25) },
            new[] { Ach("KILL_QUARRY_25", "Kill25Quarries") });
        var updates = new List<(Statistics, int)>();
        Action<Statistics, int> onUpdate = (s, v) => updates.Add((s, v));
        string statisticUpdated = ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.StatisticUpdated);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(statisticUpdated, onUpdate);

        Assert.True(achievements.GetStatisticValue(Statistics.kills_quarry, out int received));
        Assert.Equal(24, received);
        Assert.False(achievements.IsUnlocked(Achievements.KILL_QUARRY_25));

        Assert.True(achievements.AddToStatistic(Statistics.kills_quarry, 1));
        Frames(3);
        Opsive.ThirdPersonController.EventHandler.UnregisterEvent(statisticUpdated, onUpdate);

        Assert.Equal(new[] { (Statistics.kills_quarry, 25) }, updates);
        Assert.True(achievements.IsUnlocked(Achievements.KILL_QUARRY_25));
        Assert.Contains("StoreStats - success", Log);
        Assert.Contains("Achievement 'KILL_QUARRY_25' unlocked!", Log);
        SteamAPI.Shutdown(); // what Steam stored outlives the session

        SteamAPI.Init();
        SteamUserStats.RequestCurrentStats();
        Assert.True(SteamUserStats.GetAchievement("KILL_QUARRY_25", out bool stored) && stored);
        Assert.True(SteamUserStats.GetStat("kills_quarry", out int kills));
        Assert.Equal(25, kills);
    }

    [Fact]
    public void An_achievement_waits_for_all_its_triggers_and_unlocks_its_sub_achievements_with_it()
    {
        AchievementsManager achievements = StartAchievements(
            new[] { Trig("Kill250Quarries", "kills_quarry", 250), Trig("Kill250Hunters", "kills_hunter", 250), Trig("Win1Game", "game_win", 1) },
            new[] { Ach("KILL_QUARRY_250", "Kill250Quarries,Kill250Hunters", "WIN_GAME"), Ach("WIN_GAME", "Win1Game") });

        achievements.SetStatistic(Statistics.kills_quarry, 250);
        Frames(2);
        Assert.False(achievements.IsUnlocked(Achievements.KILL_QUARRY_250));

        achievements.SetStatistic(Statistics.kills_hunter, 300);
        Frames(2);
        Assert.True(achievements.IsUnlocked(Achievements.KILL_QUARRY_250));
        Assert.True(achievements.IsUnlocked(Achievements.WIN_GAME));
        Assert.True(SteamUserStats.GetAchievement("WIN_GAME", out bool onSteam) && onSteam);
    }

    [Fact]
    public void Statistics_wait_for_Steam_and_only_the_console_adds_while_tracking_is_off()
    {
        SteamHolds("kills_quarry", 7);
        AchievementsManager achievements = StartAchievements(new Trigger[0], new Achievement[0], frames: 1);
        Assert.False(achievements.AddToStatistic(Statistics.kills_quarry, 1));
        Frames(2);

        achievements.EnableStatTracking(false);
        Assert.False(achievements.AddToStatistic(Statistics.kills_quarry, 1));
        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("add_statistic kills_quarry 5"));
        Frames(2);

        Assert.True(achievements.GetStatisticValue(Statistics.kills_quarry, out int kills));
        Assert.Equal(12, kills);
        Assert.True(SteamUserStats.GetStat("kills_quarry", out int stored));
        Assert.Equal(12, stored);
    }

    // ---- DLC ----

    [Fact]
    public void The_deluxe_DLC_counts_as_owned_only_when_Steam_says_the_user_owns_it()
    {
        AppId_t deluxe = new AppId_t(700001);
        Environment.SetEnvironmentVariable("SteamAppId", "700001");   // no setting of the running app passes the check
        undo.Add(() => Environment.SetEnvironmentVariable("SteamAppId", null));
        SteamManager steam = Create<SteamManager>(null, ("deluxeDLCAppID", deluxe.m_AppId));
        Assert.False(steam.HasDeluxeDLC());
        try
        {
            SteamApps.SetDlcOwnedForTests(deluxe, true);
            Assert.True(steam.HasDeluxeDLC());
        }
        finally
        {
            SteamApps.SetDlcOwnedForTests(deluxe, false);
        }
        Assert.False(steam.HasDeluxeDLC());
    }

    // ---- Steam lobby ----

    [Fact]
    public void A_server_on_Steam_opens_its_lobby_tells_members_where_it_is_and_the_lobby_is_left_and_joined()
    {
        UNetManager net = StartSteamServer();

        SteamLobbyData lobby = SteamManager.LobbyManager.ServerLobby;
        Assert.NotNull(lobby);
        Assert.True(lobby.GetMemberForSteamID(SteamUser.GetSteamID()).LocalPlayer);
        Assert.Equal("127.0.0.1", lobby.GameIP);
        Assert.Equal((uint)net.networkPort, lobby.GamePort);

        // A friend enters; the server shuts down and leaves the lobby to the friend.
        CSteamID friend = new CSteamID(76561197960287931UL);
        SteamMatchmaking.SetLobbyMemberForTests(lobby.LobbyID, friend, true);
        Frames(2);
        Assert.NotNull(lobby.GetMemberForSteamID(friend));
        SteamManager.GameSteamServer.ShutdownInternetServer();
        Assert.Null(SteamManager.LobbyManager.ServerLobby);
        Assert.Equal(0, SteamMatchmaking.GetNumLobbyMembers(lobby.LobbyID));

        // Joined again as a client does from the server's rules; a lobby that is gone is not joined.
        SteamManager.LobbyManager.JoinLobby(SteamLobbyManager.LobbyTypes.ServerLobby, lobby.LobbyID.m_SteamID);
        Frames(2);
        SteamLobbyData joined = SteamManager.LobbyManager.ServerLobby;
        Assert.Equal(lobby.LobbyID, joined.LobbyID);
        Assert.Equal(2, joined.MemberCount());
        SteamManager.LobbyManager.LeaveLobby(joined);
        SteamMatchmaking.SetLobbyMemberForTests(lobby.LobbyID, friend, false);
        SteamManager.LobbyManager.JoinLobby(SteamLobbyManager.LobbyTypes.ServerLobby, lobby.LobbyID.m_SteamID);
        Frames(2);
        Assert.Null(SteamManager.LobbyManager.ServerLobby);
    }

    [Fact]
    public void A_kick_sent_to_the_lobby_is_obeyed_only_when_its_owner_sent_it()
    {
        StartSteamServer();
        SteamLobbyData lobby = SteamManager.LobbyManager.ServerLobby;
        CSteamID me = SteamUser.GetSteamID();
        SteamMatchmaking.SetLobbyMemberForTests(lobby.LobbyID, new CSteamID(76561197960287931UL), true);
        Frames(2);
        SteamManager.LobbyManager.KickFromLobby(me, lobby);                   // the owner's kick
        Frames(2);
        Assert.Null(SteamManager.LobbyManager.ServerLobby);

        SteamManager.LobbyManager.JoinLobby(SteamLobbyManager.LobbyTypes.ServerLobby, lobby.LobbyID.m_SteamID);
        Frames(2);                                                            // back in; the friend owns it now
        SteamManager.LobbyManager.KickFromLobby(me, SteamManager.LobbyManager.ServerLobby);
        Frames(2);
        Assert.NotNull(SteamManager.LobbyManager.ServerLobby);
    }

    [Fact]
    public void A_seat_reservation_is_held_for_the_Steam_user_who_sent_it_not_the_one_it_names_until_given_up()
    {
        UNetManager net = StartSteamServer();
        void SendToServer(SELDELOR.SteamNet.SteamReservationMessage.MessageTypes type, ulong namedSender = 0)
        {
            var message = new SELDELOR.SteamNet.SteamReservationMessage(77, 2, type);
            if (namedSender != 0) message.senderID = namedSender;
            byte[] data = SteamLobbyUtility.Serialize(message);
            SteamNetworking.SendP2PPacket(SteamGameServer.GetSteamID(), data, (uint)data.Length, EP2PSend.k_EP2PSendReliable);
            Frames(3);
        }

        SendToServer(SELDELOR.SteamNet.SteamReservationMessage.MessageTypes.RequestReservation, 76561197960287931UL);   // the message names someone else
        var held = (List<LobbyReservation>)Get(net, "lobbyReservations");
        Assert.Equal(SteamUser.GetSteamID().m_SteamID, (ulong)Get(Assert.Single(held), "contactID"));

        // The search gives up its connection attempt: the seats are freed.
        SendToServer(SELDELOR.SteamNet.SteamReservationMessage.MessageTypes.GiveUpReservations);
        Assert.Empty(held);
    }

    // ---- client authentication ----

    [Fact]
    public void A_forged_ticket_is_refused_and_does_not_lock_out_the_owner_of_the_Steam_id()
    {
        UNetManager net = StartSteamServer();
        NetworkServer.Listen(net.networkPort);

        // A cheater answers the server's "begin" with a made-up ticket in the local user's name.
        var cheater = new NetworkClient();
        var answers = new List<short>();
        cheater.RegisterHandler(62, m =>
        {
            var begin = m.ReadMessage<SteamAuthentication.ClientBeginAuthMsg>();
            var forged = new SteamAuthentication.ClientBeginAuthMsg { steamID = SteamUser.GetSteamID().m_SteamID, tokenLen = 36,
                clientConnectionID = begin.clientConnectionID, enteredPassword = string.Empty };
            new System.Random(1).NextBytes(forged.token);
            cheater.Send(62, forged);
        });
        cheater.RegisterHandler(63, m => answers.Add(m.msgType));
        cheater.RegisterHandler(64, m => answers.Add(m.msgType));
        cheater.Connect("127.0.0.1", net.networkPort);
        Frames(2);
        net.client = new NetworkClient();
        net.client.Connect("127.0.0.1", net.networkPort);
        Frames(2);
        SteamManager.GameAuthentication.RegisterNetworkHandlers();
        SteamManager.GameAuthentication.SendAuthServerBegin(NetworkServer.connections[cheater.connection.connectionId]);
        Frames(4);
        Assert.Equal(new short[] { 63 }, answers);

        // The game's own client then answers with the ticket Steam gave it, and gets in.
        SteamFriends.ClearRichPresence();
        SteamManager.GameAuthentication.SendAuthServerBegin(NetworkServer.connections[net.client.connection.connectionId]);
        Frames(4);
        Assert.StartsWith("+connect 127.0.0.1:", SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "connect"));
    }

    [Fact]
    public void A_player_who_types_a_password_with_an_accented_letter_gets_into_the_game_it_protects()
    {
        UNetManager net = StartSteamServer();
        Assert.True(net.CreateGame(net.networkPort, ProjectX.ServerType.Listen, "Lobby", "Test", ProjectX.Levels.LevelType.None, 0, "café"));
        NetworkServer.Listen(net.networkPort);
        net.client = new NetworkClient();                    // it gives the server the password as typed: "café"
        net.client.Connect("127.0.0.1", net.networkPort);
        Frames(2);
        SteamManager.GameAuthentication.RegisterNetworkHandlers();
        SteamFriends.ClearRichPresence();

        SteamManager.GameAuthentication.SendAuthServerBegin(NetworkServer.connections[net.client.connection.connectionId]);
        Frames(4);
        Assert.StartsWith("+connect 127.0.0.1:", SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "connect"));   // let in
        Assert.Null(SELDELOR.Utils.SSTCryptographer.Decrypt("café", net.XORKey));   // a password not encrypted reads as none, not as an error text
    }

    // ---- helpers ----

    /// <summary>SteamManager and the network manager of a game with no password, its Steam game server started and logged on.</summary>
    UNetManager StartSteamServer()
    {
        Create<SteamManager>();
        UNetManager net = Create<UNetManager>("UNetManager", ("gameSize", 8u), ("gamePassword", string.Empty));
        net.gameObject.tag = "UNetManager";
        Frames(1);
        Assert.True(SteamManager.GameSteamServer.InitialiseInternetServer());
        Frames(3);
        Assert.True(SteamManager.GameSteamServer.Connected);
        return net;
    }

    /// <summary>Puts a value into the signed-in user's stored Steam stats, as an earlier session left it.</summary>
    static void SteamHolds(string stat, int value)
    {
        SteamAPI.Init();
        SteamUserStats.RequestCurrentStats();
        SteamUserStats.SetStat(stat, value);
        SteamUserStats.StoreStats();
        SteamAPI.Shutdown();
    }

    static Trigger Trig(string name, string statistic, int value)
    {
        return new Trigger { Name = name, Statistic = statistic, TriggerValue = value };
    }

    static Achievement Ach(string id, string triggers, params string[] subAchievements)
    {
        Achievement achievement = new Achievement { ID = id, Name = id };
        achievement.Triggers.AddRange(triggers.Split(','));
        achievement.SubAchievements.AddRange(subAchievements);
        return achievement;
    }

    /// <summary>SteamManager and an AchievementsManager holding the given databases, as the boot scene has them, run until Steam's stats arrived.</summary>
    AchievementsManager StartAchievements(Trigger[] triggers, Achievement[] achievementList, int frames = 3)
    {
        Create<SteamManager>();
        var statistics = ScriptableObject.CreateInstance<StatisticDatabase>();
        statistics.data = new List<Statistic>();
        foreach (Statistics s in new[] { Statistics.kills_quarry, Statistics.kills_hunter, Statistics.game_win })
            statistics.data.Add(new Statistic { Name = s.ToString() });
        var triggerData = ScriptableObject.CreateInstance<TriggerDatabase>();
        triggerData.data = new List<Trigger>(triggers);
        var achievementData = ScriptableObject.CreateInstance<AchievementDatabase>();
        achievementData.data = new List<Achievement>(achievementList);
        var categories = ScriptableObject.CreateInstance<StatisticCategoryDatabase>();
        AchievementsManager manager = Create<AchievementsManager>(null, ("achievementData", achievementData),
            ("triggerData", triggerData), ("statisticData", statistics), ("statisticCategoryDatabase", categories));
        Frames(frames);
        return manager;
    }
}
