using System.Collections.Generic;
using ProjectX;
using ProjectX.Levels;
using ProjectX.Matchmaking;
using ProjectX.Networking;
using SELDELOR.Utils;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Finding and joining a game: the boot router's command-line join against the Steam game server
/// of this process, the server query and its tags, the pending join, quick play's fallback host.
/// </summary>
public class JoinTests : SteamGameTest
{
    const int Port = 7840;

    /// <summary>
    /// The boot scene's managers with the given switches on the command line; the UNetManager's Start
    /// (the boot router) is held back until Boot() (it runs after the other Starts).
    /// </summary>
    UNetManager BootScene(params (string name, string value)[] switches)
    {
        CommandLine commandLine = Create<CommandLine>();
        foreach (var (name, value) in switches) commandLine.SetParamValue(name, value);
        Create<SteamManager>();
        Create<MatchmakingManager>();
        DancehallLevel();

        // Awake runs on SetActive(true), but with the component disabled its Start waits until
        // Boot enables it, after the other managers have started.
        GameObject go = new GameObject("UNetManager");
        go.tag = "UNetManager";
        go.SetActive(false);
        UNetManager net = go.AddComponent<UNetManager>();
        net.enabled = false;
        go.SetActive(true);
        return net;
    }

    static void Boot(UNetManager net, int frames = 3)
    {
        net.enabled = true;
        // Three frames by default let Start run and its Steam query come back.
        Frames(frames);
    }

    /// <summary>A listen game "Friends" on Dancehall registered with Steam by this process's XSteamServer.</summary>
    static void SteamGameServer(UNetManager net, string password)
    {
        net.NameFilter = "Friends";                                           // LevelManager.StartGame sets it from the config's name
        Assert.True(net.CreateGame(Port, ServerType.Listen, "Dancehall", "Friends", LevelType.Dancehall, 0, password));
        Assert.True(SteamManager.GameSteamServer.InitialiseInternetServer());
        Frames(2);
        // The two frames give the game server time to log on before Connected is read.
        Assert.True(SteamManager.GameSteamServer.Connected);
    }

    // ---- boot router / auto-join from the command line ----

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Booting_with_connect_queries_Steam_for_the_server_and_queues_the_join_for_the_menu(bool encrypted)
    {
        // Same key and flag as the password tag the server publishes; with secpass the client must
        // decrypt it back to "door".
        string secret = SSTCryptographer.Encrypt("door", "TheProjectX", true);
        UNetManager net = BootScene(("connect", "127.0.0.1:" + Port), encrypted ? ("secpass", secret) : ("password", "door"));
        SteamGameServer(net, "door");

        Boot(net);

        ServerDetails pending = MatchmakingManager.Instance.ConnectServerWhenReady;
        Assert.NotNull(pending);
        Assert.Equal(("127.0.0.1", Port, "Friends", "Dancehall", ServerType.Listen), (pending.serverIP, pending.serverPort, pending.serverName, pending.level, pending.typeOfServer));
        Assert.Equal("door", net.GetPassword());             // what the client will give the server
        Assert.True(net.IsLoadingDirect);
        // The join is only queued; the active scene stays Splash until the menu asks for it.
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Booting_with_connect_to_an_address_no_Steam_server_answers_on_reports_it_and_queues_nothing()
    {
        UNetManager net = BootScene(("connect", "127.0.0.1:" + Port));

        Boot(net);

        // No game server was registered here, so the query fails and is logged.
        Assert.Contains("Server not found - IP: 127.0.0.1, Port: " + Port, Log);
        Assert.Null(MatchmakingManager.Instance.ConnectServerWhenReady);
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);
    }

    // ---- the pending join, made once the front end is up ----

