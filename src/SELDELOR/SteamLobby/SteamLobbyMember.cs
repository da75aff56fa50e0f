/*
 * Wraps a Steam user ID as a lobby member, caching the persona name at construction and the large
 * avatar texture from the first UpdateAvatar call. UpdateAvatar re-reads the avatar handle,
 * rebuilds the texture, and passes it to any registered callback, even when the texture is null.
 * The constructor runs it before a callback can be assigned, so only later calls notify listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using Steamworks;

namespace SELDELOR.SteamLobby{
	internal class SteamLobbyMember : ILobbyMember {
		private CSteamID memberSteamID;
		private string steamName;
		private int avatarID;
		private Texture2D texAvatar;
		
		private SteamLobbyUtility.DelTex2D imageLoadedCallbacks;

		internal SteamLobbyMember (CSteamID newMemberSteamID){
			memberSteamID= newMemberSteamID;
			steamName = SteamFriends.GetFriendPersonaName(newMemberSteamID);
			UpdateAvatar();
		}

		internal CSteamID MemberSteamID{
			get{
				return memberSteamID;
			}
		}

		public string SteamName{
			get{
				return steamName;
			}
		}

		public SteamLobbyUtility.DelTex2D ImageLoadedCallbacks
		{
			get{
				return imageLoadedCallbacks;
			}
			set{
				imageLoadedCallbacks = value;
			}
		}
		
		//ILobbyMember
		public string MemberName{
			get{
				return steamName;
			}
		}

		public ulong MemberID{
			get{
				return memberSteamID.m_SteamID;
			}
		}

		public Texture2D TexAvatar{
			get{
				return texAvatar;
			}
		}

		public bool LocalPlayer{
			get{
				// Compared against the signed-in user's ID on every read rather than cached.
				return memberSteamID.m_SteamID == SteamUser.GetSteamID().m_SteamID;
			}
		}

		internal void UpdateAvatar(){
			avatarID = SteamFriends.GetLargeFriendAvatar(memberSteamID);		  
		
			texAvatar = SteamLobbyUtility.GetSteamImageAsTexture2D(avatarID);
			if(imageLoadedCallbacks != null){

				imageLoadedCallbacks(texAvatar);
			}
		}
	}
}
