using UnityEngine;
using SELDELOR.Utils;
using SELDELOR.UI;
using ProjectX.Matchmaking;
using ServerConfigList;
using TMPro;

namespace ProjectX.UI
{
	public class UIJoinPrivateGame : MonoBehaviour
	{
		[SerializeField][Tooltip("Text entry for the server name to join.")]
		private TMP_InputField serverName = null;
		[SerializeField][Tooltip("Text entry for the password of the server to join.")]
		private TMP_InputField serverPassword = null;

		[Tooltip("Popup information for a missing servername or password")]
		[SerializeField] private PopupData joinIncompleteInfoPopup;
		[SerializeField][Tooltip("Reference to the popup in the scene")]
		protected UIPopupBox popup;

		private void Awake()
		{
			// Set up the name and password fields with last values used
			LoadPreviousJoinServerData();
		}

		/// <summary>
		/// Loads the name and password used for the last attempted connection to a server to join
		/// </summary>
		private void LoadPreviousJoinServerData()
		{
			serverName.text = UserPrefs.GetJoinServerName();
			serverPassword.text = UserPrefs.GetJoinServerPassword();
		}

		/// <summary>
		/// Attempt to join a private server, with the name and password supplied by the user
		/// </summary>
		public void JoinPrivateGame()
		{
			string joinedServerName = serverName.text;
			string joinedServerPassword = serverPassword.text;
			bool passwordFieldCompleted = true;

			// If the server name is empty
			if (joinedServerName.Length == 0)
			{
				// For now anyway, we don't want to have to also require a password
				// since Vs AI server rooms will have no-password anyway
				if (joinIncompleteInfoPopup != null && popup != null)
				{
					popup.Setup(joinIncompleteInfoPopup.info, null, null, null);
				}
				else
				{
					DebugLog.LogError(this, "Popup Information missing");
				}
			}
			else
			{
				// Check to see if the password is empty, and we should join an 'open' game 
				if (joinedServerPassword.Length == 0)
				{
					passwordFieldCompleted = false;

					// Assign a password that NO-ONE will ever be able to use for this server
					joinedServerPassword = "ThisIsAMbGLANGame";
				}

				// Joining a server and starting a new one have some conflicting data
				// CurrentServerConfig is used primarily to Create Servers
				if(ServerConfigManager.Instance.CurrentServerConfig != null)
                {
					// Cleared so matchmaking does not mistake a join for a create using leftover
					// settings.
					ServerConfigManager.Instance.CurrentServerConfig = null;
                }

				// Either start the matchmaking with a password (required - this game will pop up in Matchmaking)
				// Or allow an 'open' room to be joined (allows you to join while game creator is not in matchmaking queue)
				MatchmakingManager.Instance.StartLookingForMatches(joinedServerName, joinedServerPassword, passwordFieldCompleted);
			}

			// We do want to save out the password, since it's a password for a server we have attempted to join
			if (passwordFieldCompleted)
			{
				UserPrefs.SaveJoinServerDetails(joinedServerName, joinedServerPassword);
			}
			else
			{
				// We don't want to save out the 'dummy' password - it should look blank as far as the user is concerned
				UserPrefs.SaveJoinServerDetails(joinedServerName, string.Empty);
			}
		}
	}
}
