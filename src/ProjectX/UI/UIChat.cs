/*
 * Drives the chat input UI from events. In arcade mode it hides the input field, chat box, icon
 * and background; otherwise it starts closed. A ChatEnable event carries a flag that opens or
 * closes chat. Opening clears and focuses the input. Closing sends any non-empty text as a
 * ChatServerMessage event with the local player ID, then clears the input. Both opening and
 * closing raise ChatActive on the local player's object. ChatCancel and UI scene changes clear the
 * text first, so closing that way discards the draft instead of sending it.
 */
using UnityEngine;
using UnityEngine.UI;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.Player;
using TMPro;
using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;
using SELDELOR.Localisation;

namespace ProjectX.UI
{
	/// <summary>
	/// Class that handles chat behaviour for the UI
	/// </summary>

	public class UIChat : MonoBehaviour
	{
		public static bool debug = false;

		[SerializeField]
		[Tooltip("Chat Input Field")]
		private TMP_InputField inputField;
		[SerializeField]
		[Tooltip("Input Text for Chat Input Field")]
		private TextMeshProUGUI inputText;

        [SerializeField]
        [Tooltip("Chat Box")]
        private GameObject chatBox;

        [SerializeField]
		[Tooltip("Chat Icon")]
		private GameObject chatIcon;

		[SerializeField]
		[Tooltip("Chat Prompt")]
		private GameObject chatPrompt;


		[SerializeField]
		[Tooltip("Chat Background Image")]
		private GameObject backgroundImage;

		private void Awake()
		{
			RegisterEvents();

			// In arcade mode OnChatEnable is not called here, so the prompt keeps its scene state
			// and no ChatActive event is raised.
			if (UNetManager.Instance.IsArcadeMode)
			{
                // In arcade mode, hide the chat UI
				EnableChatUI(false);
				
				if (chatIcon != null)
				{
					chatIcon.SetActive(false);
				}

				if (backgroundImage != null)
				{
					backgroundImage.SetActive(false);
				}
			}
			else
			{
				// Start with chat disabled
				OnChatEnable(false);
			}
		}

		/// <summary>
		/// UISceneChanged is a static event that holds a delegate to this instance, so it must be
		/// detached when the object is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			UnregisterEvents();
		}

		private void RegisterEvents()
		{
			// Register for the chat events
			EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.ChatEnable), OnChatEnable);
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ChatCancel), OnChatCancel);
			UISceneManager.UISceneChanged += UISceneChanged;
		}

		private void UnregisterEvents()
		{
			// Unregister for the chat events
			EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.ChatEnable), OnChatEnable);
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ChatCancel), OnChatCancel);
			UISceneManager.UISceneChanged -= UISceneChanged;
		}

		/// <summary>
		/// Any UI scene switch outside arcade mode discards the unsent text and closes chat.
		/// </summary>
		private void UISceneChanged(UnityEngine.SceneManagement.Scene previousUIScene, UnityEngine.SceneManagement.Scene newUIScene)
		{
			// Make sure we're not in game mode
			if (!UNetManager.Instance.IsArcadeMode)
			{
				if(debug)
				{
					Debug.LogFormat("UIChat::UISceneChanged - Cancelling Chat - Prev Scene: {0}, New Scene: {1}, Cur Scene: {2}", previousUIScene.name, newUIScene.name, gameObject.scene);
				}

				OnChatCancel();
			}
		}

		/// <summary>
		/// Only the input field and chat box are toggled; the prompt, icon and background are
		/// handled by the callers.
		/// </summary>
		private void EnableChatUI(bool bEnable)
		{
			if (inputField != null)
			{
				inputField.gameObject.SetActive(bEnable);
			}

			if (chatBox != null)
			{
				chatBox.SetActive(bEnable);
			}
		}

		/// <summary>
		/// Called when chat is activated/deactivated
		/// </summary>
		/// <param name="bEnable"></param>
		private void OnChatEnable(bool bEnable)
		{
			if(debug)
			{
				Debug.LogFormat("UIChat::OnChatEnable - Enable: {0}", bEnable);
			}

			// The prompt is the inverse of chat state: it is visible while chat is closed and
			// hidden while chat is open.
			if (chatPrompt != null)
			{
				// Toggle prompt
				chatPrompt.SetActive(!bEnable);
			}

			if (inputField != null)
			{
				inputField.gameObject.SetActive(bEnable);
			}

			if (bEnable)
			{
				// Enable chat
				// Reset input field
				if (inputField != null)
				{
					// The text is cleared before the field is selected and activated, so the
					// player can type straight away into an empty field.
					inputField.text = string.Empty;
					inputField.Select();
					inputField.ActivateInputField();
				}

				// Reset text
				if (inputText != null)
				{
					inputText.text = string.Empty;
				}

				EnableChatUI(true);
			}
			else
			{
				if (inputField != null)
				{
					// The text is read before it is cleared two lines below; an empty string, or
					// text already cleared by OnChatCancel, sends nothing.
					if (!string.IsNullOrEmpty(inputField.text))
					{
						SendMessageToServer(inputField.text);
					}

					// Reset input field
					inputField.text = string.Empty;
					inputField.DeactivateInputField();
				}

				if (inputText != null)
				{
					if (!string.IsNullOrEmpty(inputText.text))
					{
						inputText.text = string.Empty;
					}
				}

				EnableChatUI(false);
			}

			// ChatActive is raised with the same flag on every open and close, including a cancel.
			XPlayer localPlayer = Singleton<PlayerManager>.Instance.GetLocalPlayer();
			if (localPlayer != null)
			{
				// Inform local player we're typing
				EventHandler.ExecuteEvent(localPlayer.gameObject, Events.GetEventIDString(EventID.ChatActive), bEnable);
			}
		}

		/// <summary>
		/// Send the chat message to the server to sync amongst players
		/// </summary>
		/// <param name="msgText"></param>
		private void SendMessageToServer(string msgText)
		{
			// No networking happens in this method; the message leaves as a ChatServerMessage
			// event carrying the sender's ID and the raw text.
			if(debug)
			{
				Debug.LogFormat("UIChat::SendMessageToServer - PlayerID: {0}, Text: {1}", Singleton<PlayerManager>.Instance.LocalPlayerID, msgText);
			}

			// Send Message
			EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ChatServerMessage), Singleton<PlayerManager>.Instance.LocalPlayerID, msgText);
		}

		/// <summary>
		/// Cancels chat
		/// </summary>
		private void OnChatCancel()
		{
			if(debug)
			{
				Debug.LogFormat("UIChat::OnChatCancel");
			}

			// The text must be emptied before OnChatEnable(false), which otherwise would send it
			// as a message.
			if (inputField != null)
			{
				// Reset input field
				inputField.text = string.Empty;
			}

			OnChatEnable(false);
		}
	}
}
