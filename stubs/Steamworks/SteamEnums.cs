// Stand-in for the Steamworks API's enumerations, so the game's Steam code runs outside the Steam client.
using System;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultNoConnection = 3,
		k_EResultInvalidPassword = 5,
		k_EResultLoggedInElsewhere = 6,
		k_EResultInvalidProtocolVer = 7,
		k_EResultInvalidParam = 8,
		k_EResultFileNotFound = 9,
		k_EResultBusy = 10,
		k_EResultInvalidState = 11,
		k_EResultInvalidName = 12,
		k_EResultInvalidEmail = 13,
		k_EResultDuplicateName = 14,
		k_EResultAccessDenied = 15,
		k_EResultTimeout = 16,
		k_EResultBanned = 17,
		k_EResultAccountNotFound = 18,
		k_EResultInvalidSteamID = 19,
		k_EResultServiceUnavailable = 20,
		k_EResultNotLoggedOn = 21,
		k_EResultPending = 22,
		k_EResultEncryptionFailure = 23,
		k_EResultInsufficientPrivilege = 24,
		k_EResultLimitExceeded = 25,
		k_EResultRevoked = 26,
		k_EResultExpired = 27,
		k_EResultAlreadyRedeemed = 28,
		k_EResultDuplicateRequest = 29,
		k_EResultAlreadyOwned = 30,
		k_EResultIPNotFound = 31,
		k_EResultPersistFailed = 32,
		k_EResultLockingFailed = 33,
		k_EResultLogonSessionReplaced = 34,
		k_EResultConnectFailed = 35,
		k_EResultHandshakeFailed = 36,
		k_EResultIOFailure = 37,
		k_EResultRemoteDisconnect = 38,
	}

	public enum EUniverse { k_EUniverseInvalid = 0, k_EUniversePublic = 1, k_EUniverseBeta = 2, k_EUniverseInternal = 3, k_EUniverseDev = 4, k_EUniverseMax = 5 }

	public enum EAccountType
	{
		k_EAccountTypeInvalid = 0,
		k_EAccountTypeIndividual = 1,
		k_EAccountTypeMultiseat = 2,
		k_EAccountTypeGameServer = 3,
		k_EAccountTypeAnonGameServer = 4,
		k_EAccountTypePending = 5,
		k_EAccountTypeContentServer = 6,
		k_EAccountTypeClan = 7,
		k_EAccountTypeChat = 8,
		k_EAccountTypeConsoleUser = 9,
		k_EAccountTypeAnonUser = 10,
		k_EAccountTypeMax = 11,
	}

	public enum EChatEntryType
	{
		k_EChatEntryTypeInvalid = 0,
		k_EChatEntryTypeChatMsg = 1,
		k_EChatEntryTypeTyping = 2,
		k_EChatEntryTypeInviteGame = 3,
		k_EChatEntryTypeEmote = 4,
		k_EChatEntryTypeLeftConversation = 6,
		k_EChatEntryTypeEntered = 7,
		k_EChatEntryTypeWasKicked = 8,
		k_EChatEntryTypeWasBanned = 9,
		k_EChatEntryTypeDisconnected = 10,
		k_EChatEntryTypeHistoricalChat = 11,
		k_EChatEntryTypeLinkBlocked = 14,
	}

	[Flags]
	public enum EChatMemberStateChange
	{
		k_EChatMemberStateChangeEntered = 0x0001,
		k_EChatMemberStateChangeLeft = 0x0002,
		k_EChatMemberStateChangeDisconnected = 0x0004,
		k_EChatMemberStateChangeKicked = 0x0008,
		k_EChatMemberStateChangeBanned = 0x0010,
	}

	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1,
		k_EChatRoomEnterResponseDoesntExist = 2,
		k_EChatRoomEnterResponseNotAllowed = 3,
		k_EChatRoomEnterResponseFull = 4,
		k_EChatRoomEnterResponseError = 5,
		k_EChatRoomEnterResponseBanned = 6,
		k_EChatRoomEnterResponseLimited = 7,
		k_EChatRoomEnterResponseClanDisabled = 8,
		k_EChatRoomEnterResponseCommunityBan = 9,
		k_EChatRoomEnterResponseMemberBlockedYou = 10,
		k_EChatRoomEnterResponseYouBlockedMember = 11,
	}

	public enum ELobbyType
	{
		k_ELobbyTypePrivate = 0,
		k_ELobbyTypeFriendsOnly = 1,
		k_ELobbyTypePublic = 2,
		k_ELobbyTypeInvisible = 3,
	}

	[Flags]
	public enum EPersonaChange
	{
		k_EPersonaChangeName = 0x0001,
		k_EPersonaChangeStatus = 0x0002,
		k_EPersonaChangeComeOnline = 0x0004,
		k_EPersonaChangeGoneOffline = 0x0008,
		k_EPersonaChangeGamePlayed = 0x0010,
		k_EPersonaChangeGameServer = 0x0020,
		k_EPersonaChangeAvatar = 0x0040,
		k_EPersonaChangeJoinedSource = 0x0080,
		k_EPersonaChangeLeftSource = 0x0100,
		k_EPersonaChangeRelationshipChanged = 0x0200,
		k_EPersonaChangeNameFirstSet = 0x0400,
		k_EPersonaChangeFacebookInfo = 0x0800,
		k_EPersonaChangeNickname = 0x1000,
		k_EPersonaChangeSteamLevel = 0x2000,
	}

	[Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagNone = 0x00,
		k_EFriendFlagBlocked = 0x01,
		k_EFriendFlagFriendshipRequested = 0x02,
		k_EFriendFlagImmediate = 0x04,
		k_EFriendFlagClanMember = 0x08,
		k_EFriendFlagOnGameServer = 0x10,
		k_EFriendFlagRequestingFriendship = 0x80,
		k_EFriendFlagRequestingInfo = 0x100,
		k_EFriendFlagIgnored = 0x200,
		k_EFriendFlagIgnoredFriend = 0x400,
		k_EFriendFlagChatMember = 0x1000,
		k_EFriendFlagAll = 0xFFFF,
	}

	public enum EP2PSend
	{
		k_EP2PSendUnreliable = 0,
		k_EP2PSendUnreliableNoDelay = 1,
		k_EP2PSendReliable = 2,
		k_EP2PSendReliableWithBuffering = 3,
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK = 0,
		k_EBeginAuthSessionResultInvalidTicket = 1,
		k_EBeginAuthSessionResultDuplicateRequest = 2,
		k_EBeginAuthSessionResultInvalidVersion = 3,
		k_EBeginAuthSessionResultGameMismatch = 4,
		k_EBeginAuthSessionResultExpiredTicket = 5,
	}

	public enum EAuthSessionResponse
	{
		k_EAuthSessionResponseOK = 0,
		k_EAuthSessionResponseUserNotConnectedToSteam = 1,
		k_EAuthSessionResponseNoLicenseOrExpired = 2,
		k_EAuthSessionResponseVACBanned = 3,
		k_EAuthSessionResponseLoggedInElseWhere = 4,
		k_EAuthSessionResponseVACCheckTimedOut = 5,
		k_EAuthSessionResponseAuthTicketCanceled = 6,
		k_EAuthSessionResponseAuthTicketInvalidAlreadyUsed = 7,
		k_EAuthSessionResponseAuthTicketInvalid = 8,
		k_EAuthSessionResponsePublisherIssuedBan = 9,
	}

	public enum EServerMode
	{
		eServerModeInvalid = 0,
		eServerModeNoAuthentication = 1,
		eServerModeAuthentication = 2,
		eServerModeAuthenticationAndSecure = 3,
	}

	public enum EMatchMakingServerResponse
	{
		eServerResponded = 0,
		eServerFailedToRespond,
		eNoServersListedOnMasterServer,
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2,
		k_ELeaderboardDataRequestUsers = 3,
	}

	public enum ELeaderboardSortMethod
	{
		k_ELeaderboardSortMethodNone = 0,
		k_ELeaderboardSortMethodAscending = 1,
		k_ELeaderboardSortMethodDescending = 2,
	}

	public enum ELeaderboardDisplayType
	{
		k_ELeaderboardDisplayTypeNone = 0,
		k_ELeaderboardDisplayTypeNumeric = 1,
		k_ELeaderboardDisplayTypeTimeSeconds = 2,
		k_ELeaderboardDisplayTypeTimeMilliSeconds = 3,
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodNone = 0,
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
		k_ELeaderboardUploadScoreMethodForceUpdate = 2,
	}

	public enum EControllerActionOrigin
	{
		k_EControllerActionOrigin_None,
		k_EControllerActionOrigin_A,
		k_EControllerActionOrigin_B,
		k_EControllerActionOrigin_X,
		k_EControllerActionOrigin_Y,
		k_EControllerActionOrigin_LeftBumper,
		k_EControllerActionOrigin_RightBumper,
		k_EControllerActionOrigin_LeftGrip,
		k_EControllerActionOrigin_RightGrip,
		k_EControllerActionOrigin_Start,
		k_EControllerActionOrigin_Back,
		k_EControllerActionOrigin_LeftPad_Touch,
		k_EControllerActionOrigin_LeftPad_Swipe,
		k_EControllerActionOrigin_LeftPad_Click,
		k_EControllerActionOrigin_LeftPad_DPadNorth,
		k_EControllerActionOrigin_LeftPad_DPadSouth,
		k_EControllerActionOrigin_LeftPad_DPadWest,
		k_EControllerActionOrigin_LeftPad_DPadEast,
		k_EControllerActionOrigin_RightPad_Touch,
		k_EControllerActionOrigin_RightPad_Swipe,
		k_EControllerActionOrigin_RightPad_Click,
		k_EControllerActionOrigin_RightPad_DPadNorth,
		k_EControllerActionOrigin_RightPad_DPadSouth,
		k_EControllerActionOrigin_RightPad_DPadWest,
		k_EControllerActionOrigin_RightPad_DPadEast,
		k_EControllerActionOrigin_LeftTrigger_Pull,
		k_EControllerActionOrigin_LeftTrigger_Click,
		k_EControllerActionOrigin_RightTrigger_Pull,
		k_EControllerActionOrigin_RightTrigger_Click,
		k_EControllerActionOrigin_LeftStick_Move,
		k_EControllerActionOrigin_LeftStick_Click,
		k_EControllerActionOrigin_LeftStick_DPadNorth,
		k_EControllerActionOrigin_LeftStick_DPadSouth,
		k_EControllerActionOrigin_LeftStick_DPadWest,
		k_EControllerActionOrigin_LeftStick_DPadEast,
		k_EControllerActionOrigin_Gyro_Move,
		k_EControllerActionOrigin_Gyro_Pitch,
		k_EControllerActionOrigin_Gyro_Yaw,
		k_EControllerActionOrigin_Gyro_Roll,
		k_EControllerActionOrigin_Count,
	}

	public enum ECheckFileSignature
	{
		k_ECheckFileSignatureInvalidSignature = 0,
		k_ECheckFileSignatureValidSignature = 1,
		k_ECheckFileSignatureFileNotFound = 2,
		k_ECheckFileSignatureNoSignaturesFoundForThisApp = 3,
		k_ECheckFileSignatureNoSignaturesFoundForThisFile = 4,
	}

	public enum EBroadcastUploadResult
	{
		k_EBroadcastUploadResultNone = 0,
		k_EBroadcastUploadResultOK = 1,
		k_EBroadcastUploadResultInitFailed = 2,
		k_EBroadcastUploadResultFrameFailed = 3,
		k_EBroadcastUploadResultTimeout = 4,
		k_EBroadcastUploadResultBandwidthExceeded = 5,
		k_EBroadcastUploadResultLowFPS = 6,
		k_EBroadcastUploadResultMissingKeyFrames = 7,
		k_EBroadcastUploadResultNoConnection = 8,
		k_EBroadcastUploadResultRelayFailed = 9,
		k_EBroadcastUploadResultSettingsChanged = 10,
		k_EBroadcastUploadResultMissingAudio = 11,
		k_EBroadcastUploadResultTooFarBehind = 12,
		k_EBroadcastUploadResultTranscodeBehind = 13,
	}
}
