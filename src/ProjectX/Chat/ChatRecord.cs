/*
 * Holds a sender's network id and chat text, and writes them to a binary stream as a 32-bit
 * unsigned id followed by a length-prefixed string. Read must take them back in that same order.
 */
namespace ProjectX.Chat
{
    using System;
    using System.IO;

    [Serializable]
    public class ChatRecord
    {
        /// <summary>
        /// The sender's network instance id, which ChatMessage checks against the sending
        /// connection.
        /// </summary>
        private uint playerID;
        private string message = string.Empty;

        public ChatRecord()
        {
        }

        internal ChatRecord(uint netID, string msg)
        {
            this.SetUp(netID, msg);
        }

        internal ChatRecord(BinaryReader r)
        {
            this.Read(r);
        }

        public void Read(BinaryReader r)
        {
            this.playerID = r.ReadUInt32();
            this.message = r.ReadString();
        }

        public void SetUp(uint netID, string msg)
        {
            this.playerID = netID;
            this.message = msg;
        }

        /// <summary>
        /// BinaryWriter.Write(string) throws on null, so a record set up with a null message cannot
        /// be written.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(this.PlayerID);
            w.Write(this.message);
        }

        public uint PlayerID
        {
            get
            {
                return this.playerID;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
        }
    }
}
