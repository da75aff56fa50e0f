using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using SELDELOR.UI;
using SELDELOR.Audio;
using SELDELOR.Localisation;

using ProjectX.Characters;

namespace ProjectX.Loadout
{
	/// <summary>
	/// Grid button used by the loadout screen; each instance reports hover by the index given to
	/// InitialSetup, so that index must be set before hover events matter.
	/// </summary>
	public class UICharacterLoadoutButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public delegate void CharacterLoadoutPointerDelegate(int buttonIndex);
		public event CharacterLoadoutPointerDelegate OnPointerEnterButton;
		public event CharacterLoadoutPointerDelegate OnPointerExitButton;

		private Button button = null;
		private Animator animator = null;

		[SerializeField][Tooltip("Reference to the main image which will be displayed")]
		private Image mainImage;
		[SerializeField][Tooltip("Reference to the image used to denote when a button is 'equipped'")]
		private Image chipImage;

		[Tooltip("Reference to the image which will be displayed when the button is 'highlighted'")]
		[SerializeField] private Image hoverImage;
		[SerializeField][Tooltip("Reference to the image which will be displayed when the button is locked")]
		private Image lockedImage;
		[SerializeField][Tooltip("Reference to the background image which will be displayed when the button is locked")]
		private Image lockedBackgroundImage;
		[InspectorDropdownAttribute(typeof(uint), typeof(AK.EVENTS)), SerializeField]
		[Tooltip("The sound to be played when a locked button is clicked")]
		private uint lockedSound;

		private GridLayoutGroup gridLayoutGroup;
		/// <summary>
		/// Cached once in Awake; images added under the grid later are not picked up.
		/// GetComponentsInChildren also returns an Image on the grid object itself if it has one.
		/// </summary>
		private Image[] gridImages;

		private int buttonIndex;

		/// <summary>
		/// Tracked here because a re-setup clears the hover delegates, and the old exit and new
		/// enter must be replayed by hand.
		/// </summary>
		private bool cursorInside = false;
		public bool CursorInside { get { return cursorInside; } }
		
		private void Awake()
		{
			button = GetComponent<Button>();

			if (button == null)
			{
				Debug.LogError("UICharacterLoadoutButton::Start - Could not find Button component");
			}

			animator = GetComponent<Animator>();

			if (animator == null)
			{
				Debug.LogError("UICharacterLoadoutButton::Start - Could not find Animator component");
			}

			gridLayoutGroup = GetComponentInChildren<GridLayoutGroup>();

			if (gridLayoutGroup == null)
			{
				Debug.LogError("UICharacterLoadoutButton::Start - Could not find GridLayoutGroup component");
			}
			else
			{
				gridImages = gridLayoutGroup.GetComponentsInChildren<Image>();
			}
		}

