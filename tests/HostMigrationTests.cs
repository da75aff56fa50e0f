using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Matchmaking;
using ProjectX.Networking;
using ServerConfigList;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

/// <summary>
/// Host migration: XHostMigration on the network manager's object, for a client of a Steam listen game
/// whose host goes away.
/// </summary>
public class HostMigrationTests : SteamGameTest
{
    const int Port = 7860;

    /// <summary>As the asset bundle manager reports the Dancehall scene in: LevelManager starts the game.</summary>
    static void DancehallLoaded()
    {
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.LevelLoadedFromAssetBundle), "env_dancehall.ab", "Dancehall");
        Frames(3);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void A_client_whose_Steam_listen_host_goes_hosts_the_level_on_the_default_port_or_without_migration_shuts_down(bool allowHostMigration)
    {
        Create<SteamManager>();
        Create<MatchmakingManager>();
        Create<ProjectX.UI.XUILoadingScreenManager>();
        DancehallLevel();
        ServerConfig config = ScriptableObject.CreateInstance<ServerConfig>();
        Create<ServerConfigManager>(null, ("defaultPortForServer", 7777)).CurrentServerConfig = config;
        UNetManager net = NetworkManagerObject(ScriptableObject.CreateInstance<NetworkMessageData>());
        XHostMigration migration = net.gameObject.AddComponent<XHostMigration>();
        Set(migration, "allowHostMigration", allowHostMigration);
        Frames(2);

        // The host: a listen game on Dancehall listed on Steam; this process holds one network manager, so its server runs there.
        Assert.True(net.CreateGame(Port, ServerType.Listen, "Dancehall", "Friends", LevelType.Dancehall, 0, ""));
        Assert.True(SteamManager.GameSteamServer.InitialiseInternetServer());
        Assert.True(net.StartServer());
        Frames(2);
        // The client finds it on Steam and joins it.
        ServerDetails found = null;
        On<ServerDetails>(EventID.SteamServerRequestSuccess, server => found = server);
        new SteamServerList().RequestServerDetails("127.0.0.1", (ushort)Port);
        Frames(2);
        MatchmakingManager.Instance.ConnectToServer(found);
        DancehallLoaded();
        Assert.True(net.IsClientConnected());
        Assert.Equal(net.client.connection.connectionId, Assert.Single(migration.peers).connectionId);   // the host's peer list

        NetworkServer.Shutdown();                                             // the host's network goes: its links close
        Frames(2);
        Assert.Equal(allowHostMigration, net.isNetworkActive);
        if (!allowHostMigration)
        {
            Assert.Equal((false, null), (NetworkClient.active, MatchmakingManager.Instance.ConnectingServer));
            return;
        }
        Frames(60);                                                           // ConnectToNewHost chooses again a second later
        Assert.False(net.isNetworkActive);
        Assert.Same(found, MatchmakingManager.Instance.ConnectServerWhenReady);
        Assert.True(found.StartServerWhenReady);

        Assert.True(MatchmakingManager.Instance.ConnectToPendingServer());   // as the menu's EndUILoadingScreen calls it
        DancehallLoaded();
        Assert.Equal((CreatedGameType.ListenHost, "Dancehall", LevelType.Dancehall), (net.GameType, net.onlineScene, LevelManager.Instance.CurrentLevel));
        Assert.Equal((true, true, 7777), (NetworkServer.active, NetworkServer.localClientActive, NetworkServer.listenPort));
        Assert.Equal((7777, 0), (config.serverPort, config.map));
    }
}
