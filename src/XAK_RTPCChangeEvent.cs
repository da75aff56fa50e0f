using UnityEngine;

/// \brief Simple demo of how to execute a custom handler to a AK UnityEvent in Wwise.
[AddComponentMenu("Wwise/XAK_RTPCChangeEvent")]
public class XAK_RTPCChangeEvent : AkUnityEventHandler
{
	[SerializeField] float value = 0.0f;
	[SerializeField] string parameterName = string.Empty;

	public override void HandleEvent( GameObject in_gameObject )
	{
		// No game object is passed, so this sets the RTPC globally; in_gameObject is not used.
		AkSoundEngine.SetRTPCValue( parameterName, value );
	}
}