    [Fact]
    public void The_join_queued_at_boot_is_made_once_when_the_menu_is_ready_and_a_migration_entry_hosts_instead()
    {
        UNetManager net = BootScene(("connect", "127.0.0.1:" + Port), ("password", "door"));
        SteamGameServer(net, "door");
        Boot(net);
        ServerDetails pending = MatchmakingManager.Instance.ConnectServerWhenReady;

        Assert.True(MatchmakingManager.Instance.ConnectToPendingServer());   // as EndUILoadingScreen calls it

        Assert.Same(pending, MatchmakingManager.Instance.ConnectingServer);
        Assert.Equal(CreatedGameType.ListenClient, net.GameType);
        Assert.Equal(LevelType.Dancehall, LevelManager.Instance.CurrentLevel);   // the server's map
        Assert.Equal((false, ServerType.Listen), (LevelManager.Instance.IsHost, LevelManager.Instance.ServerType));
        // The pending join is used up, so a second call finds nothing and returns false.
        Assert.Null(MatchmakingManager.Instance.ConnectServerWhenReady);
        Assert.False(MatchmakingManager.Instance.ConnectToPendingServer());

        // With StartServerWhenReady set, the same queued details make this process host the level
        // rather than join it.
        pending.StartServerWhenReady = true;                                  // as XHostMigration queues the new host
        MatchmakingManager.Instance.ConnectServerWhenReady = pending;
        Assert.True(MatchmakingManager.Instance.ConnectToPendingServer());
        Assert.True(LevelManager.Instance.IsHost);
    }

    // ---- the game server's registration; the Steam query and its tags ----

    [Fact]
    public void A_listen_game_is_registered_with_its_tags_in_order_and_the_password_tag_only_when_it_has_one()
    {
        UNetManager net = BootScene();
        Boot(net);
        // Set before registration, so the rating goes out in the first tags, as a whole number.
        net.SetServerRating(1520f);
        SteamGameServer(net, "door");
        string version = BrareBex.Utils.VersionNumber.Instance.Version;

        gameserveritem_t server = QueryOne();
        // Tag order: mode, server type, version, sname=name, lobby while not in a game, rating,
        // then the encrypted password.
        Assert.Equal("0,listen," + version + ",sname=Friends,lobby,1520," + SSTCryptographer.Encrypt("door", "TheProjectX", true), server.GetGameTags());
        Assert.Equal(("Friends", "Dancehall", 8, true), (server.GetServerName(), server.GetMap(), server.m_nMaxPlayers, server.m_bPassword));

        net.SetPassword(string.Empty);
        XSteamServer.ServerDataNeedsUpdating = true;                          // as UpdateBroadcastData flags it
        Frames(1);
        server = QueryOne();
        // Without a password the tag is dropped entirely, not left empty.
        Assert.Equal("0,listen," + version + ",sname=Friends,lobby,1520", server.GetGameTags());
        Assert.False(server.m_bPassword);
    }

    static gameserveritem_t QueryOne()
    {
        SteamServerList query = new SteamServerList();
        Assert.True(query.RequestServerDetails("127.0.0.1", (ushort)Port));
        Frames(2);
        return Assert.Single(query.ServerList);
    }

    [Fact]
    public void A_query_cancelled_by_joining_a_game_leaves_the_list_free_for_the_next_request()
    {
        UNetManager net = BootScene();
        Boot(net);
        SteamGameServer(net, "door");
        SteamServerList query = new SteamServerList();
        Assert.True(query.RequestServerDetails("127.0.0.1", (ushort)Port));

        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(   // as MatchmakingManager starts a client
            ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.StartClient), ServerType.Listen);
        // The StartClient event cancels the running query.
        Frames(3);

