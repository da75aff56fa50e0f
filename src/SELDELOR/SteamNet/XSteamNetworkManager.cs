/*
 * Sends and receives SteamMessage objects as reliable Steam peer-to-peer packets, serialized with
 * BinaryFormatter. Outgoing messages use the game-server networking interface while it is
 * connected, and the client interface otherwise. ReadSteamMessages polls the client queue, the
 * game-server queue, or both. Each packet is deserialized, stamped with the Steam id that sent it,
 * and acted on through TakeAction. The constructor registers client and game-server callbacks that
 * accept every incoming session request and log failed connections.
 */
using Steamworks;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using ProjectX.Networking;
using ProjectX.Matchmaking;
using SELDELOR.Utils;

namespace SELDELOR.SteamNet
{
	internal class XSteamNetworkManager
	{
		/// <summary>
		/// Gates only the session callback logs; packet reads log through
		/// SteamManager.Instance.DebugEnabled instead.
		/// </summary>
		public static bool debugOn = false;

		protected Callback<P2PSessionConnectFail_t> m_CallbackP2PSessionConnectFail;
		protected Callback<P2PSessionRequest_t> m_CallbackP2PSessionRequest;
		protected Callback<P2PSessionConnectFail_t> m_CallbackP2PSessionConnectFailServer;
		protected Callback<P2PSessionRequest_t> m_CallbackP2PSessionRequestServer;

		/// <summary>
		/// Client and game-server events are dispatched separately, so each callback type is
		/// registered twice, and the fields keep all four referenced for this instance's lifetime.
		/// </summary>
		internal XSteamNetworkManager()
		{
			m_CallbackP2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(P2PSessionConnectFailed);
			m_CallbackP2PSessionRequest = Callback<P2PSessionRequest_t>.Create(P2PSessionRequested);
			m_CallbackP2PSessionConnectFailServer = Callback<P2PSessionConnectFail_t>.CreateGameServer(P2PSessionConnectFailedServer);
			m_CallbackP2PSessionRequestServer = Callback<P2PSessionRequest_t>.CreateGameServer(P2PSessionRequestedServer);
		}

		internal static void SendMessage(ulong targetID, SteamMessage msg)
		{
			SendMessage(new CSteamID(targetID), msg);
		}

		private static void SendMessage(CSteamID targetID, SteamMessage msg)
		{
			var data = Serialize(msg);

			// The game server takes priority: when it is connected, packets go out under its
			// identity; if neither server nor client is available, the message is silently
			// dropped.
			if (SteamManager.GameSteamServer.Connected)
			{
				SteamGameServerNetworking.SendP2PPacket(targetID, data, (uint)data.Length, EP2PSend.k_EP2PSendReliable);
			}
			else if (SteamManager.Initialized)
			{
				SteamNetworking.SendP2PPacket(targetID, data, (uint)data.Length, EP2PSend.k_EP2PSendReliable);
			}
		}

		internal void CloseConnection(ulong targetID)
		{
			CloseConnection(new CSteamID(targetID));
		}

		private void CloseConnection(CSteamID targetID)
		{
			// The client session is always closed, the server session only while the game server
			// is connected.
			SteamNetworking.CloseP2PSessionWithUser(targetID);
			if (SteamManager.GameSteamServer.Connected)
			{
				SteamGameServerNetworking.CloseP2PSessionWithUser(targetID);
			}
		}

		/// <summary>
		/// Both queues may be drained in one call when the client and the game server are active
		/// together.
		/// </summary>
		internal void ReadSteamMessages()
		{
			if (SteamManager.Initialized)
			{
				ReadClientMessages();
			}
			if (SteamManager.GameSteamServer.Connected)
			{
				ReadServerMessages();
			}
		}

