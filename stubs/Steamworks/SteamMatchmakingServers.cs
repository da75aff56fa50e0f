// Stand-in for the Steamworks API's server browser (SteamMatchmakingServers, gameserveritem_t and the response objects): it sees the game server of this process.
using System;
using System.Collections.Generic;
using System.Net;

namespace Steamworks
{
	public struct MatchMakingKeyValuePair_t
	{
		public string m_szKey;
		public string m_szValue;
	}

	/// <summary>A server address; the IP is a host-order number (a.b.c.d = a&lt;&lt;24 | b&lt;&lt;16 | c&lt;&lt;8 | d).</summary>
	public struct servernetadr_t
	{
		public ushort m_usConnectionPort;
		public ushort m_usQueryPort;
		public uint m_unIP;

		public void Init(uint ip, ushort usQueryPort, ushort usConnectionPort)
		{
			m_unIP = ip;
			m_usQueryPort = usQueryPort;
			m_usConnectionPort = usConnectionPort;
		}

		public ushort GetQueryPort() => m_usQueryPort;
		public ushort GetConnectionPort() => m_usConnectionPort;
		public uint GetIP() => m_unIP;
		public string GetConnectionAddressString() => ToString(m_unIP, m_usConnectionPort);
		public string GetQueryAddressString() => ToString(m_unIP, m_usQueryPort);

		public static string ToString(uint unIP, ushort usPort)
		{
			return string.Format("{0}.{1}.{2}.{3}:{4}", (unIP >> 24) & 0xFF, (unIP >> 16) & 0xFF, (unIP >> 8) & 0xFF, unIP & 0xFF, usPort);
		}

		public override bool Equals(object other) => other is servernetadr_t o && o.m_unIP == m_unIP && o.m_usQueryPort == m_usQueryPort && o.m_usConnectionPort == m_usConnectionPort;
		public override int GetHashCode() => m_unIP.GetHashCode() + m_usQueryPort.GetHashCode() + m_usConnectionPort.GetHashCode();
	}

	/// <summary>What the server browser knows of one server.</summary>
	public class gameserveritem_t
	{
		public servernetadr_t m_NetAdr;
		public int m_nPing;
		private string m_szGameDir = string.Empty;
		private string m_szMap = string.Empty;
		private string m_szGameDescription = string.Empty;
		public uint m_nAppID;
		public int m_nPlayers;
		public int m_nMaxPlayers;
		public bool m_bPassword;
		public bool m_bSecure;
		private string m_szServerName = string.Empty;
		private string m_szGameTags = string.Empty;
		public CSteamID m_steamID;
		internal bool Dedicated;

		public string GetGameDir() => m_szGameDir;
		public void SetGameDir(string dir) { m_szGameDir = dir ?? string.Empty; }
		public string GetMap() => m_szMap;
		public void SetMap(string map) { m_szMap = map ?? string.Empty; }
		public string GetGameDescription() => m_szGameDescription;
		public void SetGameDescription(string desc) { m_szGameDescription = desc ?? string.Empty; }
		public string GetServerName() => m_szServerName.Length == 0 ? m_NetAdr.GetConnectionAddressString() : m_szServerName;
		public void SetServerName(string name) { m_szServerName = name ?? string.Empty; }
		public string GetGameTags() => m_szGameTags;
		public void SetGameTags(string tags) { m_szGameTags = tags ?? string.Empty; }
	}

	public class ISteamMatchmakingServerListResponse
	{
		public delegate void ServerResponded(HServerListRequest hRequest, int iServer);
		public delegate void ServerFailedToRespond(HServerListRequest hRequest, int iServer);
		public delegate void RefreshComplete(HServerListRequest hRequest, EMatchMakingServerResponse response);

		private readonly ServerResponded m_ServerResponded;
		private readonly RefreshComplete m_RefreshComplete;

		public ISteamMatchmakingServerListResponse(ServerResponded onServerResponded, ServerFailedToRespond onServerFailedToRespond, RefreshComplete onRefreshComplete)
		{
			if (onServerResponded == null || onServerFailedToRespond == null || onRefreshComplete == null) throw new ArgumentNullException();
			// The failed-to-respond callback is not stored and is never called here. Steam calls
			// it for each listed server that does not answer.
			m_ServerResponded = onServerResponded;
			m_RefreshComplete = onRefreshComplete;
		}

		internal void OnServerResponded(HServerListRequest hRequest, int iServer) => m_ServerResponded(hRequest, iServer);
		internal void OnRefreshComplete(HServerListRequest hRequest, EMatchMakingServerResponse response) => m_RefreshComplete(hRequest, response);
	}

	public class ISteamMatchmakingRulesResponse
	{
		public delegate void RulesResponded(string pchRule, string pchValue);
		public delegate void RulesFailedToRespond();
		public delegate void RulesRefreshComplete();

		private readonly RulesResponded m_RulesResponded;
		private readonly RulesFailedToRespond m_RulesFailedToRespond;
		private readonly RulesRefreshComplete m_RulesRefreshComplete;

