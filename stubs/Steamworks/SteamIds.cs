// Stand-in for the Steamworks API's id and handle types (CSteamID, CGameID, AppId_t, call and query handles), so the game's Steam code runs outside the Steam client.
using System;

namespace Steamworks
{
	[AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class CallbackIdentityAttribute : Attribute
	{
		/// <summary>
		/// The callback number is dropped here, while Steamworks.NET keeps it in the attribute's
		/// Identity property.
		/// </summary>
		public CallbackIdentityAttribute(int callbackNum) { }
	}

	public static class Constants
	{
		public const uint k_unServerFlagActive = 0x01;
		public const uint k_unServerFlagSecure = 0x02;
		public const uint k_unServerFlagDedicated = 0x04;
		public const uint k_unServerFlagPassworded = 0x10;
		public const int k_cbMaxGameServerTags = 128;
		public const int k_cchMaxRichPresenceKeys = 20;
		public const int k_cchMaxRichPresenceKeyLength = 64;
		public const int k_cchMaxRichPresenceValueLength = 256;
		public const int k_cLeaderboardDetailsMax = 64;
		public const ulong k_uAPICallInvalid = 0;
	}

	[Serializable]
	public struct AccountID_t : IEquatable<AccountID_t>
	{
		public uint m_AccountID;
		public AccountID_t(uint value) { m_AccountID = value; }
		public override string ToString() => m_AccountID.ToString();
		public override bool Equals(object other) => other is AccountID_t o && o.m_AccountID == m_AccountID;
		public bool Equals(AccountID_t other) => other.m_AccountID == m_AccountID;
		public override int GetHashCode() => m_AccountID.GetHashCode();
	}

	/// <summary>64-bit Steam id: universe (8 bits) | account type (4) | instance (20) | account id (32).</summary>
	[Serializable]
	public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();
		public static readonly CSteamID OutofDateGS = new CSteamID(new AccountID_t(0), 0, EUniverse.k_EUniverseInvalid, EAccountType.k_EAccountTypeInvalid);

		internal const uint LobbyInstanceFlag = 0x40000;

		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

		public CSteamID(AccountID_t unAccountID, uint unAccountInstance, EUniverse eUniverse, EAccountType eAccountType)
		{
			m_SteamID = ((ulong)((uint)eUniverse & 0xFF) << 56) | ((ulong)((uint)eAccountType & 0xF) << 52)
				| ((ulong)(unAccountInstance & 0xFFFFF) << 32) | unAccountID.m_AccountID;
		}

		public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF));
		public uint GetUnAccountInstance() => (uint)((m_SteamID >> 32) & 0xFFFFF);
		public EAccountType GetEAccountType() => (EAccountType)((m_SteamID >> 52) & 0xF);
		public EUniverse GetEUniverse() => (EUniverse)((m_SteamID >> 56) & 0xFF);


		public bool IsValid()
		{
			EAccountType type = GetEAccountType();
			EUniverse universe = GetEUniverse();
			if (type <= EAccountType.k_EAccountTypeInvalid || type >= EAccountType.k_EAccountTypeMax) return false;
			if (universe <= EUniverse.k_EUniverseInvalid || universe >= EUniverse.k_EUniverseMax) return false;
			if (type == EAccountType.k_EAccountTypeIndividual && (GetAccountID().m_AccountID == 0 || GetUnAccountInstance() > 4)) return false;
			if (type == EAccountType.k_EAccountTypeClan && (GetAccountID().m_AccountID == 0 || GetUnAccountInstance() != 0)) return false;
			if (type == EAccountType.k_EAccountTypeGameServer && GetAccountID().m_AccountID == 0) return false;
			return true;
		}

		public override string ToString() => m_SteamID.ToString();
		public override bool Equals(object other) => other is CSteamID o && o.m_SteamID == m_SteamID;
		public bool Equals(CSteamID other) => other.m_SteamID == m_SteamID;
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public int CompareTo(CSteamID other) => m_SteamID.CompareTo(other.m_SteamID);
		public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
		public static bool operator !=(CSteamID x, CSteamID y) => x.m_SteamID != y.m_SteamID;
	}

	/// <summary>Game id: for a plain app it is the app id in the low 24 bits, type 0.</summary>
	[Serializable]
	public struct CGameID : IEquatable<CGameID>
	{
		public ulong m_GameID;

		public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId & 0xFFFFFFu; }

		public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFF));

		public override string ToString() => m_GameID.ToString();
		public override bool Equals(object other) => other is CGameID o && o.m_GameID == m_GameID;
		public bool Equals(CGameID other) => other.m_GameID == m_GameID;
		public override int GetHashCode() => m_GameID.GetHashCode();
		public static explicit operator ulong(CGameID that) => that.m_GameID;
	}

	[Serializable]
	public struct AppId_t : IEquatable<AppId_t>, IComparable<AppId_t>
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public override string ToString() => m_AppId.ToString();
		public override bool Equals(object other) => other is AppId_t o && o.m_AppId == m_AppId;
		public bool Equals(AppId_t other) => other.m_AppId == m_AppId;
		public override int GetHashCode() => m_AppId.GetHashCode();
		public int CompareTo(AppId_t other) => m_AppId.CompareTo(other.m_AppId);
		public static bool operator ==(AppId_t x, AppId_t y) => x.m_AppId == y.m_AppId;
		public static bool operator !=(AppId_t x, AppId_t y) => x.m_AppId != y.m_AppId;
	}

	[Serializable]
	public struct HAuthTicket : IEquatable<HAuthTicket>
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);
		public uint m_HAuthTicket;
		public HAuthTicket(uint value) { m_HAuthTicket = value; }
		public override string ToString() => m_HAuthTicket.ToString();
		public override bool Equals(object other) => other is HAuthTicket o && o.m_HAuthTicket == m_HAuthTicket;
		public bool Equals(HAuthTicket other) => other.m_HAuthTicket == m_HAuthTicket;
		public override int GetHashCode() => m_HAuthTicket.GetHashCode();
		public static bool operator ==(HAuthTicket x, HAuthTicket y) => x.m_HAuthTicket == y.m_HAuthTicket;
		public static bool operator !=(HAuthTicket x, HAuthTicket y) => x.m_HAuthTicket != y.m_HAuthTicket;
	}

	public struct HServerListRequest : IEquatable<HServerListRequest>
	{
		public static readonly HServerListRequest Invalid = new HServerListRequest(IntPtr.Zero);
		public IntPtr m_HServerListRequest;
		public HServerListRequest(IntPtr value) { m_HServerListRequest = value; }
		public override string ToString() => m_HServerListRequest.ToString();
		public override bool Equals(object other) => other is HServerListRequest o && o.m_HServerListRequest == m_HServerListRequest;
		public bool Equals(HServerListRequest other) => other.m_HServerListRequest == m_HServerListRequest;
		public override int GetHashCode() => m_HServerListRequest.GetHashCode();
		public static bool operator ==(HServerListRequest x, HServerListRequest y) => x.m_HServerListRequest == y.m_HServerListRequest;
		public static bool operator !=(HServerListRequest x, HServerListRequest y) => x.m_HServerListRequest != y.m_HServerListRequest;
	}

	public struct HServerQuery : IEquatable<HServerQuery>
	{
		public static readonly HServerQuery Invalid = new HServerQuery(-1);
		public int m_HServerQuery;
		public HServerQuery(int value) { m_HServerQuery = value; }
		public override string ToString() => m_HServerQuery.ToString();
		public override bool Equals(object other) => other is HServerQuery o && o.m_HServerQuery == m_HServerQuery;
		public bool Equals(HServerQuery other) => other.m_HServerQuery == m_HServerQuery;
		public override int GetHashCode() => m_HServerQuery.GetHashCode();
		public static bool operator ==(HServerQuery x, HServerQuery y) => x.m_HServerQuery == y.m_HServerQuery;
		public static bool operator !=(HServerQuery x, HServerQuery y) => x.m_HServerQuery != y.m_HServerQuery;
	}

	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(Constants.k_uAPICallInvalid);
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public override string ToString() => m_SteamAPICall.ToString();
		public override bool Equals(object other) => other is SteamAPICall_t o && o.m_SteamAPICall == m_SteamAPICall;
		public bool Equals(SteamAPICall_t other) => other.m_SteamAPICall == m_SteamAPICall;
		public override int GetHashCode() => m_SteamAPICall.GetHashCode();
		public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) => x.m_SteamAPICall == y.m_SteamAPICall;
		public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) => x.m_SteamAPICall != y.m_SteamAPICall;
	}

	public struct SteamLeaderboard_t : IEquatable<SteamLeaderboard_t>
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
		public override string ToString() => m_SteamLeaderboard.ToString();
		public override bool Equals(object other) => other is SteamLeaderboard_t o && o.m_SteamLeaderboard == m_SteamLeaderboard;
		public bool Equals(SteamLeaderboard_t other) => other.m_SteamLeaderboard == m_SteamLeaderboard;
		public override int GetHashCode() => m_SteamLeaderboard.GetHashCode();
	}

	public struct SteamLeaderboardEntries_t : IEquatable<SteamLeaderboardEntries_t>
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
		public override string ToString() => m_SteamLeaderboardEntries.ToString();
		public override bool Equals(object other) => other is SteamLeaderboardEntries_t o && o.m_SteamLeaderboardEntries == m_SteamLeaderboardEntries;
		public bool Equals(SteamLeaderboardEntries_t other) => other.m_SteamLeaderboardEntries == m_SteamLeaderboardEntries;
		public override int GetHashCode() => m_SteamLeaderboardEntries.GetHashCode();
	}

	public struct ControllerHandle_t : IEquatable<ControllerHandle_t>
	{
		public ulong m_ControllerHandle;
		public override string ToString() => m_ControllerHandle.ToString();
		public override bool Equals(object other) => other is ControllerHandle_t o && o.m_ControllerHandle == m_ControllerHandle;
		public bool Equals(ControllerHandle_t other) => other.m_ControllerHandle == m_ControllerHandle;
		public override int GetHashCode() => m_ControllerHandle.GetHashCode();
	}

	public struct ControllerActionSetHandle_t : IEquatable<ControllerActionSetHandle_t>
	{
		public ulong m_ControllerActionSetHandle;
		public ControllerActionSetHandle_t(ulong value) { m_ControllerActionSetHandle = value; }
		public override string ToString() => m_ControllerActionSetHandle.ToString();
		public override bool Equals(object other) => other is ControllerActionSetHandle_t o && o.m_ControllerActionSetHandle == m_ControllerActionSetHandle;
		public bool Equals(ControllerActionSetHandle_t other) => other.m_ControllerActionSetHandle == m_ControllerActionSetHandle;
		public override int GetHashCode() => m_ControllerActionSetHandle.GetHashCode();
		public static bool operator ==(ControllerActionSetHandle_t x, ControllerActionSetHandle_t y) => x.m_ControllerActionSetHandle == y.m_ControllerActionSetHandle;
		public static bool operator !=(ControllerActionSetHandle_t x, ControllerActionSetHandle_t y) => x.m_ControllerActionSetHandle != y.m_ControllerActionSetHandle;
	}

	public struct ControllerDigitalActionHandle_t : IEquatable<ControllerDigitalActionHandle_t>
	{
		public ulong m_ControllerDigitalActionHandle;
		public ControllerDigitalActionHandle_t(ulong value) { m_ControllerDigitalActionHandle = value; }
		public override string ToString() => m_ControllerDigitalActionHandle.ToString();
		public override bool Equals(object other) => other is ControllerDigitalActionHandle_t o && o.m_ControllerDigitalActionHandle == m_ControllerDigitalActionHandle;
		public bool Equals(ControllerDigitalActionHandle_t other) => other.m_ControllerDigitalActionHandle == m_ControllerDigitalActionHandle;
		public override int GetHashCode() => m_ControllerDigitalActionHandle.GetHashCode();
	}

	public struct ControllerAnalogActionHandle_t : IEquatable<ControllerAnalogActionHandle_t>
	{
		public ulong m_ControllerAnalogActionHandle;
		public ControllerAnalogActionHandle_t(ulong value) { m_ControllerAnalogActionHandle = value; }
		public override string ToString() => m_ControllerAnalogActionHandle.ToString();
		public override bool Equals(object other) => other is ControllerAnalogActionHandle_t o && o.m_ControllerAnalogActionHandle == m_ControllerAnalogActionHandle;
		public bool Equals(ControllerAnalogActionHandle_t other) => other.m_ControllerAnalogActionHandle == m_ControllerAnalogActionHandle;
		public override int GetHashCode() => m_ControllerAnalogActionHandle.GetHashCode();
		public static bool operator ==(ControllerAnalogActionHandle_t x, ControllerAnalogActionHandle_t y) => x.m_ControllerAnalogActionHandle == y.m_ControllerAnalogActionHandle;
		public static bool operator !=(ControllerAnalogActionHandle_t x, ControllerAnalogActionHandle_t y) => x.m_ControllerAnalogActionHandle != y.m_ControllerAnalogActionHandle;
	}
}
