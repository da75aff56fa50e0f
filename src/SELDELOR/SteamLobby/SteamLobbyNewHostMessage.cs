/*
 * Serializable message that, when acted on, points a lobby at a new game server address.
 */
using ProjectX.Matchmaking;
using UnityEngine;
namespace SELDELOR.SteamLobby
{
    [System.Serializable]
    internal class SteamLobbyNewHostMessage : SteamLobbyMessage
    {
        private uint gameIP;
        private ushort gamePort;


        internal SteamLobbyNewHostMessage(uint newIP, ushort newPort, ulong lobbyID) : base(lobbyID)
        {
            gameIP = newIP;
            gamePort = newPort;
        }

        public override bool TakeAction()
        {
            SteamLobbyData lobby = SteamLobbyManager.Instance.GetLobbyForID(lobbyID);
            if (lobby != null)
            {
                // The IP travels as a uint and is turned into text here; a lobby ID the manager
                // doesn't know is silently skipped.
                lobby.SetGameServer(SteamServerDetails.GetIPString(gameIP), gamePort);
            }

            // Returns true whether or not a lobby matched.
            return true;
        }
    }
}
