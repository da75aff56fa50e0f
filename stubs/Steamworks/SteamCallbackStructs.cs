// Stand-in for the Steamworks API's callback and data structs that the game listens for, so its Steam code runs outside the Steam client.
namespace Steamworks
{
	// ---- user / game server connection ----
	[CallbackIdentity(101)] public struct SteamServersConnected_t { }

	[CallbackIdentity(102)]
	public struct SteamServerConnectFailure_t { }

	[CallbackIdentity(103)]
	public struct SteamServersDisconnected_t { }

	[CallbackIdentity(115)]
	public struct GSPolicyResponse_t { }

	[CallbackIdentity(143)]
	public struct ValidateAuthTicketResponse_t
	{
		public const int k_iCallback = 143;
		public CSteamID m_SteamID;
		public EAuthSessionResponse m_eAuthSessionResponse;
		public CSteamID m_OwnerSteamID;
	}

	[CallbackIdentity(163)]
	public struct GetAuthSessionTicketResponse_t { public const int k_iCallback = 163; public HAuthTicket m_hAuthTicket; public EResult m_eResult; }

	// ---- friends ----
	[CallbackIdentity(304)]
	public struct PersonaStateChange_t { public ulong m_ulSteamID; public EPersonaChange m_nChangeFlags; }

	[CallbackIdentity(332)]
	public struct GameServerChangeRequested_t { public const int k_iCallback = 332; public string m_rgchServer; public string m_rgchPassword; }

	[CallbackIdentity(333)]
	public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }

	[CallbackIdentity(337)]
	public struct GameRichPresenceJoinRequested_t { public const int k_iCallback = 337; public CSteamID m_steamIDFriend; public string m_rgchConnect; }

	public struct FriendGameInfo_t
	{
		public CGameID m_gameID;
	}

	// ---- lobbies ----
	[CallbackIdentity(503)]
	public struct LobbyInvite_t { public ulong m_ulSteamIDLobby; }

	[CallbackIdentity(504)]
	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}

	[CallbackIdentity(505)]
	public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; }

	[CallbackIdentity(506)]
	public struct LobbyChatUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDMakingChange;
		public uint m_rgfChatMemberStateChange;
	}

	[CallbackIdentity(507)]
	public struct LobbyChatMsg_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_iChatID;
	}

	[CallbackIdentity(509)]
	public struct LobbyGameCreated_t
	{
	}

	[CallbackIdentity(512)]
	public struct LobbyKicked_t { public ulong m_ulSteamIDLobby; }

	[CallbackIdentity(513)]
	public struct LobbyCreated_t { public ulong m_ulSteamIDLobby; }

	// ---- stats, achievements, leaderboards ----
	[CallbackIdentity(1101)]
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }

	[CallbackIdentity(1102)]
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }

	[CallbackIdentity(1103)]
	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	[CallbackIdentity(1104)]
	public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }

	[CallbackIdentity(1105)]
	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	[CallbackIdentity(1106)]
	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	// ---- P2P networking ----
	[CallbackIdentity(1202)]
	public struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }

	[CallbackIdentity(1203)]
	public struct P2PSessionConnectFail_t { public CSteamID m_steamIDRemote; }

	// ---- controller ----
	public struct ControllerDigitalActionData_t { public byte bState; public byte bActive; }

	public struct ControllerAnalogActionData_t { public float x; public float y; }
}
