using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrareBex.UI
{
	/// <summary>
	/// This class responds to key up or key down events by changing the current selection within a canvas.
	/// 
	/// This component is useful for supporting keyboard navigation.  In addition to specifying a key, you must also specifiy the next selectable you
	/// want to be highlighted when that key is hit.  This selectable might be in a completely different part of the scene.  There is built in logic to
	/// prevent the responding to more than one component in a given frame.  This allows you to easily add this component to all interactive elements and
	/// pick out the ones that need to respond to the keybord input.  This component breaks the Single-Responsibility Principle, slightly.
	/// </summary>
	[RequireComponent(typeof(Selectable))]
	public class KeyPressToChangeSelection : KeyPressHandler, ISelectHandler, IDeselectHandler
	{
		/// <summary>What Selectable should be selected when the desired button is pressed?</summary>
		[SerializeField, Tooltip("What Selectable should be selected when the desired button is pressed?")]
		private Selectable nextSelectable;
		
		/// <summary>Remember whether our button is currently selected or not.</summary>
		private bool isSelected;
		
		/// <summary>This is a static flag; we only want one component in a given frame to respond to keyboard input.</summary>
		private static bool actionTaken = false;

		/// <summary>Called when selection changes.  In this case we set our state boolean.</summary>
		public void OnSelect(BaseEventData eventData)
		{
			this.isSelected = true;
		}

		/// <summary>Same, but reset the boolean.</summary>
		public void OnDeselect(BaseEventData eventData)
		{
			this.isSelected = false;
		}

		/// <summary>Perform the action.  We want to set the new selectable.</summary>
		protected override void TakeAction()
		{
			// Only the selected element reacts, so the same key can sit on every element. The
			// static flag stops the newly selected element from acting again in the same frame.
			if( this.isSelected && !actionTaken && nextSelectable != null)
			{
				// note: we will automatically be deselected (via OnDeselect()) when the new item is selected..
				actionTaken = true;
				// Select raises OnDeselect here and OnSelect on the target right away. Without
				// actionTaken, the target could chain on in the same frame if its Update runs
				// later.
				nextSelectable.Select();
			}
		}

		/// <summary>Reset our static boolean so that we're ready for the next frame.</summary>
		private void LateUpdate()
		{
			// LateUpdate runs after every Update, so the flag is cleared once per frame before the
			// next frame's input. It only runs while this component is enabled.
			KeyPressToChangeSelection.actionTaken = false;
		}
	}
}