		private void ReadClientMessages()
		{
			uint msgSize = 0;
			// IsP2PPacketAvailable reports the next packet's size, so each buffer is allocated to
			// fit exactly, and the loop empties the whole queue before returning.
			while (SteamNetworking.IsP2PPacketAvailable(out msgSize))
			{
				if (SteamManager.Instance && SteamManager.Instance.DebugEnabled) Debug.LogFormat("SteamAPI ReadClientMessages msgSize {0}", msgSize);

				var data = new byte[msgSize];

				// Read data
				CSteamID remoteID;
				uint bytesRead;
				if (SteamNetworking.ReadP2PPacket(data, msgSize, out bytesRead, out remoteID))
				{
					var msg = DeserializeMessage<SteamMessage>(data);
					// Null covers any exception inside DeserializeMessage, including a payload
					// that is not a SteamMessage.
					if (msg != null)
					{
						// Steam's id of the sending peer, not the one the message names.
						msg.senderID = remoteID.m_SteamID;
						msg.TakeAction();
					}
					else
					{
						DebugLog.LogError(MatchmakingManager.Instance, "Failed to read steam p2p message");
					}
				}
			}
		}

		private void ReadServerMessages()
		{
			uint msgSize = 0;
			// Same flow as the client reader, but on the game-server queue.
			while (SteamGameServerNetworking.IsP2PPacketAvailable(out msgSize))
			{
				if (SteamManager.Instance && SteamManager.Instance.DebugEnabled) Debug.LogFormat("SteamAPI ReadServerMessages msgSize {0}", msgSize);

				var data = new byte[msgSize];

				// Read data
				CSteamID remoteID;
				uint bytesRead;
				if (SteamGameServerNetworking.ReadP2PPacket(data, msgSize, out bytesRead, out remoteID))
				{
					var msg = DeserializeMessage<SteamMessage>(data);
					if (msg != null)
					{
						// Steam's id of the sending peer, not the one the message names.
						msg.senderID = remoteID.m_SteamID;
						msg.TakeAction();
					}
					else
					{
						DebugLog.LogError(MatchmakingManager.Instance, "Failed to read steam p2p message");
					}
				}
			}
		}

		void P2PSessionConnectFailed(P2PSessionConnectFail_t callbackInfo)
		{
			if(debugOn) Debug.LogFormat("P2PSessionConnectFailed steamuser {0}", callbackInfo.m_steamIDRemote);
		}

		void P2PSessionConnectFailedServer(P2PSessionConnectFail_t callbackInfo)
		{
			if (debugOn) Debug.LogFormat("P2PSessionConnectFailedServer steamuser {0}", callbackInfo.m_steamIDRemote);
		}

		void P2PSessionRequested(P2PSessionRequest_t callbackInfo)
		{
			if (debugOn) Debug.LogFormat("P2PSessionRequested steamuser {0}", callbackInfo.m_steamIDRemote);
			// Every request is accepted with no check on the remote id.
			SteamNetworking.AcceptP2PSessionWithUser(callbackInfo.m_steamIDRemote);
		}

		void P2PSessionRequestedServer(P2PSessionRequest_t callbackInfo)
		{
			if (debugOn) Debug.LogFormat("P2PSessionRequestedServer steamuser {0}", callbackInfo.m_steamIDRemote);
			SteamGameServerNetworking.AcceptP2PSessionWithUser(callbackInfo.m_steamIDRemote);
		}

		/// <summary>
		/// Returns null instead of throwing; the error is logged with the object's ToString.
		/// </summary>
		public static byte[] Serialize<T>(T obj)
		{
			byte[] ba = null;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(memoryStream, obj);
					ba = memoryStream.ToArray();
					memoryStream.Close();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Serialize failed on type" + obj.ToString() + " with error:" + ex.ToString());
			}
			return ba;
		}

		public static T DeserializeMessage<T>(byte[] input) where T : SteamMessage
		{
			T t = null;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(input))
				{
					System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
					// BinaryFormatter consults the Binder to map the type names in the stream to
					// actual types before building objects.
					formatter.Binder = new SELDELOR.SteamLobby.SteamLobbyUtility.SteamMessageBinder();
					// If the payload is another type, the cast throws InvalidCastException, which
					// is caught below, and null is returned.
					t = (T)formatter.Deserialize(memoryStream);
					memoryStream.Close();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("DeserializeMessage failed with error:" + ex.ToString());
			}
			return t;
		}
	}
}