		public ISteamMatchmakingRulesResponse(RulesResponded onRulesResponded, RulesFailedToRespond onRulesFailedToRespond, RulesRefreshComplete onRulesRefreshComplete)
		{
			if (onRulesResponded == null || onRulesFailedToRespond == null || onRulesRefreshComplete == null) throw new ArgumentNullException();
			m_RulesResponded = onRulesResponded;
			m_RulesFailedToRespond = onRulesFailedToRespond;
			m_RulesRefreshComplete = onRulesRefreshComplete;
		}

		internal void OnRulesResponded(string rule, string value) => m_RulesResponded(rule, value);
		internal void OnRulesFailedToRespond() => m_RulesFailedToRespond();
		internal void OnRulesRefreshComplete() => m_RulesRefreshComplete();
	}

	/// <summary>
	/// Server lists and single-server queries. Answers arrive through the response objects when
	/// SteamAPI.RunCallbacks runs; the only server that can answer is the game server of this process.
	/// </summary>
	public static class SteamMatchmakingServers
	{
		private enum ListKind { Internet, LAN, Friends, Favorites, History, Spectator }

		private sealed class ListRequest
		{
			public ListKind Kind;
			public AppId_t App;
			public MatchMakingKeyValuePair_t[] Filters;
			public ISteamMatchmakingServerListResponse Response;
			public List<gameserveritem_t> Servers = new List<gameserveritem_t>();
			public bool Refreshing;
			public int Generation;
		}

		private static readonly Dictionary<long, ListRequest> lists = new Dictionary<long, ListRequest>();
		private static readonly HashSet<int> liveQueries = new HashSet<int>();
		private static long nextList = 1;
		private static int nextQuery = 1;

		public static HServerListRequest RequestInternetServerList(AppId_t iApp, MatchMakingKeyValuePair_t[] ppchFilters, uint nFilters, ISteamMatchmakingServerListResponse pRequestServersResponse)
			=> StartList(ListKind.Internet, iApp, ppchFilters, nFilters, pRequestServersResponse);






		private static HServerListRequest StartList(ListKind kind, AppId_t app, MatchMakingKeyValuePair_t[] filters, uint count, ISteamMatchmakingServerListResponse response)
		{
			if (response == null) return HServerListRequest.Invalid;
			var used = new MatchMakingKeyValuePair_t[filters == null ? 0 : Math.Min((int)count, filters.Length)];
			if (used.Length > 0) Array.Copy(filters, used, used.Length);
			long id;
			var request = new ListRequest { Kind = kind, App = app, Filters = used, Response = response };
			lock (SteamDispatch.Gate)
			{
				id = nextList++;
				lists[id] = request;
			}
			var handle = new HServerListRequest(new IntPtr(id));
			Refresh(handle, request);
			return handle;
		}

		private static void Refresh(HServerListRequest handle, ListRequest request)
		{
			int generation;
			lock (SteamDispatch.Gate)
			{
				request.Refreshing = true;
				request.Servers.Clear();
				generation = ++request.Generation;
			}
			SteamDispatch.Enqueue(SteamDispatch.Client, () =>
			{
				List<gameserveritem_t> found = new List<gameserveritem_t>();
				gameserveritem_t own = SteamGameServer.Snapshot();
				// Friends, favorites and history lists never find a server here. Steam fills these
				// lists from the user's friends and saved or recently played servers.
				bool visible = request.Kind == ListKind.Internet || request.Kind == ListKind.Spectator ? SteamGameServer.Listed
					: request.Kind == ListKind.LAN && SteamGameServer.OnLan;
				if (visible && own.m_nAppID == request.App.m_AppId && Matches(own, request.Filters)) found.Add(own);
				lock (SteamDispatch.Gate)
				{
					if (!request.Refreshing || request.Generation != generation || !lists.ContainsKey((long)handle.m_HServerListRequest)) return;
					request.Servers.AddRange(found);
				}
				for (int i = 0; i < found.Count; i++)
				{
					if (!StillRunning(handle, request, generation)) return;
					request.Response.OnServerResponded(handle, i);
				}
				if (!StillRunning(handle, request, generation)) return;
				lock (SteamDispatch.Gate) request.Refreshing = false;
				request.Response.OnRefreshComplete(handle, found.Count > 0 ? EMatchMakingServerResponse.eServerResponded : EMatchMakingServerResponse.eNoServersListedOnMasterServer);
			});
		}

		private static bool StillRunning(HServerListRequest handle, ListRequest request, int generation)
		{
			lock (SteamDispatch.Gate) return request.Refreshing && request.Generation == generation && lists.ContainsKey((long)handle.m_HServerListRequest);
		}

