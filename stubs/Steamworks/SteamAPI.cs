// Stand-in for the Steamworks API's SteamAPI and GameServer entry points: one signed-in local user in this process, callbacks pumped by RunCallbacks.
using System;
using System.IO;

namespace Steamworks
{
	/// <summary>Who is signed in and which app runs, read from settings of this machine.</summary>
	internal static class SteamSession
	{
		internal const ulong DefaultUserId = 76561197960287930UL;
		internal const uint DefaultAppId = 638070; // the app id the game's own server code announces

		internal static bool ClientInitialized;
		private static bool identityRead;
		private static CSteamID userId;
		private static string userName;
		private static AppId_t appId;

		internal static CSteamID UserId { get { ReadIdentity(false); return userId; } }
		internal static string UserName { get { ReadIdentity(false); return userName; } }
		internal static AppId_t AppId { get { ReadIdentity(false); return appId; } }
		internal static ulong GameId => (ulong)new CGameID(AppId);

		/// <summary>STEAM_USER_ID / STEAM_USER_NAME give the user; SteamAppId, STEAM_APP_ID or ./steam_appid.txt give the app.</summary>
		internal static void ReadIdentity(bool force)
		{
			lock (SteamDispatch.Gate)
			{
				if (identityRead && !force) return;
				identityRead = true;
				string id = Environment.GetEnvironmentVariable("STEAM_USER_ID");
				userId = new CSteamID(ulong.TryParse(id, out ulong parsed) && parsed != 0 ? parsed : DefaultUserId);
				string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
				userName = string.IsNullOrEmpty(name) ? "Player" : name;
				string app = Environment.GetEnvironmentVariable("SteamAppId") ?? Environment.GetEnvironmentVariable("STEAM_APP_ID");
				if (string.IsNullOrEmpty(app))
				{
					try { if (File.Exists("steam_appid.txt")) app = File.ReadAllText("steam_appid.txt").Trim(); }
					catch (IOException) { }
				}
				appId = new AppId_t(uint.TryParse(app, out uint parsedApp) && parsedApp != 0 ? parsedApp : DefaultAppId);
			}
		}
	}

	public static class SteamAPI
	{
		/// <summary>Signs the local user in (re-reading the settings) and returns true.</summary>
		public static bool Init()
		{
			SteamSession.ReadIdentity(true);
			SteamSession.ClientInitialized = true;
			SteamUserStats.LoadFromDisk();
			return true;
		}

		public static void Shutdown()
		{
			if (!SteamSession.ClientInitialized) return;
			SteamSession.ClientInitialized = false;
			SteamMatchmaking.LeaveAllLobbies();
			SteamDispatch.ClearQueue(SteamDispatch.Client);
		}

		/// <summary>Delivers the client's queued callbacks, call results and server-browser answers.</summary>
		public static void RunCallbacks()
		{
			SteamDispatch.Run(SteamDispatch.Client);
		}


	}

	public static class GameServer
	{
		/// <summary>Starts the in-process game server on the given ports (it is not logged on until LogOnAnonymous).</summary>
		public static bool Init(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
		{
			return SteamGameServer.Start(unIP, usSteamPort, usGamePort, usQueryPort, eServerMode, pchVersionString);
		}

		public static void Shutdown()
		{
			SteamGameServer.Stop();
			SteamDispatch.ClearQueue(SteamDispatch.Server);
		}

		/// <summary>Delivers the game server's queued callbacks.</summary>
		public static void RunCallbacks()
		{
			SteamDispatch.Run(SteamDispatch.Server);
		}
	}
}
