/*
 * Holds at most one team lobby and one server lobby for the local Steam user, and tracks their
 * members through Steamworks callbacks. CreateLobby and JoinLobby send requests to
 * SteamMatchmaking and record a pending lobby type. The LobbyCreated or LobbyEnter callback that
 * follows reads that type to choose which slot the lobby fills, then resets it to None. Chat, kick
 * and host-details messages are serialized objects sent as lobby chat, and incoming chat entries
 * are deserialized into SteamMessage objects whose TakeAction handles them. Handlers are
 * registered only once Steam is initialized, so CheckSetUp must run again if construction happened
 * earlier.
 */
using UnityEngine;
using Steamworks;
using System;
using ProjectX.Matchmaking;
using SELDELOR.SteamNet;


namespace SELDELOR.SteamLobby{
	internal class SteamLobbyManager{
		internal enum LobbyTypes{
			None,
			TeamLobby,
			ServerLobby
		}

		/// <summary>
		/// Created lazily by Instance; the constructor also stores itself here if it is empty, so
		/// the first object built by either path becomes the shared one.
		/// </summary>
		private static SteamLobbyManager s_instance = null;
		
		private bool debug = false;
		/// <summary>
		/// Written by the outgoing create and join requests, and read by LobbyCreatedCallBack and
		/// LobbyEnterCallback to pick the team or server slot; both callbacks reset it to None.
		/// </summary>
		private LobbyTypes pendingLobbyType;
		/// <summary>
		/// Reset to 0 by LobbyEnterCallback and compared in JoinLobby to filter out repeated
		/// requests.
		/// </summary>
		private ulong pendingLobbyID;
		private SteamLobbyData teamLobby = null;
		private SteamLobbyData serverLobby = null;

		private bool callbacksSet = false;
		protected Callback<LobbyCreated_t>				lobbyCreatedCallback;
		protected Callback<LobbyEnter_t> 				lobbyEnteredCallback;
		protected Callback<LobbyDataUpdate_t>			lobbyDataUpdateCallback;
		protected Callback<LobbyInvite_t>				lobbyInviteCallback;
		protected Callback<GameLobbyJoinRequested_t>	gameLobbyJoinRequestCallback;
		protected Callback<LobbyKicked_t>				lobbyKickedCallback;
		protected Callback<LobbyChatMsg_t>				lobbyChatMsgCallback;
		protected Callback<LobbyChatUpdate_t>			lobbyChatUpdateCallback;
		protected Callback<LobbyGameCreated_t> 			lobbyGameCreatedCallback;
		protected Callback<PersonaStateChange_t>		lobbyMemberChangedData;
		protected Callback<AvatarImageLoaded_t>			avatarImageLoaded;

		/// <summary>
		/// Reused for every incoming lobby chat entry, so a single read is capped at 4096 bytes.
		/// </summary>
		private byte[] msgBuffer = new byte[4096];

		public static SteamLobbyManager Instance{
			get{
				if (s_instance == null)
				{
					s_instance = new SteamLobbyManager();
				}
				
				return s_instance;
			}
		}

		//constructor
		internal SteamLobbyManager(){
			// Does nothing when Steam isn't initialized yet; callbacksSet then stays false and
			// CheckSetUp can retry later.
			SetUpCallbacks();

			if(s_instance == null){
				s_instance = this;
			}
		}

		//properties
		internal SteamLobbyData TeamLobby{
			get{
				return teamLobby;
			}
		}

		internal SteamLobbyData ServerLobby{
			get{
				return serverLobby;
			}
		}

		public bool LobbyDebug{
			get{
				return debug;
			}
			set{
				debug = value;
			}
		}


