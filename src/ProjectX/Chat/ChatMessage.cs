/*
 * Carries one chat record between server and clients. SendPlayerChatInfo sends from a client to
 * the server, or from the server straight to all clients. On the server, the message is checked
 * against the sending connection and rebroadcast to every client; on the dedicated path,
 * TakeAction also raises the ChatMessage event locally. Byte arrays handed back through
 * ReturnMemory go into a shared static queue, capped at 50, for GetMessageBuffer to reuse.
 */
namespace ProjectX.Chat
{
    using ProjectX.EventSystem;
    using ProjectX.Networking;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine.Networking;
    using EventHandler = Opsive.ThirdPersonController.EventHandler;

    [Serializable]
    public class ChatMessage : GenericMessage
    {
        /// <summary>
        /// Shared by every ChatMessage instance.
        /// </summary>
        [NonSerialized]
        private static Queue<byte[]> oldDataHolder = new Queue<byte[]>();
        private ChatRecord chatInfo;

        public ChatMessage(ChatRecord inRecord)
        {
            this.chatInfo = inRecord;
        }

        public ChatMessage(BinaryReader r)
        {
            this.Read(r);
        }

        /// <summary>
        /// A message whose record names a player the connection does not control is dropped without
        /// any log.
        /// </summary>
        public override void DedicatedTakeAction(NetworkConnection conn)
        {
            if (!this.IsFromConnection(conn))
            {
                return;
            }
            this.GenericServerAction();
            this.TakeAction();
        }

        /// <summary>
        /// A null connection counts as local and passes. Otherwise the record's PlayerID must match
        /// a valid player controller on the connection or an object the client owns. A message
        /// without a record fails.
        /// </summary>
        private bool IsFromConnection(NetworkConnection conn)
        {
            if (conn == null)
            {
                return true;
            }
            if (this.chatInfo == null)
            {
                return false;
            }
            NetworkInstanceId senderId = new NetworkInstanceId(this.chatInfo.PlayerID);
            foreach (PlayerController controller in conn.playerControllers)
            {
                if (controller.IsValid && (controller.unetView.netId == senderId))
                {
                    return true;
                }
            }
            return ((conn.clientOwnedObjects != null) && conn.clientOwnedObjects.Contains(senderId));
        }

        /// <summary>
        /// The rebroadcast wraps the same record in a new message.
        /// </summary>
        private void GenericServerAction()
        {
            ChatMessage msg = new ChatMessage(this.chatInfo);
            MessageNetworkManager.Instance.SendGenericMessageToClients(msg);
        }

        /// <summary>
        /// Returns null when the pool is empty.
        /// </summary>
        internal override byte[] GetMessageBuffer()
        {
            byte[] buffer = null;
            if (oldDataHolder.Count > 0)
            {
                buffer = oldDataHolder.Dequeue();
            }
            return buffer;
        }

        internal override MessageTypes GetMessageWriteType()
        {
            return MessageTypes.Chat;
        }

        /// <summary>
        /// Relays only when a client is also running in this process. Unlike the dedicated path, it
        /// does not call TakeAction here.
        /// </summary>
        public override void HostTakeAction(NetworkConnection conn)
        {
            if (NetworkClient.active && this.IsFromConnection(conn))
            {
                this.GenericServerAction();
            }
        }

        internal static void SendPlayerChatInfo(ChatRecord inRecord)
        {
            ChatMessage msg = new ChatMessage(inRecord);
            SendPlayerChatInfo(msg);
        }

        internal static void SendPlayerChatInfo(ChatMessage msg)
        {
            if (NetworkServer.active)
            {
                MessageNetworkManager.Instance.SendGenericMessageToClients(msg);
            }
            else
            {
                MessageNetworkManager.Instance.SendGenericMessageToServer(msg);
            }
        }

        /// <summary>
        /// Once 50 buffers are pooled, further returned arrays are dropped.
        /// </summary>
        internal override void ReturnMemory(byte[] oldData)
        {
            if (oldDataHolder.Count < 50)
            {
                oldDataHolder.Enqueue(oldData);
            }
        }

        /// <summary>
        /// Needs a record; its PlayerID and Message become the event arguments.
        /// </summary>
        public override void TakeAction()
        {
            EventHandler.ExecuteEvent<uint, string>(Events.GetEventIDString(ProjectX.EventSystem.EventID.ChatMessage), this.chatInfo.PlayerID, this.chatInfo.Message);
        }

        public void Read(BinaryReader r)
        {
            this.chatInfo = new ChatRecord(r);
        }

        /// <summary>
        /// The payload is the record alone, and Read must consume it in the same order.
        /// </summary>
        internal override void WriteBytesToStream(MemoryStream stream, BinaryWriter writer)
        {
            this.chatInfo.Write(writer);
        }
    }
}
