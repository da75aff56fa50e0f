/*
 * Base for serializable Steam messages that carry the ID of their target lobby.
 */
using UnityEngine;
using SELDELOR.SteamNet;

namespace SELDELOR.SteamLobby{
	[System.Serializable]
	internal abstract class SteamLobbyMessage : SteamMessage{
		protected ulong lobbyID;

		internal SteamLobbyMessage(ulong lobbyID){
			this.lobbyID = lobbyID;
		}
	}
}
