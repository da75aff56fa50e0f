using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Collections;
using UnityEngine;
using ProjectX.Matchmaking;
using SELDELOR.Utils;
using SELDELOR.SteamLobby;
using ProjectX.Networking;
using ProjectX.Levels;
using SELDELOR.UI;
using ServerConfigList;
using ProjectX.UI;

/// <summary>
/// Adds host-migration policy on top of UNet's NetworkMigrationManager: only Steam-backed servers
/// are migrated; all other cases give up and return to the offline scene.
/// </summary>
public class XHostMigration : NetworkMigrationManager, SELDELOR.Utils.DebugManager.IDebugBasic
{
    private bool debug;
    /// <summary>
    /// Seconds a non-host client waits for the new host's lobby to report ready before giving up.
    /// </summary>
    private const float MAX_RECONNECT_TIME = 120f;

    [SerializeField]
    [Tooltip("Is host migration supported,disabling this value instead of disabling \"Host Migration\" allows us to clean up correctly")]
    private bool allowHostMigration = true;

    private const float TIME_BETWEEN_RECONNECT_CHECKS = 0.25F;

    Coroutine waitingForNewServer = null;

    #region DEBUG

    public bool DebugEnabled
    {
        get
        {
            return debug;
        }

        set
        {
            debug = value;
        }
    }

    void Awake()
    {
        SELDELOR.Utils.DebugManager.Instance.RegisterDebugger("host_move_debug", this);

        SELDELOR.Utils.DebugManager.Instance.RegisterToggle("host_loading", this, "ShowLoading");
    }

    void OnDestroy()
    {
        SELDELOR.Utils.DebugManager.Instance.RemoveDebugger("host_move_debug", this);

        SELDELOR.Utils.DebugManager.Instance.RemoveToggle("host_loading", this, "ShowLoading");
    }

    #endregion DEBUG


    #region OVERRIDES


