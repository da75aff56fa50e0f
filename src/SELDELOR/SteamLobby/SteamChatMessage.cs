/*
 * Carries chat text as a lobby message; acting on it passes the sender's Steam ID, the text and
 * the lobby ID to the lobby manager, then reports success.
 */
namespace SELDELOR.SteamLobby
{
    [System.Serializable]
    internal class SteamChatMessage : SteamLobbyMessage
    {
        private string message;
        internal SteamChatMessage(string msg, ulong inLobbyID) : base(inLobbyID)
        {
            message = msg;
        }

        public override bool TakeAction()
        {
            SteamLobbyManager.Instance.RecievedChatMessage(new Steamworks.CSteamID(senderID), message, lobbyID);
            return true;
        }
    }
}
