/*
 * Acts as the button for one character type on the selection screen. UICharacterSelection calls
 * Setup to assign the handler, the type, the localised name and the two sprites. A click reports
 * the type back with no skin, which makes the handler pick a random skin. The handler's ready lock
 * changes interactivity and alpha, and its selection state fires animator triggers.
 */
using ProjectX.Characters;
using ProjectX.EventSystem;
using UnityEngine;
using UnityEngine.UI;

namespace SELDELOR.UI
{
	/// <summary>
	/// Class representing the actual button for a single character in the UI
	/// </summary>
	public class UICharacterSelectionElement : MonoBehaviour
	{
		/// <summary>
		/// These are hashed animator trigger names; SetSelected fires one or the other.
		/// </summary>
		private static int ACTIVE_CHARACTER = Animator.StringToHash("ActiveCharacter");
		private static int INACTIVE_CHARACTER = Animator.StringToHash("InactiveCharacter");

		private Button elementButton;
		[SerializeField]
		private UIMultipleTextElements characterName;
		[SerializeField]
		private Image characterInactiveImage;
		[SerializeField]
		private Image characterActiveImage;

		private UICharacterSelection handler;
		private Animator animator;
		private CharacterType associatedCharacterType;
		private CanvasGroup canvasGroup;

		public CharacterType AssociatedCharacterType { get { return associatedCharacterType; } }
		
		void Awake()
		{
			elementButton = GetComponent<Button>();
			if (elementButton != null)
			{
				// The listener is added in Awake, but the handler arrives later in Setup, so a
				// click before Setup does nothing.
				elementButton.onClick.AddListener(() => OnButtonClick());
			}

			animator = GetComponent<Animator>();
			canvasGroup = GetComponent<CanvasGroup>();
		}

		public void Setup(UICharacterSelection setHandler, CharacterType characterType, Sprite colourSprite, Sprite bwSprite)
		{
			handler = setHandler;
			associatedCharacterType = characterType;
			UpdateCharacterName();
			characterActiveImage.sprite = colourSprite;
			characterInactiveImage.sprite = bwSprite;
		}

		public void UpdateCharacterName()
		{
			if(associatedCharacterType != CharacterType.None)
			{
				// Set character name
				string id = string.Format("Characters/{0}", associatedCharacterType.ToString());
				characterName.SetText(SELDELOR.Localisation.LocalisationManager.GetLocalisedString(id, true));
			}
		}

		private void OnButtonClick()
		{
			if (handler != null)
			{
				handler.OnCharacterSelection(associatedCharacterType);
			}
		}

		public void SetInteractable(bool set, CharacterType lastUsedCharacter)
		{
			// When unlocked, every button has alpha 1. When locked, only the button whose type
			// matches lastUsedCharacter keeps alpha 1 and the others drop to 0.7.
			bool lastUsedCharacterActiveBool = set || AssociatedCharacterType == lastUsedCharacter;
			if (elementButton != null)
			{
				elementButton.interactable = set;
			}
			else
			{
				Debug.LogError("UICharacterSelectionElement:: SetInteractable - elementButton is null!");
			}

			if (canvasGroup != null)
			{
				// Make images darker and brighter on disable and enable
				canvasGroup.alpha = (lastUsedCharacterActiveBool) ? 1.0f : 0.7f;
				// Raycasts are blocked only while the button is interactable, so a locked button
				// cannot take clicks through the canvas group.
				canvasGroup.blocksRaycasts = set;
			}
			else
			{
				Debug.LogError("UICharacterSelectionElement:: SetInteractable - canvasGroup is null!");
			}
			
		}

		public void SetSelected(bool set)
		{
			// Selecting fires ActiveCharacter and deselecting fires InactiveCharacter, and the
			// animator owns the visual change.
			int stateToTrigger = (set) ? ACTIVE_CHARACTER : INACTIVE_CHARACTER;
			animator.SetTrigger(stateToTrigger);
		}
	}
}
