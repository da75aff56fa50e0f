/*
 * An empty network message that carries no data beyond its type.
 */
namespace ProjectX.Networking
{
    using UnityEngine.Networking;

    internal class ConnectionConfirmation : MessageBase
    {
        public ConnectionConfirmation()
        {
        }
    }
}
