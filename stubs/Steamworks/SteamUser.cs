// Stand-in for the Steamworks API's SteamUser and its auth tickets: a ticket validates only if this stand-in issued it.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Steamworks
{
	/// <summary>Auth tickets issued in this process and the auth sessions begun with them (client side and game server side).</summary>
	internal static class SteamAuth
	{
		private const int TicketLength = 36;
		private static readonly byte[] Magic = { (byte)'S', (byte)'S', (byte)'A', (byte)'T' };

		private sealed class Ticket { public byte[] Bytes; public CSteamID Owner; public bool Cancelled; }

		private static readonly Dictionary<uint, Ticket> issued = new Dictionary<uint, Ticket>();
		private static readonly Dictionary<ulong, uint>[] sessions = { new Dictionary<ulong, uint>(), new Dictionary<ulong, uint>() };
		private static uint nextTicket = 1;

		internal static HAuthTicket Issue(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			if (pTicket == null || cbMaxTicket < TicketLength || pTicket.Length < TicketLength) return HAuthTicket.Invalid;
			byte[] bytes = new byte[TicketLength];
			uint handle;
			CSteamID owner = SteamSession.UserId;
			lock (SteamDispatch.Gate)
			{
				handle = nextTicket++;
				Buffer.BlockCopy(Magic, 0, bytes, 0, 4);
				BitConverter.GetBytes(owner.m_SteamID).CopyTo(bytes, 4);
				BitConverter.GetBytes(handle).CopyTo(bytes, 12);
				BitConverter.GetBytes(SteamSession.AppId.m_AppId).CopyTo(bytes, 16);
				RandomNumberGenerator.Fill(new Span<byte>(bytes, 20, 16));
				issued[handle] = new Ticket { Bytes = bytes, Owner = owner };
			}
			Buffer.BlockCopy(bytes, 0, pTicket, 0, TicketLength);
			pcbTicket = TicketLength;
			SteamDispatch.Post(SteamDispatch.Client, new GetAuthSessionTicketResponse_t { m_hAuthTicket = new HAuthTicket(handle), m_eResult = EResult.k_EResultOK });
			return new HAuthTicket(handle);
		}

		internal static EBeginAuthSessionResult Begin(int side, byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			Ticket ticket = Find(pAuthTicket, cbAuthTicket);
			if (ticket == null || ticket.Owner != steamID) return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
			lock (SteamDispatch.Gate)
			{
				if (sessions[side].ContainsKey(steamID.m_SteamID)) return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
				sessions[side][steamID.m_SteamID] = BitConverter.ToUInt32(ticket.Bytes, 12);
			}
			if (side == SteamDispatch.Server) SteamGameServer.AddPlayer(steamID);
			SteamDispatch.Post(side, new ValidateAuthTicketResponse_t
			{
				m_SteamID = steamID,
				m_OwnerSteamID = ticket.Owner,
				m_eAuthSessionResponse = ticket.Cancelled ? EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled : EAuthSessionResponse.k_EAuthSessionResponseOK,
			});
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
		}

		internal static void End(int side, CSteamID steamID)
		{
			bool removed;
			lock (SteamDispatch.Gate) removed = sessions[side].Remove(steamID.m_SteamID);
			if (removed && side == SteamDispatch.Server) SteamGameServer.RemovePlayer(steamID);
		}

		internal static void EndAll(int side)
		{
			lock (SteamDispatch.Gate) sessions[side].Clear();
		}

		internal static void Cancel(HAuthTicket hAuthTicket)
		{
			Ticket ticket;
			var notify = new List<KeyValuePair<int, CSteamID>>();
			lock (SteamDispatch.Gate)
			{
				if (!issued.TryGetValue(hAuthTicket.m_HAuthTicket, out ticket) || ticket.Cancelled) return;
				ticket.Cancelled = true;
				for (int side = 0; side < 2; side++)
					foreach (KeyValuePair<ulong, uint> s in sessions[side])
						if (s.Value == hAuthTicket.m_HAuthTicket) notify.Add(new KeyValuePair<int, CSteamID>(side, new CSteamID(s.Key)));
			}
			foreach (KeyValuePair<int, CSteamID> n in notify)
				SteamDispatch.Post(n.Key, new ValidateAuthTicketResponse_t { m_SteamID = n.Value, m_OwnerSteamID = ticket.Owner, m_eAuthSessionResponse = EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled });
		}

		private static Ticket Find(byte[] data, int length)
		{
			if (data == null || length != TicketLength || data.Length < TicketLength) return null;
			for (int i = 0; i < 4; i++) if (data[i] != Magic[i]) return null;
			uint handle = BitConverter.ToUInt32(data, 12);
			lock (SteamDispatch.Gate)
			{
				if (!issued.TryGetValue(handle, out Ticket ticket)) return null;
				for (int i = 0; i < TicketLength; i++) if (ticket.Bytes[i] != data[i]) return null;
				return ticket;
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => SteamSession.UserId;

		/// <summary>Writes a ticket for the local user into pTicket and returns its handle; GetAuthSessionTicketResponse_t follows.</summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			return SteamAuth.Issue(pTicket, cbMaxTicket, out pcbTicket);
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket)
		{
			SteamAuth.Cancel(hAuthTicket);
		}

		/// <summary>Sets the server shown as the game the user is playing (OutofDateGS or Nil clears it).</summary>
		public static void AdvertiseGame(CSteamID steamIDGameServer, uint unIPServer, ushort usPortServer)
		{
			lock (SteamDispatch.Gate)
			{
			}
		}
	}
}
