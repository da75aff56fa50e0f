/*
 * Registers the game with Steam's game-server service and keeps its listing current.
 * InitialiseInternetServer starts the server on ports around the UNet network port and logs on
 * anonymously; from then on, Update pumps GameServer callbacks every frame. When Steam reports a
 * connection, the server is marked connected, a server lobby is created or linked, all details are
 * pushed, and the game is advertised through the Steam user. While connected, Update resends
 * everything whenever ServerDataNeedsUpdating is set and refreshes client details every 2.5
 * seconds. ShutdownInternetServer, also run on destroy, reverses the setup and leaves the server
 * lobby.
 */
using UnityEngine;
using System;
using System.Text;
using ProjectX.Networking;
using Steamworks;
using SteamLobby = SELDELOR.SteamLobby;

public class XSteamServer : MonoBehaviour
{
	/// <summary>
	/// Rule key under which the server lobby's Steam ID is published.
	/// </summary>
	public const string SERVER_LOBBY_STRING = "server_lobby";
	public static bool debugOn = false;
	/// <summary>
	/// Seconds between client-detail refreshes, compared against Time.time in Update.
	/// </summary>
	private const double TIME_BETWEEN_USER_UPDATES = 2.5;

	protected Callback<SteamServersConnected_t> m_CallbackSteamServersConnected;
	protected Callback<SteamServerConnectFailure_t> m_CallbackSteamServersConnectFailure;
	protected Callback<SteamServersDisconnected_t> m_CallbackSteamServersDisconnected;
	protected Callback<GSPolicyResponse_t> m_CallbackPolicyResponse;

	/// <summary>
	/// Static so other code can request a full listing refresh without a reference to this
	/// component; UpdateAllServerDetails clears it.
	/// </summary>
	private static bool serverDataNeedsUpdating;

	public string productModDir = "Murderous Pursuits";
	public string productName = "Murderous Pursuits";
	public string productDesc = "Murderous Pursuits - kill-or-be-killed Victorian stealth-em-up.";
	/// <summary>
	/// Reused on every rebuild of the tags and description, so no new builders are allocated.
	/// </summary>
	private StringBuilder tagBuilder = new StringBuilder(128);
	private StringBuilder descBuilder = new StringBuilder(128);

	private bool initialised;
	private bool connected;
	private string version;
	private double lastUpdateTime;

	public XSteamServer() : base() {}

	#region Properties
	public bool IsInitialised
	{
		get
		{
			return initialised;
		}
	}

	public bool Connected
	{
		get
		{
			return connected;
		}
	}

	public static bool ServerDataNeedsUpdating
	{
		get
		{
			return serverDataNeedsUpdating;
		}
		set
		{
			serverDataNeedsUpdating = value;
		}
	}

	#endregion

	#region MonoBehaviour Methods

	void Awake()
	{
		// Kept across scene loads so the Steam server session and its callbacks survive level
		// changes.
		DontDestroyOnLoad(this.gameObject);

		initialised = false;
		connected = false;
        version = SELDELOR.Utils.Singleton<BrareBex.Utils.VersionNumber>.Instance.Version;

		// These game-server callbacks only fire while GameServer.RunCallbacks is pumped, which
		// Update does once initialised.
		m_CallbackSteamServersConnected = Callback<SteamServersConnected_t>.CreateGameServer(OnSteamServersConnected);
		m_CallbackSteamServersConnectFailure = Callback<SteamServerConnectFailure_t>.CreateGameServer(OnSteamServersConnectFailure);
		m_CallbackSteamServersDisconnected = Callback<SteamServersDisconnected_t>.CreateGameServer(OnSteamServersDisconnected);
		m_CallbackPolicyResponse = Callback<GSPolicyResponse_t>.CreateGameServer(OnPolicyResponse);
	}

	void Update()
	{
		if (!initialised)
		{
			return;
		}

		GameServer.RunCallbacks();

		if(connected)
		{
			if (ServerDataNeedsUpdating)
			{
				// Resetting the timer here also restarts the 2.5 s interval, because
				// UpdateAllServerDetails already refreshes client details; the check below then
				// stays false this frame.
				lastUpdateTime = Time.time;
				UpdateAllServerDetails();
			}

			// Example: with the last update at 10.0 s, the next refresh happens on the first frame
			// after 12.5 s.
			if ((lastUpdateTime + TIME_BETWEEN_USER_UPDATES) < Time.time)
			{
				lastUpdateTime = Time.time;
				UpdateClientDetails();
			}
		}
	}

	void OnDestroy()
	{
		ShutdownInternetServer();
	}

	#endregion

	#region Public Methods

