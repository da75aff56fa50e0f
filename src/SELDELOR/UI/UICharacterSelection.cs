/*
 * Builds the character selection screen. One button is created per available character type, in
 * sorted order. Every player image shows the local player's portrait render texture. When the
 * local player connects, an initial character is chosen: first the last used one from user prefs,
 * then the menu's random pick, then a fresh random one. Applying a character updates the portrait
 * camera, the names and the button highlight, and calls ClientChangeCharacter on the local
 * PlayerCharacter. While the local player is ready, the buttons are locked.
 */
using ProjectX;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.EventSystem;
using ProjectX.Player;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SELDELOR.Localisation;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using I2.Loc;
using ProjectX.Data;

namespace SELDELOR.UI
{
	/// <summary>
	/// Class that handles character selection for the UI
	/// </summary>

	public class UICharacterSelection : MonoBehaviour
	{
		public static bool debug = false;

		[Header("Prefabs")]
		[SerializeField]
		private UICharacterSelectionElement elementPrefab;

		[Header("References")]
		[SerializeField]
		private RawImage[] playerImages;
		[SerializeField]
		private TextMeshProUGUI[] characterNames;
		[SerializeField]
		private Localize[] skinLocalizes;
		[SerializeField]
		private Image[] ability1Images;
		[SerializeField]
		private Image[] ability2Images;

		[Header("Data")]
		[SerializeField]
		private CharacterSelectionData characterSelectionData;

		/// <summary>
		/// This is found in the children during setup; without it no buttons are created.
		/// </summary>
		private GridLayoutGroup elementGrid;
		/// <summary>
		/// This holds the character applied by SetSelectedCharacter. OnCharacterSelection compares
		/// against it, together with the skin index, to skip reapplying an identical choice.
		/// </summary>
		private CharacterType lastSelectedCharacter;
		private int lastCharacterSkinIdx;
		/// <summary>
		/// This holds the created buttons; highlight, lock and name updates find buttons by their
		/// character type.
		/// </summary>
		private List<UICharacterSelectionElement> characterSelectionElements = new List<UICharacterSelectionElement>();

		/// <summary>
		/// The buttons and portrait are built here so they exist before Start applies the initial
		/// character.
		/// </summary>
		private void Awake ()
		{
			EventHandler.RegisterEvent<uint,bool>(Events.GetEventIDString(EventID.ReadyStateChanged), OnReadyStateChanged);

			// Setup  character choices
			SetupCharacterChoices();

			// Setup the character shown in the lobby
			SetupLobbyCharacter();
		}

		private void Start ()
		{
			// If the local player already exists, the initial character is applied now. Otherwise
			// PlayerConnected waits for the event and unregisters itself once it has applied the
			// character.
			XPlayer localPlayer = Singleton<PlayerManager>.Instance.GetLocalPlayer();
			if (localPlayer != null)
			{
				if (debug)
				{
					Debug.Log("UICharacterSelection::Start - local character already created; update the shown character.");
				}

				PlayerConnected(Singleton<PlayerManager>.Instance.LocalPlayerID);
			}
			else
			{
				if(debug)
				{
					Debug.Log("UICharacterSelection::Start - local character not created yet; hook into the event.");
				}

				EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
			}
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
			EventHandler.UnregisterEvent<uint,bool>(Events.GetEventIDString(EventID.ReadyStateChanged), OnReadyStateChanged);
		}

