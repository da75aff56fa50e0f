namespace SELDELOR.UI
{
    using System.Collections;
    using System.Collections.Generic;

    using Opsive.ThirdPersonController;

    using ProjectX;

    using UI.SceneManagement;

    using UnityEngine;
    using UnityEngine.SceneManagement;

    using Events = ProjectX.EventSystem.Events;
    using EventSystem = ProjectX.EventSystem;

    public class UIMessagePanel : MonoBehaviour
    {
        // Set to true to enable logging for this class
        public static bool debug = false;

        /// <summary>
        /// Only messages whose messageHandler matches this one are shown by this panel, so several
        /// panels can share the same event.
        /// </summary>
        [SerializeField] private NetworkMessageHandler messageHandler;

        [SerializeField] private List<MessageInfoElement> messageInfoTypes = new List<MessageInfoElement>();

        private UIMessagePanelInfoElement currentlyUsedMessagePanel;

        private List<NetworkMessageData.MessageData> receivedMessages = new List<NetworkMessageData.MessageData>();
        /// <summary>
        /// Zero means no message is currently timing; Update checks for this so one message does
        /// not end twice.
        /// </summary>
        private float messageStartTime;

        // Animation Event constants
        private const string panelFinishedHideEvent = "PanelFinishedHide";
        private const string messageParticles = "MessageParticles";

        private Coroutine endMessageExtraCheck;
        private const float timeDelayToProtectAnimation = 2.0f;
        private const float timeDelayToWaitForMessageAnimations = 2.5f;
        /// <summary>
        /// The fallback waits 4.5 seconds (2.0 plus 2.5) after the hide starts before forcing the
        /// finish event.
        /// </summary>
        private const float timeDelayToGiveUp = timeDelayToProtectAnimation + timeDelayToWaitForMessageAnimations;

        private void Awake()
        {
            EventHandler.RegisterEvent<NetworkMessageData.MessageData>(Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), this.OnReceivedNetworkMessage);
            UISceneManager.UISceneChanged += this.OnUISceneChanged;

            // Init all our UI.
            for (int i = 0; i < this.messageInfoTypes.Count; i++)
            {
                if (this.messageInfoTypes[i].uiElement != null)
                {
                    // Each panel element gets a reference back to this panel, which lets its
                    // animation events call OnAnimationEvent.
                    this.messageInfoTypes[i].uiElement.Init(this);
                }
            }
        }

        private void OnEnable()
        {
            // Messages queued while the object was inactive are not started, so the first one
            // starts here.
            if (this.receivedMessages.Count > 0)
            {
                if (debug)
                {
                    Debug.Log("UIMessagePanel::OnEnable - Messages have been attempted to be called when disabled; show them now.");
                }

                this.SetupNextMessage();
            }
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<NetworkMessageData.MessageData>(Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), this.OnReceivedNetworkMessage);
            UISceneManager.UISceneChanged -= this.OnUISceneChanged;
        }

        /// <summary>
        /// Scene is changing; if we're moving away from our own scene, hide this UI panel.
        /// </summary>
        private void OnUISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            // Skips the check when this object's scene is gone or not loaded, since comparing
            // scenes would mean nothing then.
            if (this.gameObject == null || this.gameObject.scene.IsValid() == false || this.gameObject.scene.isLoaded == false)
            {
                return;
            }

            if (previousUIScene == this.gameObject.scene)
            {
                if (debug)
                {
                    Debug.LogFormat("UIMessagePanel::OnUISceneChanged - moving away from the '{0}' scene; hiding the UI.", this.gameObject.scene.name);
                }

                this.HideMessagePanel();
            }
        }

        private void HideMessagePanel()
        {
            if (this.receivedMessages.Count > 0)
            {
                if (debug)
                {
                    Debug.Log("UIMessagePanel::HideMessagePanel - hiding the panel ui.");
                }

                // The queue is emptied before Hide, so when the hide event arrives,
                // OnAnimationEvent finds nothing to remove or show.
                this.receivedMessages.Clear();
                if (this.currentlyUsedMessagePanel != null)
                {
                    this.currentlyUsedMessagePanel.Hide();
                }
            }
        }

        private void OnReceivedNetworkMessage(NetworkMessageData.MessageData messageData)
        {
            if (messageData == null)
            {
                Debug.LogError("UIMessagePanel::OnReceivedNetworkMessage - messageData is null.");
                return;
            }

            if (messageData.messageHandler == this.messageHandler)
            {
                if (debug)
                {
                    Debug.LogFormat("UIMessagePanel::OnReceivedNetworkMessage - manager '{0}', received a message with type: {1}", this.gameObject.name, messageData.messageType);
                }

                // Before displaying the message, check that this message is for us to see (killer / victim are defined for this message type).
                if (!this.MessageIsForLocalPlayer(messageData))
                {
                    if (debug)
                    {
                        Debug.LogFormat("UIMessagePanel::OnReceivedNetworkMessage - manager '{0}', ignoring message with type: {1} because it is not for us", this.gameObject.name, messageData.messageType);
                    }

                    return;
                }

                // Check priority of message and how many messages we've got in the queue first
                if (this.receivedMessages.Count > 0 && messageData.messagePriority == MessagePriority.Unimportant)
                {
                    if (debug)
                    {
                        Debug.LogFormat(
                            "UIMessagePanel::OnReceivedNetworkMessage - manager '{0}', message type '{1}' is being ignored; message is unimportant, and we already have messages queued.", 
                            this.gameObject.name,
                            messageData.messageType);
                    }
                    
                    // Ignore this message, don't queue it.
                    return;
                }

                // If the message is important, insert it at the front of the list (but after the current message on show).
                if (this.receivedMessages.Count >= 2 && messageData.messagePriority == MessagePriority.Important)
                {
                    this.receivedMessages.Insert(1, messageData);
                }
                // If the message is urgent, clean the list and start the new one immediately.
                else if (messageData.messagePriority == MessagePriority.Urgent)
                {
                    // An urgent message empties the queue and hides the current panel; the new
                    // message then starts below because the count is 1.
                    this.receivedMessages.Clear();
                    if (this.currentlyUsedMessagePanel != null)
                    {
                        this.currentlyUsedMessagePanel.Hide();
                    }

                    if (this.endMessageExtraCheck != null)
                    {
                        this.StopCoroutine(this.endMessageExtraCheck);
                        this.endMessageExtraCheck = null;
                    }

                    this.receivedMessages.Add(messageData);
                }
                else
                {
                    // Otherwise, just queue the messages.
                    this.receivedMessages.Add(messageData);
                }

                // Only a new first entry starts showing; later entries wait for the hide event of
                // the message before them.
                if (this.receivedMessages.Count == 1 && this.gameObject.activeInHierarchy)
                {
                    if (debug)
                    {
                        Debug.Log("UIMessagePanel::OnReceivedNetworkMessage - no other messages being shown; display this newly received message.");
                    }

                    this.SetupNextMessage();
                }
                else if (!this.gameObject.activeInHierarchy)
                {
                    if (debug)
                    {
                        Debug.Log("UIMessagePanel::OnReceivedNetworkMessage - UIMessagePanel is hidden in the hierarchy; waiting till enabled to show messages.");
                    }
                }
            }
        }

        private bool MessageIsForLocalPlayer(NetworkMessageData.MessageData messageData)
        {
            // Before displaying the message, check that this message is for us to see (killer / victim are defined for this message type).
            if (messageData.messageType == NetworkMessageType.QuarryKill ||
                messageData.messageType == NetworkMessageType.HunterKill ||
                messageData.messageType == NetworkMessageType.InnocentKill ||
                messageData.messageType == NetworkMessageType.InnocentKillSelfDefence ||

                messageData.messageType == NetworkMessageType.ArrestedDuringAttack ||
                messageData.messageType == NetworkMessageType.Humiliate ||
                messageData.messageType == NetworkMessageType.ArrestedPreAttack ||
                messageData.messageType == NetworkMessageType.ArrestedDuringHumiliation)
            {
                if (!MessageNetworkManager.IsLocalPlayerKiller(messageData))
                {
                    // Ignore this message; not for us.
                    return false;
                }
            }

            return true;
        }

        private void SetupNextMessage()
        {
            if (this.receivedMessages.Count > 0)
            {
                if (this.receivedMessages[0] == null)
                {
                    Debug.LogError("UIMessagePanel::SetupNextMessage - received message is null!");
                    return;
                }

                // Choose the matching given UI to the message type; inefficient, but gets the job done.
                this.currentlyUsedMessagePanel = null;
                for (int i = 0; i < this.messageInfoTypes.Count; i++)
                {
                    // The first entry with a matching info type wins, so duplicate types in
                    // messageInfoTypes after it are never used.
                    if (this.messageInfoTypes[i].messageInfoType == this.receivedMessages[0].messageInfoType)
                    {
                        this.currentlyUsedMessagePanel = this.messageInfoTypes[i].uiElement;
                        break;
                    }
                }

                if (this.currentlyUsedMessagePanel == null)
                {
                    Debug.LogWarningFormat("UIMessagePanel::SetupNextMessage - Panel '{0}' is not setup to handle a message of info type {1}", this.gameObject.name, this.receivedMessages[0].messageInfoType);
                    // On this path the message stays at the front with no timer started, so the
                    // queue does not move on until it is hidden or cleared.
                    return;
                }

                // Setup UI given the content provided in the message.
                this.currentlyUsedMessagePanel.SetupMessage(this.receivedMessages[0]);

                // Start the timer for the display of the message (defined in the message data).
                this.messageStartTime = Time.time;
            }
            else
            {
                Debug.LogWarning("UIMessagePanel::SetupNextMessage - no messages in our list; cannot show anything.");
            }
        }

        private void EndOfMessageEvent(NetworkMessageType type)
        {
        }

        /// <summary>
        /// Callback for animation events; we may parse these later to provide this UI with juicier animations and thus more effects.
        /// </summary>
        public void OnAnimationEvent(string eventName)
        {
            if (eventName == panelFinishedHideEvent)
            {
                if (debug)
                {
                    Debug.Log("UIMessagePanel::OnAnimationEvent - received End Message event; hide animation has finished.");
                }

                // A message still timing has not started its hide, so this event is left over
                // from the message shown before it.
                if (this.messageStartTime > 0)
                {
                    return;
                }

                // The hide finished on time, so the fallback coroutine is stopped and cannot
                // remove a second message.
                if (this.endMessageExtraCheck != null)
                {
                    this.StopCoroutine(this.endMessageExtraCheck);
                }

                if (this.receivedMessages.Count > 0)
                {
                    // Slot 0 is always the message that was on show, so it is removed only after
                    // its hide animation ends.
                    this.receivedMessages.RemoveAt(0);
                }
                else if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("UIMessagePanel::OnAnimationEvent - panelFinishedHideEvent called when no messages were in list");
                }

                // Attempt to show the next message, if there is one.
                if (this.receivedMessages.Count > 0)
                {
                    if (debug)
                    {
                        Debug.Log("UIMessagePanel::OnAnimationEvent - another message is ready to show; show it!.");
                    }

                    this.SetupNextMessage();
                }
            }
            else if (eventName == messageParticles)
            {
                if (this.currentlyUsedMessagePanel != null)
                {
                    this.currentlyUsedMessagePanel.PlayParticles();
                }
            }
            else
            {
                Debug.LogWarningFormat("UIMessagePanel::OnAnimationEvent - event '{0}' is not currently handled.", eventName);
            }
        }

        private void Update()
        {
            // Check if messages are finished on show; we need to check message time manually as we need to control the animating off state manually.
            if (this.receivedMessages.Count > 0 && this.messageStartTime > 0 && Time.time >= (this.messageStartTime + this.receivedMessages[0].messageDuration))
            {
                if (debug)
                {
                    Debug.LogFormat("UIMessagePanel::Update - message (type '{0}') has finished.", this.receivedMessages[0].messageType.ToString());
                }

                this.EndOfMessageEvent(this.receivedMessages[0].messageType);
                // Cleared before the hide starts, so the timeout fires only once per message.
                this.messageStartTime = 0;

                // Start hide animation, on anim event, we'll find this UI to hide it and start another message if available.
                if (this.currentlyUsedMessagePanel != null)
                {
                    this.currentlyUsedMessagePanel.HideAnimate();
                }

                // If the panel never sends PanelFinishedHide, this fallback sends it, so the queue
                // cannot stall.
                this.endMessageExtraCheck = this.StartCoroutine(this.EndMessageExtraCheck());
            }
        }

        private IEnumerator EndMessageExtraCheck()
        {
            yield return new WaitForSeconds(timeDelayToGiveUp);

            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("UIMessagePanel::EndMessageExtraCheck - End Message event was not received; forcing the event.");
            }

            this.OnAnimationEvent(panelFinishedHideEvent);
        }
    }
}
