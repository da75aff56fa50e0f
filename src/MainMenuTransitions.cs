/*
 * Posts the main-menu transition-in and transition-out sound events on this game object, with both
 * event IDs picked in the Inspector from the generated event list.
 */
using UnityEngine;

public class MainMenuTransitions : MonoBehaviour
{
    #region Instance Variables

    [SerializeField]
	[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
	private uint mainMenuTransInEvent = AK.EVENTS.PLAY_MAINMENUTRANSIN;

	[SerializeField]
	[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
	private uint mainMenuTransOutEvent = AK.EVENTS.PLAY_MAINMENUTRANSOUT;

    #endregion Instance Variables

    #region Public Methods

	public void playMainMenuTransIn()
	{
		// Skips posting when the field is 0 or set to the template entry, so an unset event plays
		// nothing.
		if (mainMenuTransInEvent != 0u && mainMenuTransInEvent != AK.EVENTS._TEMPLATE)
		{
			AkSoundEngine.PostEvent(mainMenuTransInEvent, gameObject);
		}	    
	}
	
	public void playMainMenuTransOut()
	{
		if (mainMenuTransOutEvent != 0u && mainMenuTransOutEvent != AK.EVENTS._TEMPLATE)
		{
			AkSoundEngine.PostEvent(mainMenuTransOutEvent, gameObject);
		}	    
	}
    #endregion Public Methods
}
