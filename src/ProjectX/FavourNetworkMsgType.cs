using ProjectX.EventSystem;

namespace ProjectX
{
    /// <summary>
    /// Network message ids of the MessageNetworkManager. They share one id space with every other
    /// game message, so each takes its NetworkEventID number.
    /// </summary>
    public enum FavourNetworkMsgType : short
    {
        String = (short)NetworkEventID.NetworkMsgManagerMessage,
        Int = (short)NetworkEventID.NetworkMsgManagerIntMessage,
        Kill = (short)NetworkEventID.NetworkMsgManagerKillMessage,
        ClientDetailsMessage = (short)NetworkEventID.ClientDetailsMessage,
        ConnectionConfirmation = (short)NetworkEventID.ConnectionConfirmation,
        GenericMessage = (short)NetworkEventID.GenericMessage,
    }
}
