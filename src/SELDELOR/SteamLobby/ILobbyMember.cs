/*
 * Lobby member data, all get-only: name, avatar texture, numeric ID and local flag, plus a
 * settable ImageLoadedCallbacks.
 */
namespace SELDELOR.SteamLobby
{
    using UnityEngine;

    public interface ILobbyMember
    {
        string MemberName { get; }
        SteamLobbyUtility.DelTex2D ImageLoadedCallbacks { get; set; }
        Texture2D TexAvatar { get; }
        ulong MemberID { get; }
        bool LocalPlayer { get; }
    }
}
