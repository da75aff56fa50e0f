/*
 * Authenticates players joining a UNet game through Steam session tickets, with an optional match
 * password and a player limit, and publishes the joined server through Steam rich presence. The
 * server starts by sending an empty ClientBeginAuthMsg to a new connection. The client answers
 * with its Steam ID, ticket and password, and the server begins a Steam auth session, keeping the
 * player in pendingAuthData. When Steam's validation callback arrives, the player either moves to
 * clientAuthData with a pass message or receives a fail message. A client that gets a fail shuts
 * its network down, while a pass sets its rich presence connect string. RegisterNetworkHandlers
 * must run before either side can send.
 */
using Steamworks;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// handles authentication of users
/// </summary>
public class SteamAuthentication : MonoBehaviour, SELDELOR.Utils.DebugManager.IDebugBasic
{
    /// <summary>
    /// Static, so every instance shares the switch; when false, SendAuthServerBegin sends nothing
    /// and the handshake never starts.
    /// </summary>
    private static bool useAuth = true;

    /// <summary>
    /// These message IDs are registered on both client and server, so both ends must use the same
    /// values for the handshake to route.
    /// </summary>
    private const short MsgClientBeginSteamAuthentication = 62;
    private const short MsgSteamAuthServerFail = 63;
    private const short MsgSteamAuthServerPass = 64;

    /// <summary>
    /// a class used to pass the data back between server/client for auth
    /// </summary>
    public class ClientBeginAuthMsg : UnityEngine.Networking.MessageBase
    {
        /// <summary>
        /// Fixed 1024-byte buffer that GetAuthSessionTicket fills; tokenLen holds how many of its
        /// bytes are the ticket.
        /// </summary>
        public byte[] token = new byte[1024];
        public uint tokenLen;
        public ulong steamID;
        public int clientConnectionID;
        public string enteredPassword;

        public ClientBeginAuthMsg() { }

        /// <summary>
        /// Field order here must match Deserialize exactly. The whole token buffer is written, not
        /// only its first tokenLen bytes, and WriteBytesFull pairs with ReadBytesAndSize on the
        /// reading side.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(this.tokenLen);
            writer.WriteBytesFull(this.token);
            writer.WritePackedUInt64(this.steamID);
            writer.WritePackedUInt32((uint)this.clientConnectionID);
            writer.Write(this.enteredPassword);
        }

