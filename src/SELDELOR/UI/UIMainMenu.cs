using UnityEngine;
using UnityEngine.UI;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Characters;
using SELDELOR.Utils;
using ProjectX.UI;
using SELDELOR.Localisation;
using SELDELOR.UI.SceneManagement;
using ProjectX.Stats;
using TMPro;
using ProjectX.PlayerXP;
using SELDELOR.Audio;
using UnityEngine.SceneManagement;
using ServerConfigList;

namespace SELDELOR.UI
{
	public class UIMainMenu : MonoBehaviour
	{
		/// <summary>
		/// Static, so it turns Awake and popup logging on for every main menu instance at once.
		/// </summary>
		public static bool debug = false;

		[SerializeField]
		private UIPopupBox popup;
		[SerializeField]
		private UIPopupBox helpPopup;

		[SerializeField] private PopupData exitPopupData;
		[SerializeField] private PopupData helpPopupData;
		[SerializeField] private PopupData soloPlayPopupData = null;

		[SerializeField]
		private RawImage playerImage = null;
		[SerializeField]
		private TextMeshProUGUI characterName = null;
		[SerializeField]
		private TextMeshProUGUI lastPlayedAsElement;

		/// <summary>
		/// Static and only created in debug builds; a second menu instance replaces the reference
		/// and only the last one is unregistered.
		/// </summary>
		private static CCommand clear_lastusedcharacter;
		private CharacterType characterType = CharacterType.None;

		private void Awake()
		{
			if (debug)
			{
				DebugLog.Log(this, "Awake");
			}

			if (CharacterManager.Instance.LoadedCharacters)
			{
				SetupMainMenuCharacter();
			}
			else
			{
				// Deferred until characters load; OnDestroy unregisters in both cases so this
				// handler is never left behind.
				EventHandler.RegisterEvent(Events.GetEventIDString(EventID.CharactersLoaded), SetupMainMenuCharacter);
			}

			InitialiseConCommands();
			// Static event; must be removed in OnDestroy or a destroyed menu would keep receiving
			// scene changes.
			UISceneManager.UISceneChanged += UISceneChanged;
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.CharactersLoaded), SetupMainMenuCharacter);

			UISceneManager.UISceneChanged -= UISceneChanged;