		//initialization begin
		internal void SetUpCallbacks(){
			if(debug){
				Log("SetUpCallbacks called");
			}
			if(SteamManager.Initialized){
				// The guard keeps the Callback objects from being created twice, which would
				// register a second set of handlers and run each event twice.
				if(!callbacksSet){
					SteamUtils.BOverlayNeedsPresent();
					lobbyCreatedCallback = Callback<LobbyCreated_t>.Create(LobbyCreatedCallBack);
					lobbyEnteredCallback = Callback<LobbyEnter_t>.Create(LobbyEnterCallback);
					lobbyDataUpdateCallback = Callback<LobbyDataUpdate_t>.Create(LobbyDataUpdateCallback);
					lobbyInviteCallback = Callback<LobbyInvite_t>.Create(LobbyInviteCallback);
					gameLobbyJoinRequestCallback = Callback<GameLobbyJoinRequested_t>.Create(GameLobbyJoinRequestCallback);
					lobbyKickedCallback = Callback<LobbyKicked_t>.Create(LobbyKickedCallback);
					lobbyChatMsgCallback = Callback<LobbyChatMsg_t>.Create(LobbyChatMsgCallback);
					lobbyChatUpdateCallback = Callback<LobbyChatUpdate_t>.Create(LobbyChatUpdateCallback);
					lobbyMemberChangedData = Callback<PersonaStateChange_t>.Create(PersonaStateChangeCallback);
					avatarImageLoaded = Callback<AvatarImageLoaded_t>.Create(AvatarImageLoadedCallback);

					callbacksSet = true;
					if(debug){
						Log("SetUpCallbacks callbacksSet");
					}
				}
			}
		}

		internal void CheckSetUp(){
			if(!callbacksSet){
				SetUpCallbacks();
			}
		}
		//initialization end

		//outgoing events
		internal void CreateLobby(LobbyTypes lobbyType, int maxSize = 8){
			// Recorded even when Steam isn't initialized, because LobbyCreatedCallBack reads it
			// when the create result arrives.
			pendingLobbyType = lobbyType;
			switch(lobbyType){
				// An existing lobby of the same type is left first, so a successful create
				// replaces it rather than leaving both open.
				case LobbyTypes.TeamLobby:
					if(teamLobby != null){
						LeaveLobby(teamLobby);
					}
				break;

				case LobbyTypes.ServerLobby:
					if(serverLobby != null){
						LeaveLobby(serverLobby);
					}
				break;
				
				default:break;
			}
			if(SteamManager.Initialized){
				// The lobby is always created private; its ID arrives later through
				// LobbyCreatedCallBack, not as a return value here.
				SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, maxSize);
				if(debug){
					Log("CreateLobby called");
				}
			}
		}

		internal void JoinLobby(LobbyTypes lobbyType, ulong lobbyID){
			// A request goes out only when both the type and the ID differ from the pending ones.
			// With pending None and 0, JoinLobby(TeamLobby, 42) is sent, but a second TeamLobby
			// call made before the enter callback resets the state is ignored, even for another
			// ID.
			if(pendingLobbyType != lobbyType && pendingLobbyID != lobbyID){
				pendingLobbyType = lobbyType;
				pendingLobbyID = lobbyID;
				SteamMatchmaking.JoinLobby(new CSteamID(lobbyID));
			}
		}
	
		internal void OpenInviteFriendPopup(SteamLobbyData lobby){
			if(lobby != null){
				if(SteamManager.Initialized){
					SteamFriends.ActivateGameOverlayInviteDialog(lobby.LobbyID);
					if(debug){
						Log("ActivateGameOverlayInviteDialog called");
					}
				}
			}
			else if(debug){
				Log("OpenInviteFriendPopup failed activeLobby = null");
			}
		}

		internal void SendChatMessage(string msg, SteamLobbyData lobby){
			if(!SteamManager.Initialized){
				return;
			}
			if(lobby != null){
				// The message carries the lobby ID along with the text, and is sent as binary chat
				// data rather than as plain text.
				SteamChatMessage chatMessage = new SteamChatMessage(msg, lobby.LobbyID.m_SteamID);
				if(SteamManager.Initialized){
					byte[] rawChatMessage = SteamLobbyUtility.Serialize<SteamChatMessage>(chatMessage);
					SteamMatchmaking.SendLobbyChatMsg(lobby.LobbyID, rawChatMessage, rawChatMessage.Length);
					if(debug){
						Log("Sending Chat message");
					}
				}
			}
			else if(debug){
				Log("Sending Chat message failed activeLobby = null");
			}
		}

