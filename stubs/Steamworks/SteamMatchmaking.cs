// Stand-in for the Steamworks API's SteamMatchmaking lobbies: lobbies of this process, kept in memory, raising the lobby callbacks on SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamMatchmaking
	{
		private const int MaxChatBytes = 4096;

		private sealed class ChatEntry { public ulong User; public EChatEntryType Type; public byte[] Data; }

		private sealed class Lobby
		{
			public ulong Id;
			public int MaxMembers;
			public bool Joinable = true;
			public ulong Owner;
			public readonly List<ulong> Members = new List<ulong>();
			public readonly List<ChatEntry> Chat = new List<ChatEntry>();
		}

		private static readonly Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
		private static uint nextLobby = 1;

		private static ulong Me => SteamSession.UserId.m_SteamID;

		private static Lobby Find(CSteamID id)
		{
			return lobbies.TryGetValue(id.m_SteamID, out Lobby lobby) ? lobby : null;
		}

		private static Lobby FindMine(CSteamID id)
		{
			Lobby lobby = Find(id);
			return lobby != null && lobby.Members.Contains(Me) ? lobby : null;
		}

		private static void PostDataUpdate(ulong lobby, ulong member, bool success)
		{
			SteamDispatch.Post(SteamDispatch.Client, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby });
		}

		// ---- creating, joining, leaving ----

		/// <summary>Creates a lobby with the local user in it; LobbyCreated_t (call result and callback), then LobbyEnter_t and LobbyDataUpdate_t follow.</summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			if (cMaxMembers < 1 || cMaxMembers > 250)
				return SteamDispatch.PostCall(new LobbyCreated_t(), true);
			ulong id;
			lock (SteamDispatch.Gate)
			{
				id = new CSteamID(new AccountID_t(nextLobby++), CSteamID.LobbyInstanceFlag, EUniverse.k_EUniversePublic, EAccountType.k_EAccountTypeChat).m_SteamID;
				var lobby = new Lobby { Id = id, MaxMembers = cMaxMembers, Owner = Me };
				lobby.Members.Add(Me);
				lobbies[id] = lobby;
			}
			SteamAPICall_t call = SteamDispatch.PostCall(new LobbyCreated_t { m_ulSteamIDLobby = id }, true);
			SteamDispatch.Post(SteamDispatch.Client, new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
			PostDataUpdate(id, id, true);
			return call;
		}

		/// <summary>Enters a lobby of this process; LobbyEnter_t (call result and callback) tells how it went.</summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			EChatRoomEnterResponse response;
			bool locked = false, entered = false;
			lock (SteamDispatch.Gate)
			{
				Lobby lobby = Find(steamIDLobby);
				if (lobby == null) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
				else if (lobby.Members.Contains(Me)) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				else if (!lobby.Joinable) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
				else if (lobby.Members.Count >= lobby.MaxMembers) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
				else
				{
					lobby.Members.Add(Me);
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
					entered = true;
				}
				locked = lobby != null && !lobby.Joinable;
			}
			SteamAPICall_t call = SteamDispatch.PostCall(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response }, true);
			if (entered) PostDataUpdate(steamIDLobby.m_SteamID, steamIDLobby.m_SteamID, true);
			return call;
		}

		/// <summary>Leaves a lobby; the last one out closes it and ownership passes to the next member.</summary>
		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			lock (SteamDispatch.Gate) RemoveMember(steamIDLobby.m_SteamID, Me);
		}

		private static void RemoveMember(ulong lobbyId, ulong member)
		{
			if (!lobbies.TryGetValue(lobbyId, out Lobby lobby) || !lobby.Members.Remove(member)) return;
			if (lobby.Members.Count == 0) { lobbies.Remove(lobbyId); return; }
			if (lobby.Owner == member) lobby.Owner = lobby.Members[0];
		}

		internal static void LeaveAllLobbies()
		{
			lock (SteamDispatch.Gate)
				foreach (ulong id in lobbies.Keys.ToList()) RemoveMember(id, Me);
		}

		/// <summary>
		/// Test hook: a user from outside this process enters (or leaves) a lobby; the local member
		/// gets LobbyChatUpdate_t as Steam would send it.
		/// </summary>
		public static bool SetLobbyMemberForTests(CSteamID steamIDLobby, CSteamID steamIDMember, bool present)
		{
			bool notify;
			lock (SteamDispatch.Gate)
			{
				Lobby lobby = Find(steamIDLobby);
				if (lobby == null || steamIDMember.m_SteamID == Me) return false;
				bool isMember = lobby.Members.Contains(steamIDMember.m_SteamID);
				if (present == isMember) return false;
				if (present)
				{
					if (lobby.Members.Count >= lobby.MaxMembers) return false;
					lobby.Members.Add(steamIDMember.m_SteamID);
				}
				else RemoveMember(lobby.Id, steamIDMember.m_SteamID);
				notify = lobby.Members.Contains(Me);
			}
			if (notify)
				SteamDispatch.Post(SteamDispatch.Client, new LobbyChatUpdate_t
				{
					m_ulSteamIDLobby = steamIDLobby.m_SteamID,
					m_ulSteamIDMakingChange = steamIDMember.m_SteamID,
					m_rgfChatMemberStateChange = (uint)(present ? EChatMemberStateChange.k_EChatMemberStateChangeEntered : EChatMemberStateChange.k_EChatMemberStateChangeLeft),
				});
			return true;
		}

		// ---- members ----

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			lock (SteamDispatch.Gate) return FindMine(steamIDLobby)?.Members.Count ?? 0;
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			lock (SteamDispatch.Gate)
			{
				Lobby lobby = FindMine(steamIDLobby);
				return lobby != null ? new CSteamID(lobby.Owner) : CSteamID.Nil;
			}
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			lock (SteamDispatch.Gate)
			{
				Lobby lobby = FindMine(steamIDLobby);
				return lobby != null && iMember >= 0 && iMember < lobby.Members.Count ? new CSteamID(lobby.Members[iMember]) : CSteamID.Nil;
			}
		}







		// ---- lobby and member data ----







		// ---- the lobby's game server ----



		// ---- chat ----

		/// <summary>Sends cubMsgBody bytes (beyond the array they read as zero) to every member, the sender included.</summary>
		public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
		{
			if (pvMsgBody == null || cubMsgBody <= 0 || cubMsgBody > MaxChatBytes) return false;
			byte[] data = new byte[cubMsgBody];
			Buffer.BlockCopy(pvMsgBody, 0, data, 0, Math.Min(cubMsgBody, pvMsgBody.Length));
			uint chatId;
			lock (SteamDispatch.Gate)
			{
				Lobby lobby = FindMine(steamIDLobby);
				if (lobby == null) return false;
				chatId = (uint)lobby.Chat.Count;
				lobby.Chat.Add(new ChatEntry { User = Me, Type = EChatEntryType.k_EChatEntryTypeChatMsg, Data = data });
			}
			SteamDispatch.Post(SteamDispatch.Client, new LobbyChatMsg_t
			{
				m_ulSteamIDLobby = steamIDLobby.m_SteamID,
				m_iChatID = chatId,
			});
			return true;
		}

		public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
		{
			pSteamIDUser = CSteamID.Nil;
			peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
			lock (SteamDispatch.Gate)
			{
				Lobby lobby = FindMine(steamIDLobby);
				if (lobby == null || iChatID < 0 || iChatID >= lobby.Chat.Count || pvData == null) return 0;
				ChatEntry entry = lobby.Chat[iChatID];
				pSteamIDUser = new CSteamID(entry.User);
				peChatEntryType = entry.Type;
				int count = Math.Min(Math.Min(cubData, pvData.Length), entry.Data.Length);
				Buffer.BlockCopy(entry.Data, 0, pvData, 0, count);
				return count;
			}
		}

		// ---- lobby search ----
	}
}
