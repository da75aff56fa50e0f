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
        /// <summary>
        /// Only the kicked player acts: it looks up the lobby by ID and leaves it. Every other
        /// receiver just reports the message as handled.
        /// </summary>
        public override bool TakeAction()
        {
            if (kickedPlayer == SteamUser.GetSteamID())
            {
                SteamLobbyData lobby = SteamLobbyManager.Instance.GetLobbyForID(lobbyID);
                SteamLobbyManager.Instance.LeaveLobby(lobby);
            }

            return true;
        }
    }
}