		private void OnReadyStateChanged(uint playerID, bool readyState)
		{
			// Only the local player's ready state matters. Ready locks the buttons and not-ready
			// unlocks them.
			if(playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
			{
				SetButtonsInteractableState(!readyState); //enabled if not ready!
			}
		}

		private void SetupCharacterChoices()
		{
			if(debug)
			{
				Debug.Log("UICharacterSelection::SetupCharacterChoices - setting up buttons.");
			}

			elementGrid = GetComponentInChildren<GridLayoutGroup>();
			characterSelectionElements.Clear();

			// Get available characters the player can use
			List<CharacterType> availableCharacters = Singleton<CharacterManager>.Instance.GetAvailableCharacterTypes();		
			// Sorting uses the enum's underlying values, so the buttons appear in the enum's
			// declaration order.
			availableCharacters.Sort();

			if (elementGrid != null)
			{
				for (int characterIdx = 0; characterIdx < availableCharacters.Count; ++characterIdx)
				{
					// Selection data is indexed from zero while the types are used from value 1.
					// For example, a type with value 3 reads entry 2.
					int typeIndex = (int)availableCharacters[characterIdx] - 1;
					Sprite bwImage = characterSelectionData.characterSelections[typeIndex].activeImage;
					Sprite colourImage = characterSelectionData.characterSelections[typeIndex].inactiveImage;

					// Setup elements
					UICharacterSelectionElement element = Instantiate<UICharacterSelectionElement>(elementPrefab, Vector3.zero, Quaternion.identity);
					if (element != null)
					{
						// SetParent keeps world position by default, which alters the local scale
						// under the grid, so the scale is reset to one afterwards.
						element.transform.SetParent(elementGrid.transform);
						element.transform.localScale = Vector3.one;
						element.Setup(this, availableCharacters[characterIdx], colourImage, bwImage);
						characterSelectionElements.Add(element);
					}
					else
					{
						Debug.LogError("UICharacterSelection::SetupCharacterChoices - failed to setup character selection element.");
					}
				}
			}
		}

        private void SetupLobbyCharacter()
        {
            if (CharacterPortraitManager.Instance != null)
            {
                if (debug)
                {
                    Debug.Log("UICharacterSelection::SetupMainMenuCharacter - setting up character image."); 
                }

                // All images share the one LocalPlayer render texture, so they show whatever
                // SetupPortraitCamera later renders for the current selection.
                for (int playerImageIdx = 0; playerImageIdx < playerImages.Length; ++playerImageIdx)
                {
                    playerImages[playerImageIdx].enabled = true;
                    playerImages[playerImageIdx].texture = CharacterPortraitManager.Instance.GetRenderTexture(CharacterPortraitManager.PortraitIndex.LocalPlayer);
                }
            }
            else
            {
                Debug.LogError("UICharacterSelection::SetupMainMenuCharacter - CharacterPortraitManager is null; cannot setup lobby character.");
            }
        }

		/// <summary>
		/// Update the state of the UI based on the type of character chosen
		/// </summary>
		public void OnCharacterSelection(CharacterType characterSelected, int skinIndex = -1)
		{
			if(debug)
			{
				Debug.LogFormat("UICharacterSelection::OnCharacterSelection - character element selected for CharacterType {0}.", characterSelected.ToString());
			}

			// A button click passes -1, which rarely matches the stored skin index. Clicking the
			// current character again therefore rolls a new random skin, unless the stored index
			// is itself -1.
			if(lastSelectedCharacter != characterSelected || lastCharacterSkinIdx != skinIndex)
			{
				// if no skin has been provided then set it to a random skin
				if(skinIndex == -1)
				{
					skinIndex = CharacterManager.Instance.GetRandomCharacterSkin(characterSelected);
				}

				SetSelectedCharacter(characterSelected, skinIndex);
			}
		}

		/// <summary>
		/// Called when the local player is spawned
		/// </summary>
		private void PlayerConnected(uint playerID)
		{
			if(playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
			{
				// None, Guard_Male and Total are all treated as having no usable saved character.
				CharacterType characterToApply = UserPrefs.GetLastUsedCharacter();
				int characterSkinToApply = UserPrefs.GetLastUsedCharacterSkin(characterToApply);

				// if the character type is not set then randomly select one
				if(characterToApply == CharacterType.None || characterToApply == CharacterType.Guard_Male || characterToApply == CharacterType.Total)
				{
					if(debug)
					{
						Debug.Log("UICharacterSelection::PlayerConnected -  no last character check if we generated one for the main menu");
					}

					// if we have no last character check if we have a random character already set; ie: we were at the main menu when we quit and we want to bring them into the game
					characterToApply = CharacterManager.Instance.RandomMenuCharacterType;
					characterSkinToApply = CharacterManager.Instance.RandomMenuCharacterSkin;

					if(characterToApply == CharacterType.None)
					{
						if(debug)
						{
							Debug.Log("UICharacterSelection::PlayerConnected - no last character selected and none generated for the main menu, select a new random one");
						}

						// if no random character is set too then randomly selected one; ie: the player has just joined the game and is now at the main menu
						characterToApply = CharacterManager.Instance.GetRandomCharacterType();
						characterSkinToApply = CharacterManager.Instance.GetRandomCharacterSkin(characterToApply);
					}
				}
				else
				{
					if(debug)
					{
						Debug.LogFormat("UICharacterSelection::PlayerConnected - last character type was {0}", characterToApply.ToString());
					}
				}

				// apply it
				SetSelectedCharacter(characterToApply, characterSkinToApply, true);
				// Unregistering here makes the initial choice apply only once, on the first
				// connection of the local player.
				EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
			}
		}

		/// <summary>
		/// The UI is updated whatever mustUpdateLocalPlayer is; the flag only decides whether a
		/// missing manager or local player is logged as an error.
		/// </summary>
		public void SetSelectedCharacter(CharacterType characterType, int skinIdx, bool mustUpdateLocalPlayer = false)
		{
			if(debug)
			{
				Debug.LogFormat("UICharacterSelection::SetSelectedCharacter - Setting to new character - Type: {0}, SkinIdx: {1}", characterType, skinIdx);
			}

			// If character selection is not none, need to clean up previous one
			if (lastSelectedCharacter != CharacterType.None)
			{
				// This must run before lastSelectedCharacter is overwritten, because the button to
				// deselect is looked up by that field.
				SetCharacterButtonSelected(false);
			}

			// Set new character
			lastSelectedCharacter = characterType;
			lastCharacterSkinIdx = skinIdx;
			// This reads the two fields just assigned, so it has to follow them.
			SetupUIElements();

			if(Singleton<PlayerManager>.Instance != null)
			{
				XPlayer localPlayer = Singleton<PlayerManager>.Instance.GetLocalPlayer();
				if (localPlayer != null)
				{
					PlayerCharacter player = Utility.GetComponentForType<PlayerCharacter>(localPlayer.gameObject);
					if (player != null)
					{
						// The skin passed here is the stored index, so the portrait and the
						// player's character use the same skin.
						player.ClientChangeCharacter(characterType, lastCharacterSkinIdx);
					}
					else
					{
						Debug.LogErrorFormat("UICharacterSelection::SetSelectedCharacter - Could not set character type to {0} as local player does not have PlayerCharacter component?", characterType.ToString());
					}
				}
				else if(mustUpdateLocalPlayer)
				{
					Debug.LogErrorFormat("UICharacterSelection::SetSelectedCharacter - Could not set character type to {0} as there was no local player?", characterType.ToString());
				}
			}
			else if(mustUpdateLocalPlayer)
			{
				Debug.LogErrorFormat("UICharacterSelection::SetSelectedCharacter - Could not set character type to {0} as there was no PlayerManager", characterType.ToString());
			}
		}

		private void SetupUIElements()
		{
			if(debug)
			{
				Debug.Log("UICharacterSelection::SetupUIElements - sets the UI elements to represent the character.");
			}

			// setup the UI
			CharacterPortraitManager.Instance.SetupPortraitCamera(CharacterPortraitManager.PortraitIndex.LocalPlayer, lastSelectedCharacter, lastCharacterSkinIdx, CharacterPortraitManager.PortraitType.FullBody);

			// The name is set before the new button is highlighted, and the button labels are
			// refreshed as well.
			SetupCharacterName();
			SetCharacterButtonSelected(true);
		}

		private void SetButtonsInteractableState(bool set)
		{
			for (int characterElement = 0; characterElement < characterSelectionElements.Count; ++characterElement)
			{
				// The selected type is passed so that its button stays fully opaque while the rest
				// dim.
				characterSelectionElements[characterElement].SetInteractable(set, lastSelectedCharacter);
			}
		}

		private void SetCharacterButtonSelected(bool set)
		{
			// Find last character type button if we have a last played character type
			UICharacterSelectionElement element = characterSelectionElements.Find(x => x.AssociatedCharacterType == lastSelectedCharacter);
			// No button matches None or a type that is missing from the available list, so nothing
			// is highlighted in that case.
			if (element != null)
			{
				element.SetSelected(set);
			}
		}

		public void SetupCharacterName()
		{
			// The localisation key is "Characters/" plus the enum name; for example, a type named
			// Bob gives "Characters/Bob".
			if(characterNames != null && lastSelectedCharacter != CharacterType.None)
			{
				string id = string.Format("Characters/{0}", lastSelectedCharacter.ToString());
				for(int charIdx = 0; charIdx < characterNames.Length; ++charIdx)
				{
					characterNames[charIdx].text = LocalisationManager.GetLocalisedString(id, true);
				}

				// also setup other elements
				for (int charElementIdx = 0; charElementIdx < characterSelectionElements.Count; ++charElementIdx)
				{
					characterSelectionElements[charElementIdx].UpdateCharacterName();
				}
			}
		}

		/// <summary>
		/// Every skin label takes the same term. An ability icon is replaced only when a sprite is
		/// found; otherwise the previous sprite stays.
		/// </summary>
		public void UpdateSkinAndAbilites(string skinTerm, LoadoutAbilityType abilityType1, LoadoutAbilityType abilityType2)
		{
			for(int i = 0; i < skinLocalizes.Length; i++)
			{
				skinLocalizes[i].SetTerm(skinTerm);
			}

			Sprite ability1Texture = GameDataManager.Instance.GetAblityIconTexture(abilityType1);
			if(ability1Texture != null)
			{
				for (int i = 0; i < ability1Images.Length; i++)
				{
					ability1Images[i].sprite = ability1Texture;
				}
			}

			Sprite ability2Texture = GameDataManager.Instance.GetAblityIconTexture(abilityType2);
			if(ability2Texture != null)
			{
				for (int i = 0; i < ability2Images.Length; i++)
				{
					ability2Images[i].sprite = ability2Texture;
				}
			}
		}
	}
}
