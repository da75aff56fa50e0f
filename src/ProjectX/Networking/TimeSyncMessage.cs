/*
 * Sends a message to the server and back to estimate how far the server's network clock is ahead
 * of this client's. The client stamps clientTime and sends the message. The server stamps
 * serverTime and returns the same message to the sender's connection. On its return, TakeAction
 * treats half the round trip as the one-way delay and stores the resulting offset in UNetManager.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Networking
{
	[Serializable]
	class TimeSyncMessage : GenericMessage
	{
		double clientTime;
		double serverTime;

        public TimeSyncMessage()
        {

        }

		public override void TakeAction()
		{
			double newTime = Network.time;
			double latency = newTime - clientTime;
			// Example: sent at 10.0, stamped 50.0 by the server and received at 10.2 gives latency
			// 0.2 and an offset of 50.1 - 10.2 = 39.9.
			double extra = (serverTime + latency * 0.5f) - newTime;
			UNetManager.Instance.NetTimeOffset = extra;
		}
		internal static void SendTimeSyncRequest()
		{
			// Nothing is sent unless a client is active and UNetManager holds one.
			if (NetworkClient.active)
			{
				if (UNetManager.Instance.client != null)
				{
					TimeSyncMessage timeSyncMessage = new TimeSyncMessage();
					timeSyncMessage.clientTime = Network.time;
					MessageNetworkManager.Instance.SendGenericMessageToServer(timeSyncMessage);
				}
			}
		}

		public override void HostTakeAction(NetworkConnection conn)
		{
			//server side
			serverTime = Network.time;
			MessageNetworkManager.Instance.SendGenericMessageToConnection(this, conn.connectionId);
		}

		public override void DedicatedTakeAction(NetworkConnection conn)
		{
			// A dedicated server answers the same way a host does.
			HostTakeAction(conn);
		}

		internal override void ReturnMemory(byte[] oldData)
		{ }

		internal override void WriteBytesToStream(MemoryStream stream, BinaryWriter writer)
		{
			SerializeBasic<TimeSyncMessage>(this, stream);
		}
	}
}
