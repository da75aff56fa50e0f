/*
 * Defines serializable messages sent over Steam that record who sent them and run their own
 * handling on arrival through TakeAction. The reservation message drives a request and reply
 * exchange. A RequestReservation asks UNetManager to hold room for a lobby and answers the sender
 * with success or failure. The replies pass the result to MatchmakingManager, and a failure also
 * closes the connection to the sender.
 */
using UnityEngine;
using ProjectX.Networking;
using SELDELOR.Utils;
using ProjectX.Matchmaking;

namespace SELDELOR.SteamNet
{
    [System.Serializable]
    public abstract class SteamMessage
    {
        public ulong senderID;

        public abstract bool TakeAction();

        /// <summary>
        /// The sender ID is stamped when the message is built. It is the game server's Steam ID
        /// while that server is connected, and the local user's ID otherwise, so a reply built on
        /// the server carries the server's ID.
        /// </summary>
        internal SteamMessage()
        {
            if (SteamManager.GameSteamServer.Connected)
            {
                senderID = Steamworks.SteamGameServer.GetSteamID().m_SteamID;
            }
            else
            {
                senderID = Steamworks.SteamUser.GetSteamID().m_SteamID;
            }
        }
    }

    [System.Serializable]
    internal class SteamReservationMessage : SteamMessage
    {
        /// <summary>
        /// This static flag is shared by every reservation message. When it is true, both
        /// construction and handling are logged.
        /// </summary>
        internal static bool messageDebug = false;

        internal enum MessageTypes
        {
            None = 0,
            RequestReservation,
            ReservationSucess,
            ReservationFailed,
            AllLobbyMembersConnected,
            GiveUpReservations,
            ReservationExpired,
            Total
        }
        
        ulong lobbyID;
        int memberCount;
        MessageTypes messageType;

        public SteamReservationMessage(ulong myLobbyID, int myMemberCount, MessageTypes myMessageType)
        {
            if (messageDebug)
            {
                Log(string.Format("SteamReservationMessage created {0}", myMessageType.ToString()));
            }

            lobbyID = myLobbyID;
            memberCount = myMemberCount;
            messageType = myMessageType;
        }

        public override bool TakeAction()
        {
            if(messageDebug)
            {
                Log(string.Format("SteamReservationMessage {0} TakeAction", messageType.ToString()));
            }

            switch(messageType)
            {
                case MessageTypes.RequestReservation:
                    {
                        // The reservation is tied to the requester's ID taken from the received
                        // message, and the reply is sent back to that same ID.
                        LobbyReservation myReservation = new LobbyReservation(lobbyID, memberCount, senderID);
                        if(UNetManager.Instance.GetReservation(myReservation))
                        {
                            SteamReservationMessage sresmessage =
                                new SteamReservationMessage(lobbyID, memberCount, MessageTypes.ReservationSucess);
                            XSteamNetworkManager.SendMessage(senderID, sresmessage);
                        }
                        else
                        {
                            SteamReservationMessage sresmessage =
                                new SteamReservationMessage(lobbyID, memberCount, MessageTypes.ReservationFailed);
                            XSteamNetworkManager.SendMessage(senderID, sresmessage);
                        }
                    }
                    break;

                case MessageTypes.GiveUpReservations:
                    {
                        UNetManager.Instance.GiveUpReservation(lobbyID);
                    }
                    break;

                case MessageTypes.ReservationSucess:
                    {
                        Singleton<MatchmakingManager>.Instance.ServerConnectionReserved(true);
                    }
                    break;

                case MessageTypes.ReservationFailed:
                    {
                        Singleton<MatchmakingManager>.Instance.ServerConnectionReserved(false);
                        // After a failed reservation, the connection to the server that refused is
                        // closed.
                        SteamManager.MessageManager.CloseConnection(senderID);
                    }
                    break;

                // None, AllLobbyMembersConnected, ReservationExpired and Total have no handling
                // here.
                default:
                    break;
            }

            // True is returned for every message type, including those that are not handled.
            return true;
        }

        static void Log(string strLog)
        {
            Debug.Log(strLog);
        }
    }
}