        public override void Deserialize(NetworkReader reader)
        {
            this.tokenLen = reader.ReadPackedUInt32();
            this.token = reader.ReadBytesAndSize();
            this.steamID = reader.ReadPackedUInt64();
            // The connection ID travels as a packed unsigned value and is cast back, so a negative
            // ID round-trips through the same bit pattern.
            this.clientConnectionID = (int)reader.ReadPackedUInt32();
            this.enteredPassword = reader.ReadString();
        }
    }

    /// <summary>
    /// Carries no data; its message ID alone tells the client it was rejected.
    /// </summary>
    public class ServerFailAuthMsg : UnityEngine.Networking.NetworkSystem.EmptyMessage
    {
        public ServerFailAuthMsg()
        {
        }
    }

    /// <summary>
    /// The pass counterpart of ServerFailAuthMsg, also identified only by its message ID.
    /// </summary>
    public class ServerPassAuthMsg : UnityEngine.Networking.NetworkSystem.EmptyMessage
    {
        public ServerPassAuthMsg()
        {
        }
    }

    /// <summary>
    /// Pairs a Steam user with the UNet connection it came in on. Steam callbacks, keyed by Steam
    /// ID, and connection cleanup, keyed by connection ID, can then find the same entry.
    /// </summary>
    internal class ClientAuthData
    {
        public CSteamID steamUserID;
        public int clientConnectionID;
    }

    /// <summary>
    /// Static like useAuth, even though DebugEnabled exposes it per instance, so toggling it on any
    /// instance affects all of them.
    /// </summary>
    private static bool debugOn = false;
    private bool unetMessageHandlerSet = false;

    /// <summary>
    /// The callback handles are held in fields so they stay referenced while the component exists.
    /// </summary>
    protected Callback<ValidateAuthTicketResponse_t> callbackSteamAuthValidateResponse;
    protected Callback<GetAuthSessionTicketResponse_t> getAuthSessionTicketResponse;
    protected Callback<GameRichPresenceJoinRequested_t> gameRichPresenceJoinRequested;
    protected Callback<GameServerChangeRequested_t> gameServerChangeRequested;

    /// <summary>
    /// Handle of the ticket this client last requested, kept so DoCancelAuthTicket can cancel it;
    /// reset to Invalid afterwards.
    /// </summary>
    private HAuthTicket clientAuthTicket = HAuthTicket.Invalid;
    /// <summary>
    /// Players whose ticket Steam has validated.
    /// </summary>
    System.Collections.Generic.List<ClientAuthData> clientAuthData = new System.Collections.Generic.List<ClientAuthData>();
    /// <summary>
    /// Players with a Steam auth session begun but not yet answered by
    /// OnValidateAuthTicketResponse; counted together with clientAuthData against the player limit.
    /// </summary>
    System.Collections.Generic.List<ClientAuthData> pendingAuthData = new System.Collections.Generic.List<ClientAuthData>();

    public static bool UseAuth
    {
        get { return useAuth; }
        set { useAuth = value; }
    }

    public bool DebugEnabled
    {
        get { return debugOn; }
        set { debugOn = value; }
    }

    protected void OnEnable()
    {
        // The validation callback is created as a game-server callback because BeginAuthSession is
        // called on SteamGameServer; the other three are client callbacks.
        callbackSteamAuthValidateResponse = Callback<ValidateAuthTicketResponse_t>.CreateGameServer(OnValidateAuthTicketResponse);
        getAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);
        gameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
        gameServerChangeRequested = Callback<GameServerChangeRequested_t>.Create(OnGameServerChangeRequested);
    }

    private void OnDisable()
    {
    }

    protected void OnApplicationQuit()
    {
        UnregisterNetworkHandlers();
    }

    internal void RegisterNetworkHandlers()
    {
        // Once either the client or the server handlers are registered, the flag is set. Later
        // calls then register nothing until UnregisterNetworkHandlers clears it.
        if (!unetMessageHandlerSet)
        {
            NetworkClient nstClient = ProjectX.Networking.UNetManager.Instance.client;
            // When a client exists and the server is also active, both branches run, registering
            // the same three handlers on each.
            if (nstClient != null)
            {
                nstClient.RegisterHandler(MsgClientBeginSteamAuthentication, OnClientBeginSteamAuthentication);
                nstClient.RegisterHandler(MsgSteamAuthServerFail, OnServerAuthticationFail);
                nstClient.RegisterHandler(MsgSteamAuthServerPass, OnServerAuthenticationPass);
                unetMessageHandlerSet = true;
            }

            if (NetworkServer.active)
            {
                NetworkServer.RegisterHandler(MsgClientBeginSteamAuthentication, OnClientBeginSteamAuthentication);
                NetworkServer.RegisterHandler(MsgSteamAuthServerFail, OnServerAuthticationFail);
                NetworkServer.RegisterHandler(MsgSteamAuthServerPass, OnServerAuthenticationPass);
                unetMessageHandlerSet = true;
            }
        }
    }

    private void UnregisterNetworkHandlers()
    {
        // Server handlers are only unregistered inside this branch, that is, when a client is also
        // active and the manager exists.
        if (NetworkClient.active && ProjectX.Networking.UNetManager.Instance != null)
        {
            NetworkClient nstClient = ProjectX.Networking.UNetManager.Instance.client;
            if (nstClient != null)
            {
                nstClient.UnregisterHandler(MsgClientBeginSteamAuthentication);
                nstClient.UnregisterHandler(MsgSteamAuthServerFail);
                nstClient.UnregisterHandler(MsgSteamAuthServerPass);
            }

            if (NetworkServer.active)
            {
                NetworkServer.UnregisterHandler(MsgClientBeginSteamAuthentication);
                NetworkServer.UnregisterHandler(MsgSteamAuthServerFail);
                NetworkServer.UnregisterHandler(MsgSteamAuthServerPass);
            }
        }

        // Cleared in every case so a later RegisterNetworkHandlers call registers again.
        unetMessageHandlerSet = false;
    }

    /// <summary>
    /// shutdown authentication
    /// </summary>
    public void Shutdown()
    {
        // Returns without doing anything while SteamManager has no GameAuthentication instance.
        if (SteamManager.GameAuthentication == null)
        {
            return;
        }

        // On the client side, the ticket is cancelled, the handlers are removed and the rich
        // presence is cleared.
        if (NetworkClient.active)
        {
            DoCancelAuthTicket();
            UnregisterNetworkHandlers();
            ClearRichPresenceConnectionInfo();
        }

        if (NetworkServer.active)
        {
            if (debugOn)
            {
                Debug.Log("shutting down SteamAuthentication");
            }

            // On the server side, every Steam session, whether validated or pending, is ended
            // before both lists are emptied.
            foreach (ClientAuthData cad in clientAuthData)
            {
                if (debugOn)
                {
                    Debug.LogFormat("EndAuthSession of clientAuthData steamuser {0}", cad.steamUserID);
                }

                SteamGameServer.EndAuthSession(cad.steamUserID);
            }

            foreach (ClientAuthData pad in pendingAuthData)
            {
                if (debugOn)
                {
                    Debug.LogFormat("EndAuthSession of pendingAuthData steamuser {0}", pad.steamUserID);
                }

                SteamGameServer.EndAuthSession(pad.steamUserID);
            }

            clientAuthData.Clear();
            pendingAuthData.Clear();
        }
    }

    /// <summary>
    /// refresh all player details
    /// </summary>
    public void UpdateAllClientDetails()
    {
        // For each validated client, the name and score of the first player controller on its
        // connection are pushed to Steam's server user data. Clients are skipped if they have no
        // connection or controller, or if either manager is missing.
        for (int a = 0; a < clientAuthData.Count; a++)
        {
            ClientAuthData cad = clientAuthData[a];
            NetworkConnection conection = ProjectX.Networking.UNetManager.GetServerConnectionForID(cad.clientConnectionID);
            if (conection != null && conection.playerControllers != null &&
                conection.playerControllers.Count > 0 && conection.playerControllers[0] != null &&
                ProjectX.LobbyNetworkManager.Instance != null && ProjectX.CoreGameLoop.RewardManager.Instance != null)
            {
                NetworkInstanceId uid = conection.playerControllers[0].unetView.netId;

                string name = ProjectX.LobbyNetworkManager.Instance.GetPlayerName((uint)uid.Value);
                int score = ProjectX.CoreGameLoop.RewardManager.Instance.GetScoreForPlayer((uint)uid.Value);
                // Clamped because the score is cast to uint below; -5 would otherwise become
                // 4294967291.
                if (score < 0)
                {
                    score = 0;
                }

                SteamGameServer.BUpdateUserData(cad.steamUserID, name, (uint)score);

                if (debugOn)
                {
                    Debug.LogFormat("BUpdateUserData[{2}] (UpdateAllClientDetails): {0} name: {1} connectionID: {4} playerControllers.Count : {3}",
                        cad.steamUserID,
                        name,
                        a,
                        conection.playerControllers.Count,
                       cad.clientConnectionID);

                    for (int c = 0; c < conection.playerControllers.Count; c++)
                    {
                        PlayerController pc = conection.playerControllers[c];
                        Debug.LogFormat("playerControllers[{0}] id:{1}", c, pc.unetView.netId.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Formats bytes for debug logs; {1, 2} gives "new byte[] { 1, 2, }", with a trailing comma
    /// before the brace.
    /// </summary>
    public string PrintByteArray(byte[] bytes)
    {
        var sb = new StringBuilder("new byte[] { ");
        foreach (var b in bytes)
        {
            sb.Append(b + ", ");
        }
        sb.Append("}");
        return sb.ToString();
    }

    public void SendAuthClientBegin(ClientBeginAuthMsg msg)
    {
        // Without Steam initialised there is no user or ticket, so nothing is sent and the server
        // gets no reply.
        if (!SteamManager.Initialized)
        {
            if (debugOn)
            {
                Debug.LogFormat("steammanager is not initialised at this point");
            }

            return;
        }

        CSteamID steamID = SteamUser.GetSteamID();
        msg.steamID = steamID.m_SteamID;
        msg.enteredPassword = ProjectX.Networking.UNetManager.Instance.MatchPassword;

        // Steam writes the ticket into msg.token, up to its 1024 bytes, and sets tokenLen. A
        // non-zero tokenLen or steamID is what marks this message as a client reply in
        // ClientBeginSteamAuthentication.
        clientAuthTicket = SteamUser.GetAuthSessionTicket(msg.token, msg.token.Length, out msg.tokenLen);
        if (debugOn)
        {
            Debug.LogFormat("mine {3}: Auth Ticket: {5} steamid:{0} \ntoken {1}\ntokenLen {2}\nserverPassword set {4}",
                msg.steamID,
                PrintByteArray(msg.token),
                msg.tokenLen,
                steamID.ToString(),
                !string.IsNullOrEmpty(msg.enteredPassword),
                clientAuthTicket.m_HAuthTicket
                );
        }

        // The message is only sent while a client is active and handlers are registered; otherwise
        // the ticket is still kept in clientAuthTicket.
        if (NetworkClient.active && unetMessageHandlerSet)
        {
            ProjectX.Networking.UNetManager.Instance.client.Send(MsgClientBeginSteamAuthentication, msg);
        }
    }

    public void SendAuthServerBegin(NetworkConnection conn)
    {
        // When auth is off or the handlers are missing, the connection gets no request and is
        // never added to either list.
        if (!unetMessageHandlerSet || !useAuth)
        {
            if (debugOn)
            {
                Debug.LogWarning("Auth handlers not set or auth turned off");
            }

            return;
        }

        // Left with tokenLen 0 and steamID 0: the client treats exactly that combination as a
        // request to start authenticating.
        ClientBeginAuthMsg msg = new ClientBeginAuthMsg();
        msg.clientConnectionID = conn.connectionId;

        if (NetworkServer.active && unetMessageHandlerSet)
        {
            NetworkServer.SendToClient(conn.connectionId, MsgClientBeginSteamAuthentication, msg);
        }
    }

    private void BeginClientAuthentication(CSteamID remoteSteamID, byte[] token, uint tokenLen, int connectionID, string enteredPassword)
    {
        //already being authorised
        if (clientAuthData.Exists(cad => cad.steamUserID == remoteSteamID))
        {
            // A player already validated gets no reply at all.
            return;
        }
        bool authFail = false;

        //if we need a password, check it
        if (ProjectX.Networking.UNetManager.Instance.IsPasswordProtected())
        {
            if (string.IsNullOrEmpty(enteredPassword))
            {
                authFail = true;
            }
            else
            {
                string unencPW=string.Empty;
                // The stored password is decrypted with the XOR key and compared with the entered
                // text as given. If that fails, the entered value is decrypted too, so it is
                // accepted either as plain text or in the form Encrypt produces for +secpass.
                string decryptedPW = SELDELOR.Utils.SSTCryptographer.Decrypt(ProjectX.Networking.UNetManager.Instance.GetPassword(), ProjectX.Networking.UNetManager.Instance.XORKey, true);
                authFail = (!enteredPassword.Equals(decryptedPW));
                if(authFail)
                {
                    unencPW = SELDELOR.Utils.SSTCryptographer.Decrypt(enteredPassword, ProjectX.Networking.UNetManager.Instance.XORKey, true);
                    // A null result from decrypting the entered value counts as a failed match.
                    authFail = (unencPW == null || !unencPW.Equals(decryptedPW));
                }
            }

            if (debugOn && authFail)
            {
                Debug.LogFormat("Authentication failed on entered password");
            }
        }

        //if we have too many people trying to get into the server, kick em out
        bool thereIsRoom = !(clientAuthData.Count + pendingAuthData.Count >= ProjectX.Networking.UNetManager.Instance.GetMaxPlayers());
        if (debugOn && !thereIsRoom)
        {
            Debug.LogFormat("Authentication failed on no room for player: {0}/{1}", clientAuthData.Count + pendingAuthData.Count, ProjectX.Networking.UNetManager.Instance.GetMaxPlayers());
        }
        // Room counts pending and validated players together; with a limit of 8, five validated
        // plus three pending is 8, which is not below the limit, so the player is rejected.
        authFail = authFail || !thereIsRoom;

        //send back fail and stop here
        if (authFail)
        {
            ServerFailAuthMsg failMsg = new ServerFailAuthMsg();
            // The fail reply goes to the connection ID recorded for this message, and no Steam
            // session is begun.
            NetworkServer.SendToClient(connectionID, MsgSteamAuthServerFail, failMsg);
            return;
        }

        // A player already pending gets no new session and no reply; the earlier session's
        // validation callback will answer.
        if (!pendingAuthData.Exists(pad => pad.steamUserID == remoteSteamID))
        {
            // An OK result only means Steam accepted the ticket for checking; the verdict arrives
            // later in OnValidateAuthTicketResponse.
            EBeginAuthSessionResult result = SteamGameServer.BeginAuthSession(token, (int)tokenLen, remoteSteamID);
            if (debugOn)
            {
                Debug.LogFormat("SteamGameServer.BeginAuthSession result: {0}", result);
                Debug.LogFormat("BEGINCLIENTAUTH {0}\n{1}\n{2}", PrintByteArray(token), tokenLen, remoteSteamID);
            }

            if (result != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
            {
                ServerFailAuthMsg failMsg = new ServerFailAuthMsg();
                NetworkServer.SendToClient(connectionID, MsgSteamAuthServerFail, failMsg);
                return;
            }

            ClientAuthData cad = new ClientAuthData();
            cad.steamUserID = remoteSteamID;
            cad.clientConnectionID = connectionID;
            // Added only after BeginAuthSession succeeded, so every pending entry has an open
            // Steam session that EndAuthSession must close.
            pendingAuthData.Add(cad);
        }
    }

    private void OnClientAuthenticationCompleted(int clientDataIndex, bool isSuccess)
    {
        // clientDataIndex comes from FindIndex in OnValidateAuthTicketResponse and is used before
        // pendingAuthData changes.
        ClientAuthData cad = pendingAuthData[clientDataIndex];
        if (cad != null)
        {
            // On failure the Steam session is ended and the client told, but the entry stays in
            // pendingAuthData until RemoveAuthorisedPlayer finds its connection.
            if (!isSuccess)
            {
                SteamGameServer.EndAuthSession(cad.steamUserID);
                ServerFailAuthMsg failMsg = new ServerFailAuthMsg();
                NetworkServer.SendToClient(cad.clientConnectionID, MsgSteamAuthServerFail, failMsg);
            }
            else
            {
                ServerPassAuthMsg passMsg = new ServerPassAuthMsg();
                NetworkServer.SendToClient(cad.clientConnectionID, MsgSteamAuthServerPass, passMsg);
                // Adding to clientAuthData before RemoveAt keeps the player counted against the
                // limit throughout.
                clientAuthData.Add(cad);
                pendingAuthData.RemoveAt(clientDataIndex);
            }
        }
    }

    private void OnValidateAuthTicketResponse(ValidateAuthTicketResponse_t validateResponse)
    {
        if (debugOn)
        {
            Debug.Log("[" + ValidateAuthTicketResponse_t.k_iCallback + " - OnValidateAuthTicketResponse] - " + validateResponse.m_OwnerSteamID + " -- " + validateResponse.m_SteamID + " ----- " + validateResponse.m_eAuthSessionResponse);
        }

        // A cancelled ticket ends handling here with no reply and no list change.
        if (validateResponse.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled)
        {
            if (debugOn)
            {
                Debug.LogFormat("Auth Ticket cancelled for {0}", validateResponse.m_SteamID);
            }

            return;
        }

        bool authSuccess = (validateResponse.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK);
        if (authSuccess)
        {
            if (debugOn)
            {
                Debug.Log("AUTH SUCCEEDED! :)");
            }
        }
        else
        {
            if (debugOn)
            {
                Debug.Log("AUTH FAILED! :'(");
            }
        }

        // Responses for Steam IDs not in pendingAuthData, including later ones for players already
        // moved to clientAuthData, change nothing.
        int clientDataIndex = pendingAuthData.FindIndex(pad => pad.steamUserID == validateResponse.m_SteamID);
        if (clientDataIndex > -1)
        {
            OnClientAuthenticationCompleted(clientDataIndex, authSuccess);
        }
    }

    /// <summary>
    /// Only logs the result; sending the ticket does not wait for this callback.
    /// </summary>
    private void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback)
    {
        if (debugOn)
        {
            Debug.Log("[" + GetAuthSessionTicketResponse_t.k_iCallback + " - GetAuthSessionTicketResponse] - " +
                                            pCallback.m_hAuthTicket + " -- " + pCallback.m_eResult);
        }
    }

    private void DoCancelAuthTicket()
    {
        // Cancelling only a valid handle and resetting it afterwards makes repeated calls do
        // nothing.
        if (clientAuthTicket != HAuthTicket.Invalid)
        {
            if (debugOn)
            {
                Debug.LogFormat("DoCancelAuthTicket : {0}", clientAuthTicket.m_HAuthTicket);
            }
            SteamUser.CancelAuthTicket(clientAuthTicket);
            clientAuthTicket = HAuthTicket.Invalid;
        }
    }

    /// <summary>
    /// The first matching entry in each list has its Steam session ended and is removed, so the
    /// connection's player is cleared whether pending or validated.
    /// </summary>
    public void RemoveAuthorisedPlayer(int connectionId)
    {
        if (NetworkServer.active)
        {
            if (debugOn)
            {
                Debug.Log("RemoveAuthorisedPlayer");
            }
            int lostPlayerIndex = pendingAuthData.FindIndex(pad => pad.clientConnectionID == connectionId);
            if (lostPlayerIndex > -1)
            {
                if (debugOn)
                {
                    Debug.LogFormat("RemoveAuthorisedPlayer removed from pendingAuthData index {0}", lostPlayerIndex);
                }

                SteamGameServer.EndAuthSession(pendingAuthData[lostPlayerIndex].steamUserID);
                pendingAuthData.RemoveAt(lostPlayerIndex);
            }

            lostPlayerIndex = clientAuthData.FindIndex(cad => cad.clientConnectionID == connectionId);
            if (lostPlayerIndex > -1)
            {
                if (debugOn)
                {
                    Debug.LogFormat("RemoveAuthorisedPlayer removed from clientAuthData index {0}", lostPlayerIndex);
                }

                SteamGameServer.EndAuthSession(clientAuthData[lostPlayerIndex].steamUserID);
                clientAuthData.RemoveAt(lostPlayerIndex);
            }
        }
    }

    private void OnReceiveServerAuthResponse(bool successfulAuthorisation)
    {
        if (!successfulAuthorisation)
        {
            // A rejected client tears its own networking down; no retry is attempted here.
            ProjectX.Networking.UNetManager.Instance.ShutDownNetwork(true, false);
        }
        else
        {
            //make sure there is a match element for rich presence
            UpdateRichPresenceConnectionInfo();
        }
    }

    internal void UpdateRichPresenceConnectionInfo()
    {
        // networkAddress is used unless this process also runs an initialised Steam game server;
        // in that case the server's public IP from Steam, formatted through IPAddress, replaces
        // it.
        string serverAddress = ProjectX.Networking.UNetManager.Instance.networkAddress;
        if (SteamManager.Initialized && SteamManager.GameSteamServer != null && SteamManager.GameSteamServer.IsInitialised)
        {
            serverAddress = System.Net.IPAddress.Parse(SteamGameServer.GetPublicIP().ToString()).ToString();
        }

        // The string has the shape "+connect address:port +map sceneName". When a match password
        // is set, " +secpass" and the encrypted password are appended. Steam hands this connect
        // value to friends who join, arriving in OnGameRichPresenceJoinRequested.
        string connectString = string.Format("+connect {0}:{1} +map {2}", 
                                             serverAddress,
                                             ProjectX.Networking.UNetManager.Instance.networkPort,
                                             UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        string password = ProjectX.Networking.UNetManager.Instance.MatchPassword;
        if (!string.IsNullOrEmpty(password))
        {
            connectString += " +secpass " + SELDELOR.Utils.SSTCryptographer.Encrypt(password, ProjectX.Networking.UNetManager.Instance.XORKey, true);
        }

        if (debugOn)
        {
            Debug.LogFormat("UpdateRichPresenceConnectionInfo: connect - {0}", connectString);
        }

        SteamFriends.SetRichPresence("connect", connectString);
    }

    private void ClearRichPresenceConnectionInfo()
    {
        // Clears every rich presence key, not only connect.
        SteamFriends.ClearRichPresence();
    }

    private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t pCallback)
    {
        if (debugOn)
        {
            Debug.Log("[" + GameRichPresenceJoinRequested_t.k_iCallback + " - GameRichPresenceJoinRequested] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_rgchConnect);
        }
        //using rich presence to do our game connection
        SELDELOR.Utils.Singleton<SELDELOR.Utils.CommandLine>.Instance.SetParamsFromString(pCallback.m_rgchConnect);
        if (debugOn)
        {
            Debug.Log(SELDELOR.Utils.Singleton<SELDELOR.Utils.CommandLine>.Instance.ToString());
        }
        // The join attempt runs after the command line parameters hold the friend's connect
        // string.
        ProjectX.Networking.UNetManager.Instance.AttemptGameJoinOrChange(false);
    }

    private void OnGameServerChangeRequested(GameServerChangeRequested_t pCallback)
    {
        if (debugOn)
        { 
            Debug.Log("[" + GameServerChangeRequested_t.k_iCallback + " - GameServerChangeRequested] - " + pCallback.m_rgchServer + " -- password set: " + !string.IsNullOrEmpty(pCallback.m_rgchPassword));
        }
        // The server address and password from Steam become the connect and secpass parameters,
        // with the password encrypted as UpdateRichPresenceConnectionInfo does, before the join
        // attempt.
        SELDELOR.Utils.Singleton<SELDELOR.Utils.CommandLine>.Instance.SetParamValue("connect", pCallback.m_rgchServer);
        SELDELOR.Utils.Singleton<SELDELOR.Utils.CommandLine>.Instance.SetParamValue("secpass", SELDELOR.Utils.SSTCryptographer.Encrypt(pCallback.m_rgchPassword, ProjectX.Networking.UNetManager.Instance.XORKey, true));
        if (debugOn)
        {
            Debug.Log(SELDELOR.Utils.Singleton<SELDELOR.Utils.CommandLine>.Instance.ToString());
        }
        ProjectX.Networking.UNetManager.Instance.AttemptGameJoinOrChange(false);
    }

    private void ReactToChangeServerAttempt()
    {
        // Raises the SteamAttemptedToChangeServerMidGame event through the Opsive event handler.
        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.SteamAttemptedToChangeServerMidGame));
    }

    #region network messages

    private void OnClientBeginSteamAuthentication(NetworkMessage msg)
    {
        if (debugOn)
        {
            Debug.LogFormat("OnClientBeginSteamAuthentication on {0}", NetworkServer.active);
        }
        ClientBeginAuthMsg ready = msg.ReadMessage<ClientBeginAuthMsg>();
        // On the server, a message with a ticket or Steam ID is a client reply, so its connection
        // ID is replaced with the connection it actually arrived on. The empty request a client
        // receives keeps the ID the server put in it.
        if (NetworkServer.active && msg.conn != null && (ready.tokenLen != 0 || ready.steamID != 0))
        {
            ready.clientConnectionID = msg.conn.connectionId;
        }
        ClientBeginSteamAuthentication(ready);
    }

    private void ClientBeginSteamAuthentication(ClientBeginAuthMsg beginMsg)
    {
        //client side
        if (beginMsg.tokenLen == 0 && beginMsg.steamID == 0)
        {
            if (debugOn)
            {
                Debug.LogFormat("LOCAL OnClientBeginSteamAuthentication sending to server");
            }
            // Both fields zero marks the server's request, which the client answers by sending its
            // own ticket.
            SendAuthClientBegin(beginMsg);
        }
        else
        {
            if (debugOn)
            {
                Debug.LogFormat(" OnClientBeginSteamAuthentication rx'd on server to do something with");
            }

            //server side
            CSteamID uid = new CSteamID(beginMsg.steamID);
            // The ticket is only checked while the Steam game server is connected; otherwise the
            // message is dropped and the client gets no reply.
            if (SteamManager.GameSteamServer.Connected)
            {
                BeginClientAuthentication(uid, beginMsg.token, beginMsg.tokenLen, beginMsg.clientConnectionID, beginMsg.enteredPassword);
            }
        }
    }

    private void OnServerAuthticationFail(NetworkMessage msg)
    {
        if (debugOn)
        {
            Debug.LogFormat("LOCAL AuthServerFail on {0}", NetworkServer.active);
        }
        // The message body is empty; reading it only confirms it arrived before the client reacts.
        ServerFailAuthMsg svrResponseMsg = msg.ReadMessage<ServerFailAuthMsg>();
        if (svrResponseMsg != null)
        {
            OnReceiveServerAuthResponse(false);
        }
    }

    private void OnServerAuthenticationPass(NetworkMessage msg)
    {
        if (debugOn)
        {
            Debug.LogFormat("LOCAL AuthServerPass on {0}", NetworkServer.active);
        }
        ServerPassAuthMsg svrResponseMsg = msg.ReadMessage<ServerPassAuthMsg>();
        if (svrResponseMsg != null)
        {
            OnReceiveServerAuthResponse(true);
        }
    }
    #endregion
}
