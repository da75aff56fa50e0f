/*
 * A lobby message that, when acted on, makes the local player leave the lobby, but only if it
 * names them as the kicked player and its sender is the lobby's owner according to Steam
 * matchmaking.
 */
using Steamworks;

namespace SELDELOR.SteamLobby
{
    [System.Serializable]
    internal class SteamLobbyKickMessage : SteamLobbyMessage
    {
        private CSteamID kickedPlayer;
        internal SteamLobbyKickMessage(CSteamID theSendingPlayer, CSteamID theKickedPlayer, ulong inLobbyID) : base(inLobbyID)
        {
            kickedPlayer = theKickedPlayer;
        }
        public override bool TakeAction()
        {
            // Only the lobby's owner may kick.
            if (kickedPlayer == SteamUser.GetSteamID() && senderID == SteamMatchmaking.GetLobbyOwner(new CSteamID(lobbyID)).m_SteamID)
            {
                SteamLobbyData lobby = SteamLobbyManager.Instance.GetLobbyForID(lobbyID);
                SteamLobbyManager.Instance.LeaveLobby(lobby);
            }

            // True is returned whether or not the kick applied.
            return true;
        }
    }
}
