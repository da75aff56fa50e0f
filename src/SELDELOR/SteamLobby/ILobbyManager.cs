/*
 * Lobby actions: create one with a maximum size, and open the invite panel.
 */
namespace SELDELOR.SteamLobby
{
    interface ILobbyManager
    {
        void CreateLobby(int maxSize);
        void OpenInvitePanel();
    }
}
