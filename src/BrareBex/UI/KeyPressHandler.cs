using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrareBex.UI
{
	/// <summary>
	/// This abstract class handles key presses and decides whether to respond to key down/up events.  If the correct event occurrs then the virtual method
	/// TakeAction() is called to perform the app-specific functionality.
	/// 
	/// Sub-classes would typically override TakeAction() and take some pre-defined action.  The key state is checked on Update.
	/// </summary>
	public abstract class KeyPressHandler : MonoBehaviour
	{
		/// <summary>How we determine if we should should respond to key down or key up events.</summary>
		public enum KeyPressType
		{
			/// <summary>
			/// KeyDown fires on the press frame, and KeyUp fires on the release frame.
			/// </summary>
			KeyDown,
			KeyUp
		}

		/// <summary>What key needs to be pressed for us to react?</summary>
		[SerializeField, Tooltip("What key needs to be pressed for us to react?")]
		private KeyCode keyToPress;

		/// <summary>Should we react to key down or key up events?</summary>
		[SerializeField, Tooltip("Should we react to key down or key up events?")]
		private KeyPressType keyPressType = KeyPressType.KeyUp;		// default to keyup..

		/// <summary>After this object is enabled, how many seconds should we wait before responding to button clicks?</summary>
		[SerializeField, Tooltip("After this object is enabled, how many seconds should we wait before responding to button clicks?")]
		private float timeToWaitOnEnable = 0.5f;

		/// <summary>At what time after the object is enabled can we start responding to button clicks?</summary>
		private float waitEndTime = -1f;

		/// <summary>Start the wait period before we respond to key presses.</summary>
		private void OnEnable()
		{
			// wait a little while so we don't activate ourselves while the enter key has been pressed!
			if( timeToWaitOnEnable > 0f)
			{
				// Time.time is scaled time, so if timeScale is 0 the wait never ends.
				waitEndTime = Time.time + timeToWaitOnEnable;
			}
		}

		/// <summary>Check to see if our key has been pressed down or up and call TakeAction if we should.</summary>
		private void Update()
		{
			// If we're in the wait state just return..
			if(Time.time < waitEndTime)
			{
				return;
			}

			// KeyCode.None turns the handler off entirely.
			if( keyToPress != KeyCode.None)
			{
				if( keyPressType == KeyPressType.KeyDown)
				{
					// Check the key down event..
					if( Input.GetKeyDown( keyToPress) == true)
					{
						TakeAction();
					}
				}
				else
				{
					// Check the key up event..
					if( Input.GetKeyUp( keyToPress) == true)
					{
						TakeAction();
					}
				}
			}	// check to see if we have a set button press..
		}

		/// <summary>This method is defined by child classes.  Take whatever action is appropriate when the event is triggered.</summary>
		protected abstract void TakeAction();
	}
}
