// Stand-in for the Steamworks API's P2P networking (SteamNetworking and SteamGameServerNetworking): packets travel between the local user and the game server of this process.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>Packet queues keyed by the recipient's Steam id; a packet sent to an id is read by that side.</summary>
	internal static class SteamNetworkingCore
	{
		private const int MaxUnreliable = 1200;
		private const int MaxReliable = 1024 * 1024;

		private sealed class Packet { public ulong From; public byte[] Data; public int Channel; }

		private static readonly Dictionary<ulong, List<Packet>> inbox = new Dictionary<ulong, List<Packet>>();
		private static readonly Dictionary<ulong, HashSet<ulong>> accepted = new Dictionary<ulong, HashSet<ulong>>();
		private static readonly Dictionary<ulong, HashSet<ulong>> requested = new Dictionary<ulong, HashSet<ulong>>();

		private static CSteamID Self(int side) => side == SteamDispatch.Server ? SteamGameServer.GetSteamID() : SteamSession.UserId;

		private static int SideOf(CSteamID id)
		{
			if (SteamGameServer.IsOwnId(id)) return SteamDispatch.Server;
			if (id == SteamSession.UserId) return SteamDispatch.Client;
			return -1;
		}

		private static HashSet<ulong> Set(Dictionary<ulong, HashSet<ulong>> map, ulong key)
		{
			if (!map.TryGetValue(key, out HashSet<ulong> set)) map[key] = set = new HashSet<ulong>();
			return set;
		}

		internal static bool Send(int side, CSteamID remote, byte[] data, uint cubData, EP2PSend eP2PSendType, int channel)
		{
			CSteamID self = Self(side);
			if (self == CSteamID.Nil || !remote.IsValid() || data == null) return false;
			bool reliable = eP2PSendType == EP2PSend.k_EP2PSendReliable || eP2PSendType == EP2PSend.k_EP2PSendReliableWithBuffering;
			if (cubData > (reliable ? MaxReliable : MaxUnreliable)) return false;
			// The sender may name more bytes than the array holds (the game passes Length + 1); the rest reads as zero.
			byte[] bytes = new byte[cubData];
			Buffer.BlockCopy(data, 0, bytes, 0, (int)Math.Min(cubData, (uint)data.Length));
			int target = SideOf(remote);
			bool askTarget = false;
			lock (SteamDispatch.Gate)
			{
				Set(accepted, self.m_SteamID).Add(remote.m_SteamID);
				if (target >= 0)
				{
					if (!inbox.TryGetValue(remote.m_SteamID, out List<Packet> queue)) inbox[remote.m_SteamID] = queue = new List<Packet>();
					queue.Add(new Packet { From = self.m_SteamID, Data = bytes, Channel = channel });
					if (!Set(accepted, remote.m_SteamID).Contains(self.m_SteamID)) askTarget = Set(requested, remote.m_SteamID).Add(self.m_SteamID);
				}
			}
			if (target < 0)
				SteamDispatch.Post(side, new P2PSessionConnectFail_t { m_steamIDRemote = remote });
			else if (askTarget)
				SteamDispatch.Post(target, new P2PSessionRequest_t { m_steamIDRemote = self });
			return true;
		}

		private static Packet Next(ulong self, int channel, bool take)
		{
			if (!inbox.TryGetValue(self, out List<Packet> queue)) return null;
			accepted.TryGetValue(self, out HashSet<ulong> allowed);
			for (int i = 0; i < queue.Count; i++)
			{
				Packet p = queue[i];
				if (p.Channel != channel || allowed == null || !allowed.Contains(p.From)) continue;
				if (take) queue.RemoveAt(i);
				return p;
			}
			return null;
		}

		internal static bool IsAvailable(int side, out uint pcubMsgSize, int channel)
		{
			lock (SteamDispatch.Gate)
			{
				Packet p = Next(Self(side).m_SteamID, channel, false);
				pcubMsgSize = p == null ? 0 : (uint)p.Data.Length;
				return p != null;
			}
		}

		internal static bool Read(int side, byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int channel)
		{
			Packet p;
			lock (SteamDispatch.Gate) p = Next(Self(side).m_SteamID, channel, true);
			pcubMsgSize = 0;
			psteamIDRemote = CSteamID.Nil;
			if (p == null || pubDest == null) return false;
			int count = (int)Math.Min(Math.Min(cubDest, (uint)pubDest.Length), (uint)p.Data.Length);
			Buffer.BlockCopy(p.Data, 0, pubDest, 0, count);
			pcubMsgSize = (uint)count;
			psteamIDRemote = new CSteamID(p.From);
			return true;
		}

		internal static bool Accept(int side, CSteamID remote)
		{
			ulong self = Self(side).m_SteamID;
			lock (SteamDispatch.Gate)
			{
				Set(requested, self).Remove(remote.m_SteamID);
				Set(accepted, self).Add(remote.m_SteamID);
				return true;
			}
		}

		internal static bool Close(int side, CSteamID remote)
		{
			ulong self = Self(side).m_SteamID;
			lock (SteamDispatch.Gate)
			{
				bool had = Set(accepted, self).Remove(remote.m_SteamID);
				had |= Set(requested, self).Remove(remote.m_SteamID);
				if (inbox.TryGetValue(self, out List<Packet> queue)) had |= queue.RemoveAll(p => p.From == remote.m_SteamID) > 0;
				return had;
			}
		}

		/// <summary>Forgets the sessions and packets of a side whose id goes away (game server logged off or shut down).</summary>
		internal static void DropEndpoint(int side)
		{
			ulong self = Self(side).m_SteamID;
			if (self == 0) return;
			lock (SteamDispatch.Gate)
			{
				inbox.Remove(self);
				accepted.Remove(self);
				requested.Remove(self);
			}
		}
	}

	public static class SteamNetworking
	{
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
			=> SteamNetworkingCore.Send(SteamDispatch.Client, steamIDRemote, pubData, cubData, eP2PSendType, nChannel);

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
			=> SteamNetworkingCore.IsAvailable(SteamDispatch.Client, out pcubMsgSize, nChannel);

		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
			=> SteamNetworkingCore.Read(SteamDispatch.Client, pubDest, cubDest, out pcubMsgSize, out psteamIDRemote, nChannel);

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) => SteamNetworkingCore.Accept(SteamDispatch.Client, steamIDRemote);

		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote) => SteamNetworkingCore.Close(SteamDispatch.Client, steamIDRemote);
	}

	public static class SteamGameServerNetworking
	{
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
			=> SteamNetworkingCore.Send(SteamDispatch.Server, steamIDRemote, pubData, cubData, eP2PSendType, nChannel);

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
			=> SteamNetworkingCore.IsAvailable(SteamDispatch.Server, out pcubMsgSize, nChannel);

		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
			=> SteamNetworkingCore.Read(SteamDispatch.Server, pubDest, cubDest, out pcubMsgSize, out psteamIDRemote, nChannel);

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) => SteamNetworkingCore.Accept(SteamDispatch.Server, steamIDRemote);

		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote) => SteamNetworkingCore.Close(SteamDispatch.Server, steamIDRemote);
	}
}
