/*
 * Shows one quarry icon with up and down arrows for whether the quarry is above, level, below or
 * hidden. SetState toggles the arrows and sets the icon's alpha, ignoring a repeat of the current
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectX.UI.HUD
{
	public class QuarryLocatorHUDElement : MonoBehaviour
	{
		public enum QuarryLocatorIconState
		{
			None = 0,
			Hidden = 1,
			Above = 2,
			Same = 3,
			Below = 4,
			Total = 5,
		}

		public Image icon;

		[SerializeField]
		private Image upperArrow;
		[SerializeField]
		private Image lowerArrow;

		private Color fullyShownColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		private Color halfShownColour = new Color(1.0f, 1.0f, 1.0f, 0.6f);
		private Color hiddenColour = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		/// <summary>
		/// Starts as Same, so a first SetState(Same) does nothing and leaves the arrows and colour
		/// as set in the scene.
		/// </summary>
		private QuarryLocatorIconState state = QuarryLocatorIconState.Same;

		public QuarryLocatorIconState State
		{
			get { return state; }
		}

		/// <summary>
		/// Hidden and Same turn off both arrows, Above shows only the upper and Below only the
		/// lower, and the icon's alpha is 0, 1 or 0.6. None and Total store the state without
		/// changing any visuals.
		/// </summary>
		public void SetState(QuarryLocatorIconState setState)
		{
			if ( state != setState )
			{
				state = setState;

				if ( state == QuarryLocatorIconState.Hidden )
				{
					upperArrow.enabled = false;
					lowerArrow.enabled = false;

					SetColour(hiddenColour);
				}
				else if ( state == QuarryLocatorIconState.Above )
				{
					upperArrow.enabled = true;
					lowerArrow.enabled = false;
					
					SetColour(halfShownColour);
				}
				else if ( state == QuarryLocatorIconState.Same )
				{
					upperArrow.enabled = false;
					lowerArrow.enabled = false;
					
					SetColour(fullyShownColour);
				}
				else if ( state == QuarryLocatorIconState.Below )
				{
					upperArrow.enabled = false;
					lowerArrow.enabled = true;
					
					SetColour(halfShownColour);
				}
			}
		}

		/// <summary>
		/// Sets the icon's colour directly, apart from the state logic, so a later SetState with a
		/// new state overwrites it.
		/// </summary>
		public void SetColour(Color colour)
		{
			icon.color = colour;
		}
	}
}