	public bool InitialiseInternetServer()
	{
		// A repeat call reports success without contacting Steam again.
		if (initialised)
		{
			if (debugOn) Debug.LogWarning("Already initialised! No server sent to steam...");
			return true;
		}

		// Initialise the game server
		EServerMode eMode = EServerMode.eServerModeAuthenticationAndSecure;
		// The cast keeps the low 16 bits. A port of 7777 passes 7776, 7777 and 7778 to Init, while
		// a port of 0 makes port - 1 wrap to 65535.
		ushort port = (ushort)ProjectX.Networking.UNetManager.Instance.networkPort;

		if (!GameServer.Init(0, (ushort)(port - 1), port, (ushort)(port + 1), eMode, version))
		{
			if (debugOn) Debug.LogErrorFormat("Steam GameServer.Init failed!! - Port: {0}, eMode: {1}, Version: {2}", port, eMode.ToString(), version);
			return false;
		}

		// Both Init calls must succeed before any settings are sent; if either fails, the method
		// returns false and initialised stays false.
		if (!SteamGameServer.InitGameServer(0, port, (ushort)(port + 1), Constants.k_unServerFlagActive | Constants.k_unServerFlagSecure, new AppId_t(638070), version))
		{
			if (debugOn) Debug.LogErrorFormat("Steam SteamGameServer.InitGameServer failed!! - Port: {0}, Version: {1}", port, version);
			return false;
		}

		SteamGameServer.SetModDir(productModDir);
		SteamGameServer.SetProduct(productName);
		// Runs while initialised and connected are still false, so its guard returns at once; the
		// tags are actually sent later by UpdateAllServerDetails.
		UpdateGameTagsAndDescription();
		SteamGameServer.SetDedicatedServer(UNetManager.Instance.IsDedicatedServer);

		// Initialize SteamGameServer interfaces.
		SteamGameServer.LogOnAnonymous();
		SteamGameServer.EnableHeartbeats(true);

		// Connection is not known yet; connected becomes true only when the SteamServersConnected
		// callback arrives.
		initialised = true;
		return true;
	}

	internal void ServerLobbyCreated()
	{
		// Publishes the lobby ID as a server rule and writes this server's public IP, port and
		// Steam ID into the lobby. With no lobby, the rule is set to empty, and before
		// initialisation nothing happens.
		if (initialised)
		{
			var serverLobby = SteamLobby.SteamLobbyManager.Instance.ServerLobby;
			if (serverLobby != null)
			{
				SteamGameServer.SetKeyValue(SERVER_LOBBY_STRING, SteamLobby.SteamLobbyManager.Instance.ServerLobby.LobbyID.m_SteamID.ToString());

				if (debugOn) Debug.Log("Steam GameServer ServerLobby set!!");

				// Update sever data in lobby
				ushort serverPort = 0;
				// A zero or negative network port is sent as 0 instead of being cast.
				if (UNetManager.Instance.networkPort > 0)
				{
					serverPort = (ushort) UNetManager.Instance.networkPort;
				}
				
				SteamLobby.SteamLobbyManager.Instance.UpdateGameData(serverLobby, SteamGameServer.GetPublicIP(), serverPort, SteamGameServer.GetSteamID());
			}
			else
			{
				SteamGameServer.SetKeyValue(SERVER_LOBBY_STRING, String.Empty);

				if (debugOn) Debug.Log("Steam GameServer ServerLobby failed!");
			}
		}
	}

	/// <summary>
	/// Shuts down the game server connection
	/// </summary>
	public void ShutdownInternetServer()
	{
		if (initialised)
		{
			// Setup is undone in reverse order: heartbeats off, log off, then the game server is
			// shut down.
			SteamGameServer.EnableHeartbeats(false);
			SteamGameServer.LogOff();
			GameServer.Shutdown();

			initialised = false;
			connected = false;

			if(SteamLobby.SteamLobbyManager.Instance.ServerLobby != null)
				SteamLobby.SteamLobbyManager.Instance.LeaveLobby(SteamLobby.SteamLobbyManager.Instance.ServerLobby);
		}
	}

	private void UpdateAllServerDetails()
	{
		if (!initialised)
		{
			return;
		}

		if (debugOn) Debug.Log("Updating all the server details: " + UNetManager.Instance.GetServerName());

		// Update server data
		ServerDataNeedsUpdating = false;
		SteamGameServer.SetMaxPlayerCount(UNetManager.Instance.GetMaxPlayers());
		SteamGameServer.SetPasswordProtected(UNetManager.Instance.IsPasswordProtected());
		SteamGameServer.SetServerName(UNetManager.Instance.GetServerName());

		UpdateBotCount();
		UpdateMapName();

		UpdateGameTagsAndDescription();

		UpdateClientDetails();
	}

	public void UpdateBotCount()
	{
		if (!initialised || !connected)
		{
			return;
		}
		// Steam is told 1 for any number of bots and 0 for none, never the real count.
		if (SELDELOR.Utils.Singleton<ProjectX.Player.PlayerManager>.Instance.BotCount > 0)
		{
			SteamGameServer.SetBotPlayerCount(1);
		}
		else
		{
			SteamGameServer.SetBotPlayerCount(0);
		}
	}

	public void UpdateMapName()
	{
		if (!initialised || !connected)
		{
			return;
		}
		SteamGameServer.SetMapName(UNetManager.Instance.onlineScene);
	}

