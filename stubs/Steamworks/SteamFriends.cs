// Stand-in for the Steamworks API's SteamFriends, SteamUtils and SteamApps: the local user has no friends, no avatar, no overlay and owns no DLC.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Steamworks
{
	public static class SteamFriends
	{
		private static readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();

		public static string GetPersonaName() => SteamSession.UserName;


		/// <summary>The local user's name, the in-process game server's name, or "" for anyone this process does not know.</summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (steamIDFriend == SteamSession.UserId) return SteamSession.UserName;
			if (SteamGameServer.IsOwnId(steamIDFriend)) return SteamGameServer.ServerName;
			return string.Empty;
		}

		public static int GetFriendCount(EFriendFlags iFriendFlags) => 0;

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => CSteamID.Nil;

		/// <summary>Only the local user's own game is known: the app id plus the server it advertises.</summary>
		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			pFriendGameInfo = default(FriendGameInfo_t);
			if (steamIDFriend != SteamSession.UserId || !SteamSession.ClientInitialized) return false;
			lock (SteamDispatch.Gate)
			{
				pFriendGameInfo.m_gameID = new CGameID(SteamSession.AppId);
			}
			return true;
		}

		/// <summary>False when the name is already known (no PersonaStateChange_t follows); true and a later callback otherwise.</summary>
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
		{
			if (steamIDUser == SteamSession.UserId || SteamGameServer.IsOwnId(steamIDUser)) return false;
			SteamDispatch.Post(SteamDispatch.Client, new PersonaStateChange_t { m_ulSteamID = steamIDUser.m_SteamID, m_nChangeFlags = EPersonaChange.k_EPersonaChangeName });
			return true;
		}

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			if (string.IsNullOrEmpty(pchKey) || pchKey.Length > Constants.k_cchMaxRichPresenceKeyLength) return false;
			if (pchValue != null && pchValue.Length > Constants.k_cchMaxRichPresenceValueLength) return false;
			lock (SteamDispatch.Gate)
			{
				if (string.IsNullOrEmpty(pchValue)) { richPresence.Remove(pchKey); return true; }
				if (!richPresence.ContainsKey(pchKey) && richPresence.Count >= Constants.k_cchMaxRichPresenceKeys) return false;
				richPresence[pchKey] = pchValue;
			}
			return true;
		}

		public static void ClearRichPresence()
		{
			lock (SteamDispatch.Gate) richPresence.Clear();
		}

		public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
		{
			if (steamIDFriend != SteamSession.UserId || pchKey == null) return string.Empty;
			lock (SteamDispatch.Gate) return richPresence.TryGetValue(pchKey, out string value) ? value : string.Empty;
		}

		// No overlay is drawn outside the Steam client, so these open nothing.
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { }

		public static int GetLargeFriendAvatar(CSteamID steamIDFriend) => 0;
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() => SteamSession.AppId;

		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			pnWidth = 0;
			pnHeight = 0;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) => false;


		public static bool BOverlayNeedsPresent() => false;

		public static uint GetServerRealTime() => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		/// <summary>Two-letter country of this machine's region settings ("" if it has none).</summary>
		public static string GetIPCountry()
		{
			try
			{
				string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
				return code == "IV" ? string.Empty : code;
			}
			catch (ArgumentException) { return string.Empty; }
		}
	}

	public static class SteamApps
	{
		private static readonly Dictionary<uint, bool> ownedForTests = new Dictionary<uint, bool>();

		/// <summary>Test hook: makes an app or DLC count as owned and installed (or not).</summary>
		public static void SetDlcOwnedForTests(AppId_t appID, bool owned)
		{
			lock (SteamDispatch.Gate) ownedForTests[appID.m_AppId] = owned;
		}


		/// <summary>No app or DLC is owned, unless a test says so.</summary>
		public static bool BIsSubscribedApp(AppId_t appID)
		{
			lock (SteamDispatch.Gate) return ownedForTests.TryGetValue(appID.m_AppId, out bool owned) && owned;
		}

		public static bool BIsDlcInstalled(AppId_t appID)
		{
			lock (SteamDispatch.Gate) return ownedForTests.TryGetValue(appID.m_AppId, out bool owned) && owned;
		}


	}
}
