/*
 * Wraps the Steam internet server browser: one object runs at most one matchmaking query at a
 * time, either a filtered browse or a lookup of one address, and Steam delivers results through
 * three callbacks bound in the constructor. Each matching server is added to the shared list. In
 * single-server mode the first matching server, a failed response or the end of the refresh
 * reports success or failure through the game's event system. Starting a server or a client
 * cancels any open query.
 */
using System.Collections.Generic;

using UnityEngine;
using Steamworks;
using ProjectX;
using Matchmaking = ProjectX.Matchmaking;
using EventSystem = ProjectX.EventSystem;
using Opsive.ThirdPersonController;

public class SteamServerList
{
	// our callbacks
	ISteamMatchmakingServerListResponse steamMMServerListResponse;

	/// <summary>
	/// Handle of the current query, or Invalid when none is open; every cancel or release path
	/// checks it first.
	/// </summary>
	HServerListRequest serverListRequest;

	/// <summary>
	/// Counts servers accepted since the last request began; only logged.
	/// </summary>
	int numServers;
	bool isRequestingServers;
	List<gameserveritem_t> serverList;

	/// <summary>
	/// Set only by RequestServerDetails. Each callback that reports a result clears it first, so
	/// one lookup produces exactly one success or failure event.
	/// </summary>
	bool singleServerRequest;
	string singleServerRequestIP = string.Empty;
	ushort singleServerRequestPort;

	public static bool debugOn = false;