	public void UpdateGameTagsAndDescription()
	{
		if (!initialised || !connected)
		{
			return;
		}

		// Setting Length to 0 empties the reused builder. The tags are comma-separated in a fixed
		// order: mode, dedicated or listen, version, sname=filter, in_game or lobby, average
		// rating, and the password only when one is set.
		tagBuilder.Length = 0;
		tagBuilder.Append(ProjectX.Networking.UNetManager.Instance.GetGameMode());
		tagBuilder.Append(',');
		tagBuilder.Append(ProjectX.Networking.UNetManager.Instance.IsDedicatedServer ? "dedicated" : "listen");
		tagBuilder.Append(',');
		tagBuilder.Append(version);
		tagBuilder.Append(',');
		tagBuilder.Append(string.Format("sname={0}", UNetManager.Instance.NameFilter));
		tagBuilder.Append(",");
		tagBuilder.Append(ProjectX.Networking.UNetManager.Instance.InGame() ? "in_game" : "lobby");
        tagBuilder.Append(',');
        tagBuilder.Append(UNetManager.Instance.AverageServerRating);
        if (ProjectX.Networking.UNetManager.Instance.IsPasswordProtected())
		{
			tagBuilder.Append(',');
			tagBuilder.Append(ProjectX.Networking.UNetManager.Instance.GetPassword());
		}

        SteamGameServer.SetGameTags(tagBuilder.ToString());

		descBuilder.Length = 0;
		// Example: a listen server at version V describes itself as (Listen)(Version: V).
		descBuilder.Append(ProjectX.Networking.UNetManager.Instance.IsDedicatedServer ? "(Dedicated)" : "(Listen)");
		descBuilder.Append("(Version: ");
		descBuilder.Append(version);
		descBuilder.Append(")");

        SteamGameServer.SetGameDescription(descBuilder.ToString());
	}

	public void UpdateClientDetails()
	{
		// Per-client data is left to GameAuthentication; skipped until connected, or while
		// GameAuthentication is null.
		if (!initialised || !connected || SteamManager.GameAuthentication == null)
		{
			return;
		}

		SteamManager.GameAuthentication.UpdateAllClientDetails();
	}

	#endregion
	
	#region Private Methods

	private void OnSteamServersConnected(SteamServersConnected_t pLogonSuccess)
	{
		if (debugOn)
			Debug.Log("Murderous Pursuits connected to Steam successfully [Version " + version + "]");

		// Set before the calls below, because UpdateAllServerDetails and its helpers return early
		// unless connected is true.
		connected = true;

		// With no server lobby, one is requested with size 8; otherwise the existing lobby is
		// linked at once through ServerLobbyCreated.
		if (SteamLobby.SteamLobbyManager.Instance.ServerLobby == null)
		{
			SteamLobby.SteamLobbyManager.Instance.CreateLobby(SteamLobby.SteamLobbyManager.LobbyTypes.ServerLobby, 8);
		}
		else
		{
			ServerLobbyCreated();
		}

		UpdateAllServerDetails();

		if (SteamManager.Initialized)
		{
			SteamManager.GameAuthentication.UpdateRichPresenceConnectionInfo();
		}

		// When a UNet client is active in this process, its connection starts Steam authentication
		// with this server.
		if (UnityEngine.Networking.NetworkClient.active)
		{
			SteamManager.GameAuthentication.SendAuthServerBegin(UNetManager.Instance.client.connection);
		}

		if (SteamManager.Initialized)
        {
            // Advertises the port one above the network port, the same port+1 passed as the query
            // port at init.
            ushort port = (ushort)(UNetManager.Instance.networkPort + 1);

            SteamUser.AdvertiseGame(SteamGameServer.GetSteamID(), SteamGameServer.GetPublicIP(), port);
        }
	}

	private void OnSteamServersConnectFailure(SteamServerConnectFailure_t pConnectFailure)
	{
		// Only the flag changes and initialised stays true, so Update keeps pumping callbacks and
		// a later connect callback can set connected again.
		connected = false;

		if (debugOn)
			Debug.Log("Murderous Pursuits failed to connect to Steam");
	}

	private void OnSteamServersDisconnected(SteamServersDisconnected_t pLoggedOff)
	{
		// As with a failed connect, initialised stays true, so callbacks keep being pumped after a
		// logoff.
		connected = false;

		if (debugOn)
			Debug.Log("Murderous Pursuits got logged out of Steam");
	}

	/// <summary>
	/// Only logs whether Steam reports the server as VAC secure, plus its Steam ID; nothing else
	/// reads the result.
	/// </summary>
	private void OnPolicyResponse(GSPolicyResponse_t pPolicyResponse)
	{
		// Check if VAC secure
		if (SteamGameServer.BSecure())
		{
			if (debugOn)
				Debug.Log("Murderous Pursuits is VAC Secure!");
		}
		else
		{
			if (debugOn)
				Debug.Log("Murderous Pursuits is not VAC Secure!");
		}
		if (debugOn)
			Debug.Log("Game server SteamID:" + SteamGameServer.GetSteamID().ToString());
	}

	#endregion
}
