using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrareBex.UI
{
	/// <summary>
	/// This class responds to key up or key down events by triggering the button's associated onClick event.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class KeyPressToButtonClick : KeyPressHandler
	{
		// the wwise sound that is played when the button is clicked
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		public uint clickSound;
		/// <summary>The button we're listing to.</summary>
		private UnityEngine.UI.Button button;
	
		/// <summary>Just get a reference to our button.</summary>
		private void Awake()
		{
			// RequireComponent makes sure the Button exists, but the null check below still covers
			// a destroyed one.
			button = this.GetComponent<UnityEngine.UI.Button>();
		}
		
		/// <summary>Perform the button action by raising the onClick event.</summary>
		protected override void TakeAction()
		{
			// Non-interactable buttons ignore the key, which matches mouse behaviour.
			if( button && button.interactable)
			{
				// Sound is skipped for an unset value (0) or the template entry.
				if( clickSound != 0 && clickSound != AK.EVENTS._TEMPLATE)
				{
					AkSoundEngine.PostEvent( clickSound, gameObject);
				}
				// Invoking onClick directly runs the listeners but not the button's visual press
				// transition.
				button.onClick.Invoke();
			}
		}	// TakeAction
	}	// KeyPressToButtonClick
}