			UnregisterConCommands();
		}

		private void InitialiseConCommands()
		{
			// Debug command to reset which character is shown in the main menu
			if (Debug.isDebugBuild)
			{
				clear_lastusedcharacter = new CCommand("clear_lastusedcharacter", "Clears the lastUsedCharacter", "clear_lastusedcharacter", CCommandFlags.None);
				clear_lastusedcharacter.CommandExecuted += CCClearLastUsedCharacter;
			}
		}

		private void UnregisterConCommands()
		{
			if (Debug.isDebugBuild)
			{
				if (clear_lastusedcharacter != null)
				{
					clear_lastusedcharacter.Unregister();
				}
			}
		}

		// Deletes the PlayerPreference being used to save out the lastUsedCharacter
		private bool CCClearLastUsedCharacter(string[] args)
		{
			UserPrefs.ClearLastUsedCharacter();
			UConsole.Log(string.Format("lastUsedCharacter has been cleared!"));
			return true;
		}

		private void SetupMainMenuCharacter()
		{
			if (CharacterPortraitManager.Instance != null)
			{
				playerImage.enabled = true;
				playerImage.texture = CharacterPortraitManager.Instance.GetRenderTexture(CharacterPortraitManager.PortraitIndex.LocalPlayer);

				// Try and show the player's last played character on the main menu - this has a chance to display a character which is not unlocked
				// If this character is locked, we want to display a random character which has been unlocked
				characterType = UserPrefs.GetLastUsedCharacter();
				// Skin is read for the stored character before the None check, and replaced if a
				// random character is chosen.
				int skin = UserPrefs.GetLastUsedCharacterSkin(characterType);

				// No characters were unlocked for this, (such as all characters locked when we first joined the game)
				// therfore, we will get a completely random unlocked character with a random unlocked skin
				if (characterType == CharacterType.None)
				{
					characterType = CharacterManager.Instance.GetRandomCharacterType();
					skin = CharacterManager.Instance.GetRandomCharacterSkin(characterType);

					// This lets us make sure the portraits still match up
					CharacterManager.Instance.RandomMenuCharacterType = characterType;
					CharacterManager.Instance.RandomMenuCharacterSkin = skin;

					// Since we've randomly selected a different character, let's hide the Last Played As element
					lastPlayedAsElement.enabled = false;
				}

				CharacterPortraitManager.Instance.SetupPortraitCamera(CharacterPortraitManager.PortraitIndex.LocalPlayer, characterType, skin, CharacterPortraitManager.PortraitType.FullBody);
				SetupMainMenuCharacterName();
			}
		}

		// This portrait can also be updated when a randomly selected character is unlocked on the Loadout (before that portrait is taken out of play)
		public void SetupMainMenuCharacterName()
		{
			// We have no character type, so can't get the Localised Name
			if (CharacterManager.Instance.LoadedCharacters && characterType != CharacterType.None)
			{
				// Localisation key is built from the enum name, for example a type named Knight
				// gives "Characters/Knight".
				string key = string.Format("Characters/{0}", characterType.ToString());
				characterName.text = LocalisationManager.GetLocalisedString(key, true);
			}
		}

		public void OpenExitPopup()
		{
			if (debug)
			{
				DebugLog.Log(this, "OpenExitPopup");
			}

			// No exit popup while a loading screen is up.
			if (UILoadingScreenManager<XUILoadingScreenManager>.Instance.LoadingScreenActive() == false)
			{
				if (popup != null && exitPopupData != null)
				{
					popup.Setup(exitPopupData.info, ExitPopupSuccess, null, null);
				}
			}
		}

		private void ExitPopupSuccess(object output)
		{
			Application.Quit();
		}

		// Return value indicates if it's safe to open another popup or not
		public bool OpenHelpPopup()
		{
			if (UserPrefs.HelpPopupSeen == false && UserPrefs.IsHelpPopupDisabled() == false)
			{
				if (helpPopup != null && helpPopupData != null)
				{
					// Marked seen before showing, so the popup appears at most once even if the
					// player quits without answering.
					UserPrefs.SetHelpPopupSeen();

					// This will only ever be a notification with a Redirect to Help UI button on it
					helpPopup.Setup(helpPopupData.info, ExitHelpOK, ExitHelpDontShow, ExitHelpCancel);
					return true;
				}
			}

			return false;
		}

		// Move to the Help Screen
		private void ExitHelpOK(object output)
		{
			helpPopup.Close();

			UISceneManager.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.Help);
		}

		// Save out that we no longer wish to see these popups
		private void ExitHelpDontShow(object output)
		{
			UserPrefs.SetHelpPopupDisabled(true);
			helpPopup.Close();
			OpenSoloPlayPopup();
		}

		// Close the popup quietly
		private void ExitHelpCancel(object output)
		{
			helpPopup.Close();
			OpenSoloPlayPopup();
		}

		// Prompt the player if they are ready to play QuickPlay (don't want UI scenes loading 
		// in as soon as they've loaded into the game and not read any of the introductory message
		// Return value indicates if it's safe to open another popup or not
		public bool OpenSoloPlayPopup()
		{
			// First need to make sure if help popup disabled, that we don't auto-show the Solo Play popup if it hasn't been seen
			if (UserPrefs.SoloPlayPopupSeen == false && UserPrefs.IsSoloPlayPopupDisabled() == false)
			{
				if (helpPopup != null && soloPlayPopupData != null)
				{
					UserPrefs.SetSoloPlayPopupSeen();
					helpPopup.Setup(soloPlayPopupData.info, ExitSoloPlayOK, ExitSoloPlayDontShow, null);

					return true;
				}
			}

			return false;
		}

		// Start a solo game
		private void ExitSoloPlayOK(object output)
		{
			UICreateGame createGame = GetComponent<UICreateGame>();

			if (createGame != null)
			{
				// Needs UICreateGame on the same object as this menu.
				createGame.PlaySolo();
			}
			else
			{
				Debug.LogError("UIMainMenu::ExitSoloPlayOK - UICreateGame component missing, cant start Solo Vs AI game");
			}

			helpPopup.Close();
		}

		// Save out that we no longer wish to see these popups
		private void ExitSoloPlayDontShow(object output)
		{
			UserPrefs.SetSoloPlayPopupDisabled(true);
			helpPopup.Close();			
		}

		private void UISceneChanged(UnityEngine.SceneManagement.Scene previousUIScene, UnityEngine.SceneManagement.Scene newUIScene)
		{
			// Need to check against the container scene
			if (newUIScene == this.gameObject.scene)
			{
				if (debug)
				{
					DebugLog.Log(this, "UISceneChanged - Main Menu Active");
				}	

				// Sometimes this case mulitple times in the startup process
				// So check to see if we should play the music with a simple if statement
				// Hopefully this always matches the appearance of this scene
				if(previousUIScene.name == null)
                {
					// Stop any music that was previously being played (i.e. if we returned after quitting a game)
					Singleton<AudioMusicManager>.Instance.StopInGameMusic();
					Singleton<AudioMusicManager>.Instance.StopMenuMusic();

					// Play the default Main Menu Music to start off with
					Singleton<AudioMusicManager>.Instance.PlayMenuMusic();
                }

				// Make sure we can still hit the main UI
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;

				// Show any open Help Prompts
				// If Help isn't shown, show the SoloPlayPopup
				if (OpenHelpPopup() == false)
				{
					OpenSoloPlayPopup();
				}

				// When we open the menu, we have hit the opportunity to communicate with the server and attempt an update
				Singleton<StatsManager>.Instance.UploadAllDirtyStats();

				// Reset the QuickPlay flag - player either played their game, or returned here from playing a game
				PlayerXPManager.PlayedQuickPlay = false;
			}
		}
	}
}
