/*
 * Holds one lobby reservation made for a contact and sends that contact the outcome. The
 * constructor stamps the request time in UTC. Each outcome method builds a reservation message
 * from the stored lobby ID and current member count and sends it to the stored contact ID.
 */
namespace ProjectX.Networking
{
    using System;
    using UnityEngine;

    internal class LobbyReservation
    {
        public const float RESERVATION_EXPIRY_TIME = 60f;
        private ulong lobbyID;
        private ulong contactID;
        /// <summary>
        /// Set to UtcNow at construction and writable afterwards, so any comparison against the
        /// clock should use UTC.
        /// </summary>
        private DateTime timeOfRequest;
        /// <summary>
        /// Settable after construction; the outcome messages carry whatever value it holds when
        /// they are sent.
        /// </summary>
        private int memberCount;

        internal LobbyReservation(ulong mylobbyID, int mymemberCount, ulong mycontactID)
        {
            this.lobbyID = mylobbyID;
            this.memberCount = mymemberCount;
            this.contactID = mycontactID;
            this.timeOfRequest = DateTime.UtcNow;
        }

        public ulong LobbyID
        {
            get
            {
                return this.lobbyID;
            }
        }



        public int MemberCount
        {
            get
            {
                return this.memberCount;
            }
            set
            {
                this.memberCount = value;
            }
        }

        public DateTime TimeOfRequest
        {
            get
            {
                return this.timeOfRequest;
            }
            set
            {
                this.timeOfRequest = value;
            }
        }

        internal void ReservationCompleted()
        {
            // Reports that all lobby members connected, using the member count as it stands at
            // call time.
            SELDELOR.SteamNet.SteamReservationMessage msg = new SELDELOR.SteamNet.SteamReservationMessage(this.lobbyID, this.memberCount, SELDELOR.SteamNet.SteamReservationMessage.MessageTypes.AllLobbyMembersConnected);
            SELDELOR.SteamNet.XSteamNetworkManager.SendMessage(this.contactID, msg);
        }

        internal void ReservationExpired()
        {
            // Same payload as ReservationCompleted; only the message type differs.
            SELDELOR.SteamNet.SteamReservationMessage msg = new SELDELOR.SteamNet.SteamReservationMessage(this.lobbyID, this.memberCount, SELDELOR.SteamNet.SteamReservationMessage.MessageTypes.ReservationExpired);
            SELDELOR.SteamNet.XSteamNetworkManager.SendMessage(this.contactID, msg);
        }
    }
}