		/// <summary>The master-server filter keys this game's server can be told apart by.</summary>
		private static bool Matches(gameserveritem_t server, MatchMakingKeyValuePair_t[] filters)
		{
			var tags = new HashSet<string>(server.GetGameTags().Split(','), StringComparer.OrdinalIgnoreCase);
			foreach (MatchMakingKeyValuePair_t f in filters)
			{
				string key = (f.m_szKey ?? string.Empty).ToLowerInvariant();
				string value = f.m_szValue ?? string.Empty;
				// Keys not handled below, such as the nested and/or/nand/nor filters, are skipped
				// and let every server through. Steam applies them.
				switch (key)
				{
					case "gamedir": if (!string.Equals(server.GetGameDir(), value, StringComparison.OrdinalIgnoreCase)) return false; break;
					case "map": if (!string.Equals(server.GetMap(), value, StringComparison.OrdinalIgnoreCase)) return false; break;
					case "secure": if (value == "1" && !server.m_bSecure) return false; break;
					case "dedicated": if (value == "1" && !server.Dedicated) return false; break;
					case "password": if (value == "0" && server.m_bPassword) return false; break;
					case "notfull": if (value == "1" && server.m_nPlayers >= server.m_nMaxPlayers) return false; break;
					case "hasplayers": if (value == "1" && server.m_nPlayers == 0) return false; break;
					case "noplayers": if (value == "1" && server.m_nPlayers != 0) return false; break;
					case "appid": if (value != server.m_nAppID.ToString()) return false; break;
					case "name_match": if (!WildcardMatch(server.GetServerName(), value)) return false; break;
					case "gametagsand":
						foreach (string tag in value.Split(',')) if (tag.Length > 0 && !tags.Contains(tag)) return false;
						break;
					case "gametagsnor":
						foreach (string tag in value.Split(',')) if (tag.Length > 0 && tags.Contains(tag)) return false;
						break;
					case "gameaddr":
						if (!AddressMatches(server.m_NetAdr, value)) return false;
						break;
				}
			}
			return true;
		}

		private static bool AddressMatches(servernetadr_t address, string value)
		{
			string host = value;
			int port = -1;
			int colon = value.LastIndexOf(':');
			if (colon > 0 && int.TryParse(value.Substring(colon + 1), out int parsedPort)) { host = value.Substring(0, colon); port = parsedPort; }
			if (!IPAddress.TryParse(host, out IPAddress ip) || ip.GetAddressBytes().Length != 4) return false;
			byte[] b = ip.GetAddressBytes();
			uint number = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
			if (number != address.GetIP()) return false;
			return port < 0 || port == address.GetConnectionPort() || port == address.GetQueryPort();
		}

		private static bool WildcardMatch(string text, string pattern)
		{
			string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(text, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}

		private static ListRequest Get(HServerListRequest hRequest)
		{
			lock (SteamDispatch.Gate) return lists.TryGetValue((long)hRequest.m_HServerListRequest, out ListRequest r) ? r : null;
		}

		public static void ReleaseRequest(HServerListRequest hServerListRequest)
		{
			lock (SteamDispatch.Gate) lists.Remove((long)hServerListRequest.m_HServerListRequest);
		}

		public static gameserveritem_t GetServerDetails(HServerListRequest hRequest, int iServer)
		{
			ListRequest request = Get(hRequest);
			if (request == null) return null;
			lock (SteamDispatch.Gate) return iServer >= 0 && iServer < request.Servers.Count ? request.Servers[iServer] : null;
		}

		/// <summary>Stops a running refresh: no more answers and no RefreshComplete for it.</summary>
		public static void CancelQuery(HServerListRequest hRequest)
		{
			ListRequest request = Get(hRequest);
			if (request != null) lock (SteamDispatch.Gate) request.Refreshing = false;
		}




		// ---- single-server queries ----

		private static HServerQuery StartQuery(Action<Func<bool>> answer)
		{
			int id;
			lock (SteamDispatch.Gate)
			{
				id = nextQuery++;
				liveQueries.Add(id);
			}
			SteamDispatch.Enqueue(SteamDispatch.Client, () =>
			{
				Func<bool> live = () => { lock (SteamDispatch.Gate) return liveQueries.Contains(id); };
				if (!live()) return;
				try { answer(live); }
				finally { lock (SteamDispatch.Gate) liveQueries.Remove(id); }
			});
			return new HServerQuery(id);
		}


		public static HServerQuery ServerRules(uint unIP, ushort usPort, ISteamMatchmakingRulesResponse pRequestServersResponse)
		{
			if (pRequestServersResponse == null) return HServerQuery.Invalid;
			return StartQuery(live =>
			{
				if (!SteamGameServer.Answers(unIP, usPort, true)) { pRequestServersResponse.OnRulesFailedToRespond(); return; }
				foreach (KeyValuePair<string, string> rule in SteamGameServer.Rules())
				{
					if (!live()) return;
					pRequestServersResponse.OnRulesResponded(rule.Key, rule.Value);
				}
				if (live()) pRequestServersResponse.OnRulesRefreshComplete();
			});
		}


		public static void CancelServerQuery(HServerQuery hServerQuery)
		{
			lock (SteamDispatch.Gate) liveQueries.Remove(hServerQuery.m_HServerQuery);
		}
	}
}