		public void InitialSetup(int index)
		{
			buttonIndex = index;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			cursorInside = true;

			if (OnPointerEnterButton != null)
			{
				OnPointerEnterButton(buttonIndex);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			cursorInside = false;

			if (OnPointerExitButton != null)
			{
				OnPointerExitButton(buttonIndex);
			}
		}

		private void ResetListeners()
		{
			if (button == null)
			{
				Debug.LogError("UICharacterLoadoutButton::ResetListeners - button is null.");
				return;
			}

			// Reset the Button's OnClick UnityEvent - to be re-assigned later
			button.onClick.RemoveAllListeners();

			// Assigning null drops every subscriber, not just the ones added by SetupButton, so
			// outside code cannot keep a handler across a re-setup.
			OnPointerEnterButton = null;
			OnPointerExitButton = null;
		}

		private void ResetImages()
		{
			if (button == null)
			{
				Debug.LogError("UICharacterLoadoutButton::ResetImages - button is null.");
				return;
			}

			mainImage.enabled = false;

			if (gridImages == null)
			{
				Debug.LogError("UICharacterLoadoutButton::ResetImages - gridImages is null.");
				return;
			}

			for (int i = 0; i < gridImages.Length; i++)
			{
				if (gridImages[i] != null)
				{
					gridImages[i].enabled = false;
				}
			}

			// Locked state is cleared on every setup; callers must call SetLocked(true) after
			// SetupButton, not before.
			SetLocked(false);
		}
		
		/// <summary> Setup the sprite for the mainImage, and re-assigns the UnityEvent. </summary>
		public void SetupButton(UnityAction clickEvent, CharacterLoadoutPointerDelegate pointerEnter, CharacterLoadoutPointerDelegate pointerExit, UICharacterLoadout.LoadoutButtonImages sprites)
		{
			SetupButton(clickEvent, pointerEnter, pointerExit);

			mainImage.enabled = true;
			mainImage.sprite = sprites.normalImage;

			hoverImage.enabled = true;
			hoverImage.sprite = sprites.hoverImage;
		}

		public void SetupButton(UnityAction clickEvent, CharacterLoadoutPointerDelegate pointerEnter, CharacterLoadoutPointerDelegate pointerExit, CharacterSkinData skinData)
		{
			SetupButton(clickEvent, pointerEnter, pointerExit);

			if (gridImages != null)
			{
				hoverImage.enabled = false;

				// We can only accept up to 4 colours
				if (skinData.LoadoutColours.Length > gridImages.Length)
				{
					Debug.LogError("UICharacterLoadoutButton::SetupButton - colourData has more colours that we have images set up");
					return;
				}

				// Enable all the images
				for (int i = 0; i < gridImages.Length; i++)
				{
					gridImages[i].enabled = true;
				}

				// Example: two colours give a column layout (0 and 2 get the first, 1 and 3 the
				// second); three colours give the first colour to the top pair. Zero colours
				// enable the grid but leave its colours unchanged.
				switch (skinData.LoadoutColours.Length)
				{
					case 1:
						// Set all of the images to be the same
						for (int i = 0; i < gridImages.Length; i++)
						{
							gridImages[i].color = skinData.LoadoutColours[0];
						}
						break;
					case 2:
						gridImages[0].color = skinData.LoadoutColours[0];
						gridImages[2].color = skinData.LoadoutColours[0];
						gridImages[1].color = skinData.LoadoutColours[1];
						gridImages[3].color = skinData.LoadoutColours[1];
						break;
					case 3:
						gridImages[0].color = skinData.LoadoutColours[0];
						gridImages[1].color = skinData.LoadoutColours[0];
						gridImages[2].color = skinData.LoadoutColours[1];
						gridImages[3].color = skinData.LoadoutColours[2];
						break;
					case 4:
						// Set each image to it's corresponding value
						for (int i = 0; i < gridImages.Length; i++)
						{
							// With four colours and more than four images this reads past the
							// colour array, since the loop runs over the images.
							gridImages[i].color = skinData.LoadoutColours[i];
						}
						break;
				}
			}
		}

		// No sprite is set up on this button (such as buttons which show the character being equipped)
		private void SetupButton(UnityAction clickEvent, CharacterLoadoutPointerDelegate pointerEnter, CharacterLoadoutPointerDelegate pointerExit)
		{
			// If the mouse is still within this button before it's reset
			// We will miss the exit so make sure we kill it
			if (cursorInside && OnPointerExitButton != null)
			{
				// Must fire before ResetListeners, which clears the delegate; otherwise the
				// previous owner never sees the exit for the old hover.
				OnPointerExitButton(buttonIndex);
			}

			ResetListeners();
			ResetImages();

			// Make sure the gameObject is active
			SetActive(true);

			// Disable any chips by default
			SetChipState(false);

			// Make the button available to be pressed again
			SetInteractable(true);

			// Re-add the button click event
			button.onClick.AddListener(clickEvent);

			OnPointerEnterButton = pointerEnter;
			OnPointerExitButton = pointerExit;

			// The OnPointerEnter UnityAction calls a Reset of the animator, so we need a workaround here to Check the new setup at the end of the frame
			// If the mouse (cursor) is inside the button still, we can call OnPointerEnter again to refresh the button info on screen as needed
			StartCoroutine(CheckEndOfFramePointerEnter());
		}

		// This method checks at the end of the frame
		// If the cursor is still hovering over the button, then we need to re-call OnPointerEnter so the UI updates as required
		private IEnumerator CheckEndOfFramePointerEnter()
		{
			// One frame wait, after the setup's own animator changes in this frame.
			yield return null;

			if (cursorInside)
			{
				if (OnPointerEnterButton != null)
				{
					OnPointerEnterButton(buttonIndex);
				}

				// This shouldn't normally be required - but if we do fire the OnPointerEnter event
				// We need to make sure the animation doesn't play, since the cursor is no longer hovering over the element
				animator.SetTrigger("Reset");
			}
		}

		public void DisableButton()
		{
			if (cursorInside && OnPointerExitButton != null)
			{
				OnPointerExitButton(buttonIndex);
			}

			ResetListeners();
			SetChipState(false);
			SetActive(false);

			// Cleared after hiding because a deactivated object gets no pointer exit, and a stale
			// true would replay a false exit on the next setup.
			cursorInside = false;
		}

		private void SetActive(bool set)
		{
			gameObject.SetActive(set);
		}

		public void SetInteractable(bool set)
		{
			if (button == null)
			{
				Debug.LogError("UICharacterLoadoutButton::SetInteractable - button is null.");
				return;
			}
				
			button.interactable = set;

			if (set && !cursorInside)
			{
				// We want to reset to a normal state if the element comes back 'interactable' without the cursor over it
				animator.SetTrigger("Normal");
			}
		}

		public bool GetInteractable()
		{
			if (button == null)
			{
				Debug.LogError("UICharacterLoadoutButton::GetInteractable - button is null.");
				return false;
			}

			return button.interactable;
		}

		public void SetEquipped()
		{
			SetChipState(true);
		}

		private void SetChipState(bool set)
		{
			// We want this to be an error since all buttons should have one attached - failing to do so should break this
			if (chipImage == null)
			{
				Debug.LogError("UICharacterLoadoutButton::SetChipState - chipImage is null.");
				return;
			}

			// Enable or disable it
			chipImage.gameObject.SetActive(set);
		}

		public void SetupGridLayoutGroup(Vector2 cellsize)
		{
			if (gridLayoutGroup != null)
			{
				// The grid is laid out two by two, so each cell is half the button size; a 200 by
				// 100 button gives 100 by 50 cells.
				gridLayoutGroup.cellSize = new Vector2(cellsize.x / 2.0f, cellsize.y / 2.0f);
			}
		}

		public void SetLocked(bool locked)
		{
			if (lockedImage != null)
			{
				lockedImage.enabled = locked;
			}

			if (lockedBackgroundImage != null)
			{
				lockedBackgroundImage.enabled = locked;
			}
		}

		public bool IsLocked()
        {
			if (lockedImage != null)
            {
				// Locked state is read from the lock image, so a button with no lockedImage always
				// reports unlocked.
				return lockedImage.enabled;
            }

			return false;
        }

		public void AnimateError()
		{
			// Sound is posted even when there is no Animator, so the error feedback is still
			// heard.
			AkSoundEngine.PostEvent(lockedSound, gameObject);

			if (animator != null)
			{
				animator.SetTrigger("Error");
			}
		}
	}
}