		internal void RecievedChatMessage(CSteamID steamID, string msg, ulong lobbyID){
			// Messages for a lobby held in neither slot are dropped.
			SteamLobbyData lobby = GetLobbyForID(lobbyID);
			if(lobby == null){
				return;
			}
			//find name
			SteamLobbyMember member = lobby.GetMemberForSteamID(steamID);
			// Falls back to "Unknown" when the sender is not in the lobby's member list.
			string memberName = "Unknown";
			if(member != null){
				memberName = member.MemberName;
			}
		}

		internal void LeaveLobby(SteamLobbyData lobby){
			if (lobby != null){
				if (debug){
					Log($"***********Leaving Lobby {lobby.LobbyID.m_SteamID}****************");
				}
				SteamMatchmaking.LeaveLobby(lobby.LobbyID);
				// The local member data is cleared after Steam is told to leave, so the object is
				// empty but still usable by anyone holding it.
				lobby.ClearLobbyData();
			}
			// These are reference comparisons. A fresh SteamLobbyData with the same ID as a slot's
			// lobby leaves that lobby on Steam without emptying the slot. A null argument empties
			// any slot that is already null, which changes nothing.
			if(lobby == teamLobby){
				teamLobby = null;
			}
			if(lobby == serverLobby){
				serverLobby = null;
			}
		}

		internal void KickFromLobby(CSteamID memberToKick, SteamLobbyData lobby){
			if(lobby != null){
				if(SteamManager.Initialized){
					// The kick is a chat message naming the sender, the target and the lobby.
					// Every member receives it through LobbyChatMsgCallback, where the
					// deserialized message's TakeAction handles it.
					SteamLobbyKickMessage lobbyKickMessage = new SteamLobbyKickMessage(SteamUser.GetSteamID(), memberToKick, lobby.LobbyID.m_SteamID);
					byte[] rawMessage = SteamLobbyUtility.Serialize<SteamLobbyKickMessage>(lobbyKickMessage);
					SteamMatchmaking.SendLobbyChatMsg(lobby.LobbyID, rawMessage, rawMessage.Length);
				}
			}
		}

		//internal calls may be Callbacks or a reaction to callbacks
		private void LobbyCreatedCallBack(LobbyCreated_t info){
			SteamLobbyData newLobby = new SteamLobbyData(new CSteamID(info.m_ulSteamIDLobby));
			//overwrites confirmed lobbies
			if(teamLobby != null && teamLobby.LobbyID.m_SteamID != info.m_ulSteamIDLobby && serverLobby != null && serverLobby.LobbyID.m_SteamID != info.m_ulSteamIDLobby ){
				LeaveLobby(newLobby);
				newLobby = null;
			}
			else
			{
				if (pendingLobbyType == LobbyTypes.ServerLobby)
                {
                    // A server lobby fills only an empty slot. Otherwise newLobby stays set and is
                    // left at the end of the method.
                    if (serverLobby == null && newLobby != null)
                    {
                        serverLobby = newLobby;
                        newLobby = null;

                        if (SteamManager.GameSteamServer != null)
                        {
                            // Tells the game server that its lobby now exists, when one is
                            // running.
                            SteamManager.GameSteamServer.ServerLobbyCreated();
                        }
                    }
                }

                if (pendingLobbyType == LobbyTypes.TeamLobby)
                {
                    if (teamLobby == null && newLobby != null)
                    {
                        teamLobby = newLobby;
                        newLobby = null;
					}
				}
			}
			
			// Any created lobby that was not placed in a slot, including one whose pending type is
			// None, is left so it doesn't stay open on Steam.
			if(newLobby != null){
				LeaveLobby(newLobby);
				newLobby = null;
			}
			if(debug){
				Log("lobbyCreatedCallback " + info.m_ulSteamIDLobby.ToString());
			}

			pendingLobbyType = LobbyTypes.None;
		}

