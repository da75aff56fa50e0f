/*
 * A network message carrying a lobby ID, which is written and read as one packed unsigned 64-bit
 * value in the same order.
 */
namespace ProjectX.Networking
{
    using UnityEngine.Networking;

    internal class ClientDetailsMessage : MessageBase
    {
        public ulong lobbyID;

        public ClientDetailsMessage()
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt64(this.lobbyID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            this.lobbyID = reader.ReadPackedUInt64();
        }
    }
}
