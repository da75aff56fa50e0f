/*
 * Makes a UI Button report its configured action type to a settings list view when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsConfigButton : MonoBehaviour 
{
	public enum SettingsConfigButtonType
	{
		Save,
		Default,
		Back,
		ClearCache
	}
	
	[SerializeField]
	SettingsConfigListView	settingsListView;
	[SerializeField]
	SettingsConfigButtonType 	buttonType;
	
	Button 					settingsConfigButton;
	
	void Awake()
	{
		settingsConfigButton = GetComponent<Button>();
		// The click listener is added only when both the Button and the list view are present;
		// otherwise an error is logged and clicks do nothing.
		if( settingsConfigButton != null )
		{
			if( settingsListView != null )
			{
				settingsConfigButton.onClick.AddListener( () => { ButtonPressed(); } );
			}
			else
			{
				Debug.LogError( "SettingsConfigButton::Awake - settingsListView is not set!" );
			}
		}
		else
		{
			Debug.LogError( "SettingsConfigButton::Awake - No Button component found on the gameObject." );
		}
	}
	
	void ButtonPressed()
	{
		// Rechecked at click time before the button type is forwarded to SettingsButtonPressed.
		if( settingsListView != null )
		{
			settingsListView.SettingsButtonPressed( buttonType );
		}
	}
}
