// Stand-in for the Steamworks API's SteamGameServer: the one game server of this process, whose logon, name, map, tags and rules the server browser of this process sees.
using System;
using System.Collections.Generic;
using System.Net;

namespace Steamworks
{
	public static class SteamGameServer
	{
		private static bool running, loggedOn, heartbeats, dedicated, passworded;
		private static uint bindIP;
		private static ushort gamePort, queryPort;
		private static EServerMode mode;
		private static string description = string.Empty, modDir = string.Empty;
		private static string serverName = string.Empty, mapName = string.Empty, tags = string.Empty;
		private static int maxPlayers;
		private static AppId_t appId;
		private static CSteamID steamId = CSteamID.Nil;
		private static readonly Dictionary<string, string> keyValues = new Dictionary<string, string>();
		private static readonly HashSet<ulong> players = new HashSet<ulong>();

		internal static bool Start(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
		{
			if (eServerMode == EServerMode.eServerModeInvalid) return false;
			lock (SteamDispatch.Gate)
			{
				if (running) return false;
				running = true;
				loggedOn = false;
				heartbeats = false;
				bindIP = unIP;
				gamePort = usGamePort;
				queryPort = usQueryPort == 0xFFFF ? usGamePort : usQueryPort;
				mode = eServerMode;
				appId = SteamSession.AppId;
				steamId = CSteamID.Nil;
				serverName = description = modDir = mapName = tags = string.Empty;
				maxPlayers = 0;
				dedicated = passworded = false;
				keyValues.Clear();
				players.Clear();
			}
			return true;
		}

		internal static void Stop()
		{
			SteamNetworkingCore.DropEndpoint(SteamDispatch.Server);
			SteamAuth.EndAll(SteamDispatch.Server);
			lock (SteamDispatch.Gate)
			{
				running = false;
				loggedOn = false;
				heartbeats = false;
				steamId = CSteamID.Nil;
				players.Clear();
			}
		}

		internal static bool IsOwnId(CSteamID id)
		{
			lock (SteamDispatch.Gate) return loggedOn && id == steamId && id != CSteamID.Nil;
		}

		internal static string ServerName { get { lock (SteamDispatch.Gate) return serverName; } }

		/// <summary>The address others reach this server on: the bound IP, else STEAM_PUBLIC_IP, else 127.0.0.1.</summary>
		private static uint PublicIP()
		{
			if (bindIP != 0) return bindIP;
			string setting = Environment.GetEnvironmentVariable("STEAM_PUBLIC_IP");
			if (!string.IsNullOrEmpty(setting) && IPAddress.TryParse(setting, out IPAddress address) && address.GetAddressBytes().Length == 4)
			{
				byte[] b = address.GetAddressBytes();
				return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
			}
			return 0x7F000001;
		}

		// ---- what the server browser of this process sees ----

		/// <summary>True when the server answers queries on ip:port (its own IP, its bound IP or loopback).</summary>
		internal static bool Answers(uint ip, ushort port, bool byQueryPort)
		{
			lock (SteamDispatch.Gate)
			{
				if (!running || !heartbeats) return false;
				if (port != (byQueryPort ? queryPort : gamePort)) return false;
				return ip == PublicIP() || ip == bindIP || (ip >> 24) == 127;
			}
		}

		/// <summary>Listed on the internet list only while logged on with heartbeats on.</summary>
		internal static bool Listed { get { lock (SteamDispatch.Gate) return running && heartbeats && loggedOn; } }
		internal static bool OnLan { get { lock (SteamDispatch.Gate) return running && heartbeats; } }

		internal static gameserveritem_t Snapshot()
		{
			lock (SteamDispatch.Gate)
			{
				var item = new gameserveritem_t();
				item.m_NetAdr.Init(PublicIP(), queryPort, gamePort);
				item.m_nPing = 0;
				item.m_nAppID = appId.m_AppId;
				item.m_nPlayers = players.Count;
				item.m_nMaxPlayers = maxPlayers;
				item.m_bPassword = passworded;
				item.m_bSecure = loggedOn && mode == EServerMode.eServerModeAuthenticationAndSecure;
				item.m_steamID = steamId;
				item.SetGameDir(modDir);
				item.SetMap(mapName);
				item.SetGameDescription(description);
				item.SetServerName(serverName);
				item.SetGameTags(tags);
				item.Dedicated = dedicated;
				return item;
			}
		}

		internal static List<KeyValuePair<string, string>> Rules()
		{
			lock (SteamDispatch.Gate) return new List<KeyValuePair<string, string>>(keyValues);
		}

		internal static void AddPlayer(CSteamID id)
		{
			lock (SteamDispatch.Gate) players.Add(id.m_SteamID);
		}

		internal static void RemovePlayer(CSteamID id)
		{
			lock (SteamDispatch.Gate) players.Remove(id.m_SteamID);
		}

		// ---- the API ----

		public static bool InitGameServer(uint unIP, ushort usGamePort, ushort usQueryPort, uint unFlags, AppId_t nGameAppId, string pchVersionString)
		{
			lock (SteamDispatch.Gate)
			{
				if (!running) return false;
				if (unIP != 0) bindIP = unIP;
				if (usGamePort != 0) gamePort = usGamePort;
				if (usQueryPort != 0) queryPort = usQueryPort == 0xFFFF ? gamePort : usQueryPort;
				appId = nGameAppId;
				dedicated = (unFlags & Constants.k_unServerFlagDedicated) != 0;
				passworded = (unFlags & Constants.k_unServerFlagPassworded) != 0;
				return true;
			}
		}

		public static void SetProduct(string pszProduct) { }
		public static void SetGameDescription(string pszGameDescription) { lock (SteamDispatch.Gate) description = pszGameDescription ?? string.Empty; }
		public static void SetModDir(string pszModDir) { lock (SteamDispatch.Gate) modDir = pszModDir ?? string.Empty; }
		public static void SetDedicatedServer(bool bDedicated) { lock (SteamDispatch.Gate) dedicated = bDedicated; }
		public static void SetServerName(string pszServerName) { lock (SteamDispatch.Gate) serverName = pszServerName ?? string.Empty; }
		public static void SetMapName(string pszMapName) { lock (SteamDispatch.Gate) mapName = pszMapName ?? string.Empty; }
		public static void SetMaxPlayerCount(int cPlayersMax) { lock (SteamDispatch.Gate) maxPlayers = cPlayersMax; }
		public static void SetBotPlayerCount(int cBotplayers) { }
		public static void SetPasswordProtected(bool bPasswordProtected) { lock (SteamDispatch.Gate) passworded = bPasswordProtected; }

		/// <summary>Tags longer than Steam's 128-character limit are cut, as Steam does.</summary>
		public static void SetGameTags(string pchGameTags)
		{
			string value = pchGameTags ?? string.Empty;
			if (value.Length > Constants.k_cbMaxGameServerTags - 1) value = value.Substring(0, Constants.k_cbMaxGameServerTags - 1);
			lock (SteamDispatch.Gate) tags = value;
		}

		public static void SetKeyValue(string pKey, string pValue)
		{
			if (string.IsNullOrEmpty(pKey)) return;
			lock (SteamDispatch.Gate) keyValues[pKey] = pValue ?? string.Empty;
		}


		public static void EnableHeartbeats(bool bActive) { lock (SteamDispatch.Gate) heartbeats = bActive; }


		/// <summary>Logs on with an anonymous game server id; SteamServersConnected_t and GSPolicyResponse_t follow on GameServer.RunCallbacks.</summary>
		public static void LogOnAnonymous()
		{
			bool secure;
			lock (SteamDispatch.Gate)
			{
				if (!running || loggedOn) return;
				loggedOn = true;
				uint account = (uint)Random.Shared.Next(1, int.MaxValue);
				steamId = new CSteamID(new AccountID_t(account), 0, EUniverse.k_EUniversePublic, EAccountType.k_EAccountTypeAnonGameServer);
				secure = mode == EServerMode.eServerModeAuthenticationAndSecure;
			}
			SteamDispatch.Post(SteamDispatch.Server, new SteamServersConnected_t());
			SteamDispatch.Post(SteamDispatch.Server, new GSPolicyResponse_t());
		}

		public static void LogOff()
		{
			lock (SteamDispatch.Gate)
			{
				if (!loggedOn) return;
				loggedOn = false;
			}
			SteamNetworkingCore.DropEndpoint(SteamDispatch.Server);
			lock (SteamDispatch.Gate) steamId = CSteamID.Nil;
			SteamDispatch.Post(SteamDispatch.Server, new SteamServersDisconnected_t());
		}

		public static bool BSecure() { lock (SteamDispatch.Gate) return loggedOn && mode == EServerMode.eServerModeAuthenticationAndSecure; }

		public static CSteamID GetSteamID() { lock (SteamDispatch.Gate) return steamId; }

		/// <summary>The server's IP as a host-order number (a.b.c.d = a&lt;&lt;24 | b&lt;&lt;16 | c&lt;&lt;8 | d), 0 while no server runs.</summary>
		public static uint GetPublicIP() { lock (SteamDispatch.Gate) return running ? PublicIP() : 0; }

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			return SteamAuth.Begin(SteamDispatch.Server, pAuthTicket, cbAuthTicket, steamID);
		}

		public static void EndAuthSession(CSteamID steamID)
		{
			SteamAuth.End(SteamDispatch.Server, steamID);
		}



		/// <summary>Takes the name and score shown for a connected user (nothing here shows them); false if the user is not on this server.</summary>
		public static bool BUpdateUserData(CSteamID steamIDUser, string pchPlayerName, uint uScore)
		{
			lock (SteamDispatch.Gate) return players.Contains(steamIDUser.m_SteamID);
		}
	}
}