    protected override void OnClientDisconnectedFromHost(NetworkConnection conn, out SceneChangeOption sceneChange)
    {
        if (debug)
        {
            Debug.LogFormat("OnClientDisconnectedFromHost");
        }
        // The base call must run first so sceneChange is assigned and the peer list is current
        // before a new host is chosen.
        base.OnClientDisconnectedFromHost(conn, out sceneChange);

        
        if(!allowHostMigration)
        {

            UNetManager.Instance.ShutDownNetwork(false, false);
            StartCoroutine(ClearMigrationAfterDelay());
        }
        else
        {
    
            bool becomeHost = false;
            PeerInfoMessage newHost;
            // The result here only feeds the debug log; the decision is made again in
            // ConnectToNewHost after the delay.
            FindNewHost(out newHost, out becomeHost);

            if (debug) Debug.LogFormat("OnClientDisconnectedFromHost becomeHost:{0}", becomeHost.ToString());

            ServerDetails oldServer = MatchmakingManager.Instance.ConnectingServer;

            SteamServerDetails steamServer = null;
            if (oldServer != null)
            {
                steamServer = oldServer as SteamServerDetails;
            }

            // Non-Steam servers get the main-menu loading screen, since ConnectToNewHost will give
            // up on them; Steam servers show the current level's screen.
            if(steamServer == null)
            {
                UILoadingScreenManager<XUILoadingScreenManager>.Instance.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);
            }
            else
            {
                LevelType level = LevelManager.Instance.CurrentLevel;          

                UILoadingScreenManager<XUILoadingScreenManager>.Instance.StartUILoadingScreen(level, false);

            }

            // The one second delay lets other peers settle their connections before the new host
            // is chosen.
            StartCoroutine(ConnectToNewHost(1.0F));
        }


    }

    //give a second to make sure all other connections are set correctly
    private IEnumerator ConnectToNewHost(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);

        bool becomeHost = false;
        PeerInfoMessage newHost;
        // Chosen again after the delay so the choice uses the peer list as it is now.
        FindNewHost(out newHost, out becomeHost);

        ServerDetails oldServer = MatchmakingManager.Instance.ConnectingServer;
        SteamServerDetails steamServer = null;

        if (oldServer != null)
        {
            //if the server is already reconnecting and we get dropped, don't start up the host migration again
            if (oldServer.HostChanging)
            {
                // No waiting coroutine means the earlier attempt is no longer polling, so the
                // whole migration is dropped.
                if(waitingForNewServer == null)
                {
                    //if somehow we get disconnected while trying to connect to the new server give up
                    if (debug) Debug.LogFormat("disconnected from reconnect attempt");
                    CancelReconnectionAttempt();
                }
                //and don't connect again 
                yield break;
            }


            steamServer = oldServer as SteamServerDetails;
        }

        if(steamServer == null)
        {
            if (debug) Debug.LogFormat("steamServer is null so giving up");
            CancelReconnectionAttempt();
            yield break;
        }

        if (becomeHost)
        {

            if(steamServer != null)
            {
                //if the host knows the server details, start a server when ready, and recreate the lobby if needbe (if not will just sit waiting for someone else to move over and we fall back on meeting in the middle)
                if (debug) Debug.LogFormat("ConnectToNewHost I'm becoming the host!");

                //here we make the server config match the current state of the world (based on level name ) so incoming host move have the correct settings.
                ServerConfigList.ServerConfig serverConfig = ServerConfigManager.Instance.CurrentServerConfig;

                // The new host always listens on the default port, whatever port the old server
                // used.
                serverConfig.serverPort = ServerConfigManager.Instance.DefaultServerPort;

                //weird thing where the server config map index also sets Steam lobby level number...
                LevelType currentLevel = LevelManager.Instance.CurrentLevel;

                //don't want to set the server to be in a lobby map as a real map
                if (currentLevel != LevelType.None)
                {
                    // A negative index means the level is not in the available list, and the
                    // config keeps its old map.
                    int levelNumber = LevelManager.Instance.GetAvailableLevelIndex(currentLevel);

                    if (levelNumber >= 0)
                    {
                        //we store this since we need to get the map by name and not index. also on the server side have to start a map by index
                        serverConfig.map = levelNumber;
                    }

                    steamServer.level = LevelManager.Instance.GetLevelName(currentLevel);
                }

                //start server when loaded
                steamServer.StartServerWhenReady = true;

                //store server details
                MatchmakingManager.Instance.ConnectServerWhenReady = steamServer;

                //change users to the main scene so that they can properly join the server in a scene
                UNetManager.Instance.ShutDownNetwork(false, true);
                // The migration state is cleared because this peer now starts its own server
                // instead of reconnecting through UNet migration.
                Reset(-1);
            }
            else
            {
                if (debug) Debug.LogFormat("no server record so shutting down");
                UNetManager.Instance.ShutDownNetwork(false, false);
            }

        }
        else
        {
            //something has broke, store value so if we lose connection we can give up trying to connect to the new server
            if(oldServer != null)
            {
                // Marks the attempt so a later disconnect during the wait is treated as a failure,
                // not a fresh migration.
                oldServer.HostChanging = true;
            }
            

            // Only one polling coroutine may run; a repeat drop restarts the two minute timer.
            if(waitingForNewServer != null)
            {
                StopCoroutine(waitingForNewServer);
                waitingForNewServer = null;
            }

            waitingForNewServer = StartCoroutine(WaitingForServerToBeReady(TIME_BETWEEN_RECONNECT_CHECKS));

        }
    }

    /// <summary>
    /// Clears both pending and current server records first, so nothing tries to reconnect after
    /// the network shuts down.
    /// </summary>
    private void CancelReconnectionAttempt()
    {
        MatchmakingManager.Instance.ConnectServerWhenReady = null;
        MatchmakingManager.Instance.ConnectingServer = null;

        UNetManager.Instance.ReloadOfflineSceneIfNetworkInactive();
        UNetManager.Instance.ShutDownNetwork(true, false);
    }

    private IEnumerator WaitingForServerToBeReady(float timeBetweenChecks)
    {
        // Measured in scaled game time, so pausing or slowing Time.timeScale stretches the two
        // minute limit.
        double timeToGiveUp = Time.time + MAX_RECONNECT_TIME;

        while (true)
        {

            SteamLobbyData lobbyData = SteamManager.LobbyManager.ServerLobby;

            // If the lobby is gone there is nothing to wait for; the loop gives up and shuts
            // down the network.
            if(lobbyData != null)
            {
                if (lobbyData.ReadyForReconnect)
                {
                    ServerDetails oldServer = MatchmakingManager.Instance.ConnectingServer;

                    SteamServerDetails steamServer = null;

                    if(oldServer != null)
                    {
                        // A direct cast, unlike the as-cast in ConnectToNewHost, so a non-Steam
                        // server record throws here instead of giving null.
                        steamServer = (SteamServerDetails)oldServer;
                    }

                    
                    if(steamServer != null)
                    {
                        oldServer.HostChanging = true;

                        LevelType currentLevel = LevelManager.Instance.CurrentLevel;


                        if (currentLevel != LevelType.None)
                        {
                            steamServer.level = LevelManager.Instance.GetLevelName(currentLevel);
                        }

                        // The new host's address is taken from lobby data and written into the
                        // same record that is queued below.
                        oldServer.UpdateServerIPandPort(lobbyData.GameIP, (int)lobbyData.GamePort);

                        // Cleared so the same ready flag is not used again for a later migration.
                        lobbyData.ReadyForReconnect = false;

                        //store server details
                        MatchmakingManager.Instance.ConnectServerWhenReady = oldServer;

                        //disconnect from the current network so we can properly connect on the new host
                        UNetManager.Instance.ShutDownNetwork(false, false);



                        if (debug) Debug.LogFormat("WaitingForServerToBeReady connecting to new server");
                    }
                    else
                    {
                        if (debug) Debug.LogFormat("WaitingForServerToBeReady server details lost");

                        //quit reconnecting, and shut down network... we lost the details of the server
                        UNetManager.Instance.ShutDownNetwork(true, false);
                    }



                    Reset(-1);

                    waitingForNewServer = null;
                    break;
                }
            }
            else
            {
                if (debug) Debug.LogFormat("WaitingForServerToBeReady lobbyData == null");
                CancelReconnectionAttempt();

                Reset(-1);
                waitingForNewServer = null;
                break;
            }

            // Checked after the ready test, so a lobby that becomes ready on the last poll still
            // connects.
            if (Time.time > timeToGiveUp)
            {
                if (debug) Debug.LogFormat("WaitingForServerToBeReady Time.time > timeToGiveUp");

                CancelReconnectionAttempt();

                Reset(-1);
                waitingForNewServer = null;
                break;

            }


            yield return new WaitForSeconds(timeBetweenChecks);
        }

    }

    protected override void OnServerHostShutdown()
    {
        if (debug)
        {
            Debug.LogFormat("OnServerHostShutdown");
        }


        StartCoroutine(ClearMigrationAfterDelay());

        base.OnServerHostShutdown();
    }

    private IEnumerator ClearMigrationAfterDelay()
    {

        // Reset waits until end of frame so the base shutdown handling finishes with the current
        // migration state first.
        yield return new WaitForEndOfFrame();

        Reset(-1);

    }

    protected override void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId)
    {
        if (debug)
        {
            Debug.LogFormat("OnServerReconnectPlayer {1},{0}", oldPlayer.name, oldConnectionId);
        }
        base.OnServerReconnectPlayer(newConnection, oldPlayer, oldConnectionId, playerControllerId);
    }

    protected override void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId, NetworkReader extraMessageReader)
    {
        if (debug)
        {
            Debug.LogFormat("OnServerReconnectPlayer {1},{0} extraMessageReader:{2}", oldPlayer.name, oldConnectionId, extraMessageReader.ToString());
        }
        base.OnServerReconnectPlayer(newConnection, oldPlayer, oldConnectionId, playerControllerId, extraMessageReader);
    }

    protected override void OnServerReconnectObject(NetworkConnection newConnection, GameObject oldObject, int oldConnectionId)
    {
        if (debug)
        {
            Debug.LogFormat("OnServerReconnectObject {1},{0}", oldObject.name, oldConnectionId);
        }
        base.OnServerReconnectObject(newConnection, oldObject, oldConnectionId);
    }

    protected override void OnPeersUpdated(PeerListMessage peers)
    {
        if (debug)
        {
            Debug.LogFormat("OnPeersUpdated");
        }
        base.OnPeersUpdated(peers);
    }

    public override bool FindNewHost(out PeerInfoMessage newHostInfo, out bool youAreNewHost)
    {
        if (debug)
        {
            Debug.LogFormat("FindNewHost");
        }
        return base.FindNewHost(out newHostInfo, out youAreNewHost);
    }

    protected override void OnAuthorityUpdated(GameObject go, int connectionId, bool authorityState)
    {
        if (debug)
        {
            Debug.LogFormat("OnAuthorityUpdated go:{0}, connectionId:{1}, authorityState:{2}", go.name, connectionId, authorityState);
        }
        base.OnAuthorityUpdated(go, connectionId, authorityState);
    }

    #endregion OVERRIDES
}