		private void LobbyEnterCallback(LobbyEnter_t info){

			// Steam also sends this callback to the creator of a lobby, so a lobby already placed
			// by LobbyCreatedCallBack is found here and not wrapped again.
			SteamLobbyData lobby = GetLobbyForID(info.m_ulSteamIDLobby);

			//set the lobby for Lobby that I didn't create
			if(lobby == null){
				SteamLobbyData newLobby = new SteamLobbyData(new CSteamID(info.m_ulSteamIDLobby));
				
				// A lobby that was joined rather than created fills the slot of the pending type
				// only if that slot is empty. Otherwise lobby stays null.
				switch(pendingLobbyType){
					case LobbyTypes.TeamLobby:
						if(teamLobby == null){
							teamLobby = newLobby;
							lobby = newLobby;
						}
					break;
					
					case LobbyTypes.ServerLobby:
						if(serverLobby == null){
							serverLobby = newLobby;
							lobby = newLobby;
						}
					break;
					
					default:break;
				}
			}

			//if lobby was joined succsfuly
			if(info.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess){
				LeaveLobby(lobby);
			}
			else{
				// Members already present at entry are added here; later joins and leaves arrive
				// through LobbyChatUpdateCallback.
				UpdateLobbyMembers(lobby);
			}
			pendingLobbyID = 0;
			pendingLobbyType = LobbyTypes.None;
			if(debug){
				Log($"lobbyEnteredCallback {info.m_ulSteamIDLobby.ToString()} : EnterResponse {info.m_EChatRoomEnterResponse}");
			}
		}

		internal SteamLobbyData GetLobbyForID(ulong inID){
			// The server slot is checked first, so if both slots held the same ID the server lobby
			// would be returned.
			if(serverLobby != null && serverLobby.LobbyID.m_SteamID == inID){
				return serverLobby;
			}
			if(teamLobby != null && teamLobby.LobbyID.m_SteamID == inID){
				return teamLobby;
			}
			return null;
		}

		private bool UpdateLobbyMembers(SteamLobbyData lobby){
			bool changedMember = false;
			if(lobby != null){
				CSteamID lobbyID = lobby.LobbyID;
				// Only adds members that are missing and never removes any. The return value is
				// true when at least one member was added.
				for(int i=0; i<SteamMatchmaking.GetNumLobbyMembers(lobbyID); i++){
					CSteamID memberID = SteamMatchmaking.GetLobbyMemberByIndex(lobbyID, i);
					if(lobby.GetMemberForSteamID(memberID) == null){
						changedMember = true;
						lobby.AddMember(new SteamLobbyMember(memberID));
						// Passing false asks Steam for the name and the avatar, which later arrive
						// through PersonaStateChangeCallback.
						SteamFriends.RequestUserInformation(memberID, false);
					}
				}
			}
			return changedMember;
		}

		private void LobbyDataUpdateCallback(LobbyDataUpdate_t info){
			if(debug){
				Log("LobbyDataUpdateCallback " + info.m_ulSteamIDLobby.ToString());
			}
		}
		
		private void LobbyInviteCallback(LobbyInvite_t info){
			if(debug){
				Log("LobbyInviteCallback " + info.m_ulSteamIDLobby.ToString());
			}
		}

		private void GameLobbyJoinRequestCallback(GameLobbyJoinRequested_t info){
			// A join accepted through the Steam overlay is always treated as a team lobby, and it
			// calls Steam directly without JoinLobby's pending check.
			pendingLobbyType = LobbyTypes.TeamLobby;
			pendingLobbyID = info.m_steamIDLobby.m_SteamID;
			SteamMatchmaking.JoinLobby(info.m_steamIDLobby);

			if(debug){
				Log("GameLobbyJoinRequestCallback "+ info.m_steamIDLobby.ToString());
			}
		}

		private void LobbyKickedCallback(LobbyKicked_t info){
			SteamLobbyData lobby = GetLobbyForID(info.m_ulSteamIDLobby);
			if (lobby != null){
				if(debug){
					Log("LobbyKickedCallback "+ info.m_ulSteamIDLobby.ToString());
				}
				// Only lobbies held in a slot are left and cleared; kick notices for other lobbies
				// are ignored.
				LeaveLobby(lobby);
			}
		}

