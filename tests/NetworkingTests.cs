using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.Ragdoll;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

public class NetworkingTests : GameTest
{
    const int Port = 7800;

    /// <summary>
    /// The boot scene's network objects (UNetManager with its discovery and prefabs, the message manager,
    /// LevelManager), and a "Lobby" level holding two spawn points; the host is started as LevelManager does.
    /// </summary>
    static UNetManager StartListenHost(params NetworkMessageType[] texts)
    {
        // Two spawn points: one for the host's own player and one for the remote client.
        LobbyLevel(2);
        Create<ServerConfigList.ServerConfigManager>().CurrentServerConfig = ScriptableObject.CreateInstance<ServerConfigList.ServerConfig>();

        NetworkMessageData messageData = ScriptableObject.CreateInstance<NetworkMessageData>();
        messageData.messageDatas = new List<NetworkMessageData.MessageData>();
        // Each given message type gets an entry; the host sends nothing for types left out.
        foreach (NetworkMessageType type in texts)
            messageData.messageDatas.Add(new NetworkMessageData.MessageData { messageType = type });

        UNetManager net = NetworkManagerObject(messageData);
        Frames(2);

        Assert.True(net.CreateGame(Port, ServerType.Listen, "Lobby", "Test", LevelType.None, 0, ""));
        net.StartGame();
        Frames(3);
        net.SetGameReadyForPlayersToConnect(true);   // GameManager.Start
        return net;
    }

    /// <summary>
    /// The server's connection list is indexed by connection id, so a client's own id finds its
    /// server side.
    /// </summary>
    static NetworkConnection ServerConnection(int id) => NetworkServer.connections[id];

    [Fact]
    public void A_loopback_client_is_given_a_player_only_once_its_details_message_reaches_the_host()
    {
        UNetManager net = StartListenHost();
        // The host's own client already holds player 1.
        Assert.Equal(1, net.numPlayers);   // the host's own client went the same way

        NetworkClient remote = new NetworkClient();
        remote.Connect("127.0.0.1", Port);
        Frames(2);
        Assert.True(remote.isConnected);
        remote.Send(MsgType.AddPlayer, new AddPlayerMessage { playerControllerId = 0 });
        Frames(70);
        // AddPlayer alone gives no player, even after 70 frames.
        Assert.Empty(ServerConnection(remote.connection.connectionId).playerControllers);

        // The details message is what makes the host add the player.
        remote.Send((short)FavourNetworkMsgType.ClientDetailsMessage, new ClientDetailsMessage { lobbyID = 0 });
        Frames(70);
        var controllers = ServerConnection(remote.connection.connectionId).playerControllers;
        Assert.Single(controllers);
        XPlayer player = controllers[0].gameObject.GetComponent<XPlayer>();
        Assert.Same(player, PlayerManager.Instance.GetPlayerByNetId(player.PlayerID));
        // Two human players: the host's and the remote's.
        Assert.Equal(2, PlayerManager.Instance.HumanPlayerCount);
    }

    [Fact]
    public void A_humiliation_resolved_on_the_host_reaches_the_clients_with_killer_and_victim()
    {
        UNetManager net = StartListenHost(NetworkMessageType.Humiliate);
        NetworkClient remote = Join(port: Port);
        uint hostPlayer = PlayerManager.Instance.LocalPlayerID;
        uint remotePlayer = ServerConnection(remote.connection.connectionId).playerControllers[0].gameObject.GetComponent<XPlayer>().PlayerID;

        var atRemote = new List<MessageNetworkManager.NetworkMsgManagerKillMessage>();
        remote.RegisterHandler((short)FavourNetworkMsgType.Kill, m => atRemote.Add(m.ReadMessage<MessageNetworkManager.NetworkMsgManagerKillMessage>()));
        var atHost = new List<NetworkMessageData.MessageData>();
        System.Action<NetworkMessageData.MessageData> shownAtHost = atHost.Add;
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage), shownAtHost);

        // Spawned as GameManager.OnStartServer does (the UI manager is used by the lobby's GameStart handler).
        NetworkServer.Spawn(Object.Instantiate(NetworkPrefab<RewardManager>("RewardManager")).gameObject);
        NetworkServer.Spawn(Object.Instantiate(NetworkPrefab<UINetworkManager>("UINetworkManager")).gameObject);
        Frames(2);
        // GameStart is raised only after both managers are spawned and two frames have passed.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GameStart));
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HumiliationResolved), remotePlayer, hostPlayer);
        Frames(2);
        // The listener comes off before the asserts, so a failed assert leaves no handler on the
        // event.
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage), shownAtHost);

        var sent = Assert.Single(atRemote);
        // The kill message carries the killer first, then the victim.
        Assert.Equal((NetworkMessageType.Humiliate, remotePlayer, hostPlayer), (sent.messageType, sent.killer, sent.victim));
        var shown = Assert.Single(atHost);
        Assert.Equal(NetworkMessageType.Humiliate, shown.messageType);
        // At the host the values come the other way round: values[0] is the victim (the host's
        // player) and values[1] the killer.
        Assert.Equal(hostPlayer, (uint)shown.values[0]);
        Assert.Equal(remotePlayer, (uint)shown.values[1]);
    }

    [Fact]
    public void The_internet_check_at_launch_tries_the_backup_site_when_the_first_gives_no_answer()
    {
        // A proxy of this machine that turns down every tunnel, noting where each one was to go.
        TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        IWebProxy before = HttpClient.DefaultProxy;
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
        // Restores the default proxy and stops the listener when the test is torn down, whether or
        // not it passes.
        undo.Add(() => { HttpClient.DefaultProxy = before; proxy.Stop(); });
        List<string> asked = new List<string>();
        Task.Run(async () =>
        {
            while (true)
            {
                using TcpClient client = await proxy.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                // The first line of each request is its CONNECT line, naming the host and port the
                // tunnel was meant to reach.
                lock (asked) asked.Add(new StreamReader(stream).ReadLine());
                // A 502 refuses the tunnel, so the check gets no answer from that site and goes
                // on.
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\n\r\n"));
            }
        });

        UNetManager net = NetworkManagerObject(ScriptableObject.CreateInstance<NetworkMessageData>());
        // Waits up to 500 rounds of one frame and 10 ms, about 5 s, or until two requests are
        // seen.
        for (int i = 0; i < 500 && asked.Count < 2; i++) { Frames(); Thread.Sleep(10); }

        // Exactly two requests: the first site, then the backup, both refused.
        Assert.Equal(new[] { "CONNECT www.google.com:443 HTTP/1.1", "CONNECT www.amazon.com:443 HTTP/1.1" }, asked);
        Assert.False(net.HadInternetConnectionAtLaunch);
    }
}