	public SteamServerList()
	{
		// Response object that routes Steam's per-server, failure and refresh-complete callbacks
		// to the methods below.
		steamMMServerListResponse = new ISteamMatchmakingServerListResponse(ServerResponded, ServerFailedToRespond, RefreshComplete);
		numServers = 0;
		isRequestingServers = false;
		serverListRequest = HServerListRequest.Invalid;
		serverList = new List<gameserveritem_t>();

		// Moving into a session as host or client cancels any browse still running.
		EventHandler.RegisterEvent<ServerType>(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartServer), StartServer);
		EventHandler.RegisterEvent<ServerType>(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartClient), StartClient);
	}

	public bool IsRequestingServers
	{
		get { return isRequestingServers; }
	}

	public List<gameserveritem_t> ServerList
	{
		get { return serverList; }
	}

	/// <summary>
	/// Cancels any open query and removes the event handlers added in the constructor.
	/// </summary>
	~SteamServerList()
	{
		ClearRequest();
		steamMMServerListResponse = null;

		EventHandler.UnregisterEvent<ServerType>(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartServer), StartServer);
		EventHandler.UnregisterEvent<ServerType>(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartClient), StartClient);
	}

	void ClearRequest()
	{
		if (debugOn) Debug.LogFormat("SteamServerList::ClearRequest");
		if (serverListRequest != HServerListRequest.Invalid)
		{
			SteamMatchmakingServers.CancelQuery(serverListRequest);
			ReleaseRequest();
			// The busy flag is reset only when a query was actually open.
			isRequestingServers = false;
		}
	}

	void ReleaseRequest()
	{
		if (debugOn) Debug.LogFormat("SteamServerList::ReleaseRequest");
		if (serverListRequest != HServerListRequest.Invalid)
		{
			SteamMatchmakingServers.ReleaseRequest(serverListRequest);
			// Marking the handle Invalid makes a second release or cancel do nothing.
			serverListRequest = HServerListRequest.Invalid;
		}
	}

	void StartServer(ServerType hostServerType)
	{
		ClearRequest();
	}

	void StartClient(ServerType clientServerType)
	{
		ClearRequest();
	}

	#region Server List Response

	public void ServerResponded(HServerListRequest serverReq, int serverid)
	{
		if (debugOn) Debug.LogFormat("SteamServerList::ServerResponded - Server ID: {0}, Server Request: {1}", serverid, serverReq.ToString());
		// Servers whose app id differs from ours are ignored.
		gameserveritem_t server = SteamMatchmakingServers.GetServerDetails(serverReq, serverid);
		if (server != null)
		{
			AppId_t appId = SteamUtils.GetAppID();
			if (debugOn) Debug.LogFormat("app id {0} server id {1}", appId, server.m_nAppID);
			if (server.m_nAppID == appId.m_AppId)
			{
				if (debugOn) Debug.LogFormat("name {0}, desc {1}, conn addr: {2}, query addr: {3}, map: {4}, tags: {5}", 
					server.GetServerName(), server.GetGameDescription(),
					server.m_NetAdr.GetConnectionAddressString(), server.m_NetAdr.GetQueryAddressString(),
					server.GetMap(), server.GetGameTags());

				serverList.Add(server);
				++numServers;

				if (singleServerRequest)
				{
					// Cleared before any event fires, so a later failure or RefreshComplete
					// callback for this query reports nothing more.
					singleServerRequest = false;
					
					string connectionAddress = server.m_NetAdr.GetConnectionAddressString();
					// The requested IP and port joined with a colon, matched as a string against
					// Steam's connection address.
					string serverAddress = string.Format("{0}:{1}", singleServerRequestIP, singleServerRequestPort);

					Matchmaking.SteamServerDetails steamServerDetails = new Matchmaking.SteamServerDetails();
					steamServerDetails.Setup(connectionAddress, server, ServerType.Listen);
					if (connectionAddress.Equals(serverAddress))
					{
						// making sure the server is running same version as us
						string tags = server.GetGameTags();
						// The third comma-separated tag, when present, is shown as the remote
						// version in the failure text; otherwise "?" is shown.
						string[] tokens = tags.Split(',');
						string remoteVersion = "?";
						if (tokens.Length > 2)
						{
							remoteVersion = tokens[2];
						}
						// The version check is a substring test on the whole tag string, not an
						// exact match against one tag.
						if (tags.Contains(BrareBex.Utils.VersionNumber.Instance.Version.ToString()))
						{
							EventHandler.ExecuteEvent<Matchmaking.ServerDetails>(EventSystem.Events.GetEventIDString(EventSystem.EventID.SteamServerRequestSuccess), steamServerDetails);
						}
						else
						{
							EventHandler.ExecuteEvent<string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.SteamServerRequestFailed), string.Format("Server Has Different Version, Remote Version: {0}, Local Version: {1}", remoteVersion, BrareBex.Utils.VersionNumber.Instance.Version.ToString()));
						}
					}
					else
					{
						EventHandler.ExecuteEvent<string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.SteamServerRequestFailed), string.Format("Server Info Non Matching, Remote Server Address: {0}", connectionAddress));
					}
				}
			}
		}
	}

	public void ServerFailedToRespond(HServerListRequest serverReq, int serverid)
	{
		if (debugOn) Debug.LogFormat("SteamServerList::ServerFailedToRespond - Server ID: {0}, Server Request: {1}", serverid, serverReq.ToString());

		// A lookup with no usable response ends here with a failure event.
		if (singleServerRequest)
		{
			singleServerRequest = false;
			EventHandler.ExecuteEvent<string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.SteamServerRequestFailed), string.Format("Server Failed To Respond"));
		}
	}

	public void RefreshComplete(HServerListRequest serverReq, EMatchMakingServerResponse response)
	{
		// Until this runs or the query is cleared, both request methods refuse to start a new query.
		isRequestingServers = false;

		if (debugOn) Debug.LogFormat("SteamServerList::RefreshComplete - Num Servers: {0}, Response: {1}, Server Request: {2}", numServers, response.ToString(), serverReq.ToString());

		// If the refresh ends and no matching server has cleared the flag, the lookup reports
		// "Server not found".
		if (singleServerRequest)
		{
			singleServerRequest = false;
			EventHandler.ExecuteEvent<string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.SteamServerRequestFailed), string.Format("Server not found"));
		}
	}

	#endregion

	#region Request Servers

	public void RefreshInternetServers(ServerType serverType, string serverName = "", string serverPassword = "")
	{
		// Without an initialized Steam client no query can be made, so the call does nothing.
		if (!SteamManager.Initialized)
		{
			return;
		}

		// A running query is never replaced. Callers must wait for RefreshComplete or a cancel.
		if (isRequestingServers)
		{
			return;
		}

		// Frees the handle of a finished earlier query before a new one is stored.
		ReleaseRequest();

		// A browse must not trigger the single-server success or failure events.
		singleServerRequest = false;

		isRequestingServers = true;
		numServers = 0;
		serverList.Clear();

		// make our filter list
		int maxNumFilters = 5;
		int numFilters = 0;

		// Only the first numFilters entries are passed to Steam.
		MatchMakingKeyValuePair_t[] roomFilters = new MatchMakingKeyValuePair_t[maxNumFilters];

		// filter by game directory--never return a different game than ours
		roomFilters[numFilters].m_szKey = "gamedir";
		roomFilters[numFilters].m_szValue = "Murderous Pursuits";
		numFilters++;

		// Private rooms
		roomFilters[numFilters].m_szKey = "secure";
		// A non-empty password asks for secure servers ("1"); otherwise it asks for non-secure
		// ones ("0").
		if (!string.IsNullOrEmpty(serverPassword))
			roomFilters[numFilters].m_szValue = "1";
		else
			roomFilters[numFilters].m_szValue = "0";
		numFilters++;

		// Every listed tag must be present. For example, version V, Dedicated and name "Foo" give
		// "V,dedicated,sname=Foo". Other server types add no type tag.
		roomFilters[numFilters].m_szKey = "gametagsand";
		roomFilters[numFilters].m_szValue = BrareBex.Utils.VersionNumber.Instance.Version;
		if (serverType == ServerType.Dedicated)
		{
			roomFilters[numFilters].m_szValue += ",dedicated";
		}
		else if (serverType == ServerType.Listen)
		{
			roomFilters[numFilters].m_szValue += ",listen";
		}
		if (!string.IsNullOrEmpty(serverName))
		{
			roomFilters[numFilters].m_szValue += string.Format(",sname={0}", serverName);
		}
		numFilters++;

		if (debugOn)
		{
			Debug.LogFormat("Refreshing Internet Servers - Num Filters: {0}", numFilters);
			Debug.Log("Refreshing Internet Servers - Filters:");
			for (int idx = 0; idx < numFilters; ++idx)
			{
				Debug.LogFormat(" [{0}] - Key: {1}, Value: {2}", idx, roomFilters[idx].m_szKey, roomFilters[idx].m_szValue);
			}
		}

		// Results arrive later through the response callbacks.
		serverListRequest = SteamMatchmakingServers.RequestInternetServerList(SteamUtils.GetAppID(), roomFilters, (uint)numFilters, steamMMServerListResponse);
	}

	public bool RequestServerDetails(string serverIP, ushort serverPort, string serverName = "")
	{
		// Returns false when another query is still running, so the caller knows no lookup
		// started.
		if (isRequestingServers)
		{
			return false;
		}

		ReleaseRequest();

		if (debugOn) Debug.LogFormat("Requesting details for server - IP: {0}, Port: {1}", serverIP, serverPort);

		// These values are kept so ServerResponded can compare the returned address with the
		// requested one.
		singleServerRequest = true;
		singleServerRequestIP = serverIP;
		singleServerRequestPort = serverPort;

		isRequestingServers = true;
		numServers = 0;
		serverList.Clear();

		// make our filter list
		int maxNumFilters = 4;
		int numFilters = 0;

		MatchMakingKeyValuePair_t[] roomFilters = new MatchMakingKeyValuePair_t[maxNumFilters];

		// filter by game directory--never return a different game than ours
		roomFilters[numFilters].m_szKey = "gamedir";
		roomFilters[numFilters].m_szValue = "Murderous Pursuits";
		++numFilters;

		// specific server
		roomFilters[numFilters].m_szKey = "gameaddr";
		roomFilters[numFilters].m_szValue = string.Format("{0}:{1}", serverIP, serverPort);
		++numFilters;

		roomFilters[numFilters].m_szKey = "gametagsand";
		roomFilters[numFilters].m_szValue = BrareBex.Utils.VersionNumber.Instance.Version;
		++numFilters;

		// Unlike RefreshInternetServers, this does not check whether Steam is initialized before
		// querying.
		serverListRequest = SteamMatchmakingServers.RequestInternetServerList(SteamUtils.GetAppID(), roomFilters, (uint)numFilters, steamMMServerListResponse);

		// True means the query was sent. The outcome comes later as a SteamServerRequestSuccess or
		// SteamServerRequestFailed event.
		return true;
	}

	#endregion
}