        // Not requesting any more, so the next request is accepted and answered.
        Assert.False(query.IsRequestingServers);
        Assert.True(query.RequestServerDetails("127.0.0.1", (ushort)Port));
        Frames(2);
        Assert.Single(query.ServerList);
    }

    [Fact]
    public void A_search_finds_the_server_by_version_type_and_name_and_reads_its_tags_back()
    {
        UNetManager net = BootScene();
        Boot(net);
        net.SetServerRating(1520f);
        SteamGameServer(net, "door");
        var query = new SteamServerList();
        int Found(ServerType type, string name)
        {
            query.RefreshInternetServers(type, name, "door");
            Frames(2);
            return query.ServerList.Count;
        }
        // A dedicated filter or another name finds nothing; only a listen game named Friends
        // matches.
        Assert.Equal((0, 0, 1), (Found(ServerType.Dedicated, "Friends"), Found(ServerType.Listen, "Strangers"), Found(ServerType.Listen, "Friends")));

        var answers = new List<object>();
        // Both events land in one list so their order can be checked.
        System.Action<ServerDetails> onFound = answers.Add;
        System.Action<string> onFailed = answers.Add;
        string success = ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.SteamServerRequestSuccess);
        string failed = ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.SteamServerRequestFailed);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(success, onFound);
        Opsive.ThirdPersonController.EventHandler.RegisterEvent(failed, onFailed);
        query.RequestServerDetails("127.0.0.1", (ushort)Port);
        Frames(2);
        query.RequestServerDetails("127.0.0.1", (ushort)(Port + 1));          // the query port answers, but it is not the game's
        Frames(2);
        Opsive.ThirdPersonController.EventHandler.UnregisterEvent(success, onFound);
        Opsive.ThirdPersonController.EventHandler.UnregisterEvent(failed, onFailed);

        // Exactly one success and then one failure.
        Assert.Equal(2, answers.Count);
        ServerDetails found = Assert.IsAssignableFrom<ServerDetails>(answers[0]);
        Assert.Equal(("0", false, 1520, true, SSTCryptographer.Encrypt("door", "TheProjectX", true)),
            (found.gameMode, found.inGame, found.rating, found.hasPassword, found.serverPassword));
        // numberOfPlayers carries the maximum of 8; no humans have joined.
        Assert.Equal((0, 8, "127.0.0.1:" + Port), (found.numberOfHumans, found.numberOfPlayers, found.ipAddress));
        Assert.Equal("Server Info Non Matching, Remote Server Address: 127.0.0.1:" + Port, answers[1]);
    }

    // ---- quick play ----

    [Fact]
    public void Quick_play_that_finds_no_game_searches_for_its_time_then_hosts_a_listen_game_from_the_default_config()
    {
        UNetManager net = BootScene();
        net.netDiscovery = net.gameObject.AddComponent<NetDiscovery>();
        Boot(net);
        ServerConfigList.ServerConfig preset = ScriptableObject.CreateInstance<ServerConfigList.ServerConfig>();
        Create<ServerConfigList.ServerConfigManager>(null, ("serverConfigPresets", new[] { preset }));
        var basic = ScriptableObject.CreateInstance<SELDELOR.UI.UILoadingScreenBasicData>();
        basic.data = new List<SELDELOR.UI.UILoadingScreenBasicDataItem>();
        foreach (var type in new[] { SELDELOR.UI.UILoadingScreenBasicType.Searching, SELDELOR.UI.UILoadingScreenBasicType.CreatingGame })
            basic.data.Add(new SELDELOR.UI.UILoadingScreenBasicDataItem { type = type, titleText = type.ToString() });
        var screens = Create<ProjectX.UI.XUILoadingScreenManager>(null, ("basicData", basic));
        string Screen() => ((SELDELOR.UI.UILoadingScreenAbstractDataItem)Get(screens, "currentLoadingScreen")).titleText;
        // A search set and a rank output let the search run and score nothing.
        var rules = MatchmakingManager.Instance.gameObject.AddComponent<SELDELOR.AI.FuzzyLogic.FuzzyRuleSet>();   // its sets; no server to score
        Set(rules, "variableSets", new List<SELDELOR.AI.FuzzyLogic.FuzzyVariableSet> { new SELDELOR.AI.FuzzyLogic.FuzzyVariableSet { SetName = MatchmakingManager.PUBLIC_SEARCH_SET } });
        var rank = new SELDELOR.AI.FuzzyLogic.FuzzyOutputSet();
        Set(rank, "outputName", MatchmakingManager.RANK_OUTPUT_SET);
        Set(rules, "outputSets", new List<SELDELOR.AI.FuzzyLogic.FuzzyOutputSet> { rank });

        MatchmakingManager.Instance.StartLookingForPublicGames();
        // At 60 frames a second: still searching after nine seconds, with discovery listening as a
        // client.
        Frames(60 * 9);
        Assert.Equal(("Searching", true, false), (Screen(), net.netDiscovery.isClient, LevelManager.Instance.IsHost));
        Frames(60 * 2);
        // Two seconds on, the search has given up: discovery stopped, creating a game, not yet
        // host.
        Assert.Equal(("CreatingGame", false, false), (Screen(), net.netDiscovery.running, LevelManager.Instance.IsHost));
        Frames(60 * 4);

        Assert.Equal((true, ServerType.Listen), (LevelManager.Instance.IsHost, LevelManager.Instance.ServerType));
        // The only preset becomes the current config.
        Assert.Same(preset, ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig);
        Assert.Equal(7777, preset.serverPort);                               // the default port
        // Hosting ends the search.
        Assert.False(MatchmakingManager.Instance.SearchIsRunning());
    }
}