		private void LobbyChatMsgCallback(LobbyChatMsg_t info){
			CSteamID steamIDUser = new CSteamID();
			EChatEntryType pChatEntryType = new EChatEntryType();
			int length = SteamMatchmaking.GetLobbyChatEntry(new CSteamID(info.m_ulSteamIDLobby), (int)info.m_iChatID, out steamIDUser, msgBuffer, msgBuffer.Length, out pChatEntryType);
			// The array is one byte longer than the entry and the last byte stays zero. A 10-byte
			// entry becomes an 11-byte array.
			byte[] usefullData = new byte[length+1];
			Array.Copy(msgBuffer, usefullData, length);

			SteamMessage msg = SteamLobbyUtility.DeserializeMessage<SteamMessage>(usefullData);
			if(msg != null){
				// The sender ID that Steam reports replaces whatever the deserialized payload
				// held, before TakeAction runs.
				msg.senderID = steamIDUser.m_SteamID;
				msg.TakeAction();
			}

			if(debug){
				Log("LobbyChatMsgCallback "+ info.m_ulSteamIDLobby.ToString());
			}
		}

		private void LobbyChatUpdateCallback(LobbyChatUpdate_t info){
			SteamLobbyData lobby = GetLobbyForID(info.m_ulSteamIDLobby);
			if (lobby != null){
				// Any of the left, kicked or disconnected bits counts as leaving. The entered bit
				// is checked only when none of them is set.
				bool userLeft = 	((info.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft) |
									(info.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeKicked) |
									(info.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeDisconnected)) != 0;
				if(userLeft){
					lobby.RemoveMember(info.m_ulSteamIDMakingChange);
				}//user joined
				else if((info.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered) > 0){
					lobby.AddMember(new SteamLobbyMember(new CSteamID(info.m_ulSteamIDMakingChange)));
				}
			}
			if(debug){
				Log("LobbyChatUpdateCallback "+ info.m_ulSteamIDLobby.ToString());
			}
		}

		private void PersonaStateChangeCallback(PersonaStateChange_t info){
			if(debug){
				Log("PersonaStateChangeCallback "+ info.m_ulSteamID.ToString());
			}
			//update avatar
			if((info.m_nChangeFlags & EPersonaChange.k_EPersonaChangeAvatar) == EPersonaChange.k_EPersonaChangeAvatar)
			{
				// Both slots are updated because the same user can be a member of the team lobby
				// and the server lobby at once.
				UpdateLobbyMemberAvatar(info.m_ulSteamID, teamLobby);
				UpdateLobbyMemberAvatar(info.m_ulSteamID, serverLobby);
			}
		}

		private void AvatarImageLoadedCallback(AvatarImageLoaded_t info){
			if(debug){
				Log("AvatarImageLoadedCallback "+ info.m_steamID.ToString());
			}
			// Runs without checking change flags, since a loaded image means the member's avatar
			// can now be read.
			UpdateLobbyMemberAvatar(info.m_steamID.m_SteamID, teamLobby);
			UpdateLobbyMemberAvatar(info.m_steamID.m_SteamID, serverLobby);
		}

		private void UpdateLobbyMemberAvatar(ulong inID, SteamLobbyData lobby){
			if(lobby != null){
				SteamLobbyMember member = lobby.GetMemberForSteamID(inID);
				if(member != null){
					member.UpdateAvatar();
				}
			}
		}

		private void Log (string msg){
			Debug.Log(msg);
		}

		internal void UpdateGameData(SteamLobbyData lobby, uint inIP, ushort port, CSteamID steamServerID){
			if(lobby != null){
				if(debug){
					Log($"Updating Game Data {lobby.LobbyID.ToString()}, connection = {inIP}:{port} steamServerID: {steamServerID.ToString()}");
				}
				// The address and port are sent to the lobby as a host message through
				// SendServerDetails.
				SendServerDetails (inIP, port, lobby);
			}
		}

		internal void SendServerDetails(uint inIP, ushort port, SteamLobbyData lobby){
			if(lobby != null &&  SteamManager.Initialized){
				// The IP is passed on as the packed uint it arrives in, with the port and lobby
				// ID. Every lobby member receives it as chat data.
				SteamLobbyNewHostMessage newHostMsg = new SteamLobbyNewHostMessage(inIP, port, lobby.LobbyID.m_SteamID);
				byte[] rawHostMsg = SteamLobbyUtility.Serialize<SteamLobbyNewHostMessage>(newHostMsg);
				SteamMatchmaking.SendLobbyChatMsg(lobby.LobbyID, rawHostMsg, rawHostMsg.Length);
			}
		}
	}
}
