/*
 * Shows localised status messages in a fixed pool of reusable UI elements, stacked from one corner
 * of a parent rect. Event handlers registered in Start turn network, connection, name and chat
 * events into StatusUpdateData entries and push them onto a FIFO queue; nothing is displayed when
 * an entry is enqueued. Each Update moves at most one queued entry into a free or reclaimable
 * element, then retires the oldest shown element once it has timed out and finished fading. Shown
 * elements sit in a list ordered oldest first, and ArrangeStatuses places the newest at the corner
 * with older ones stepped away from it.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using System.Collections.Generic;
using ProjectX.Player;

namespace ProjectX.UI.HUD
{

    public class StatusUpdatesHUD : MonoBehaviour
    {
        /// <summary>
        /// Static, so it affects every instance at once; it gates the lifecycle and per-event logs.
        /// </summary>
        public static bool debug = false;
        /// <summary>
        /// Also static; it gates only the per-element logs in UpdateAllUnusedElements.
        /// </summary>
        public static bool debugUpdateMessages = false;
        
        /// <summary>
        /// Each key below is an I2 localisation term passed to an element through
        /// SetLocalisationTerm. TermsPopup lets it be picked from the term list in the inspector.
        /// GetLocalisationKeyForMessageType or the handler that builds the update decides which key
        /// is used.
        /// </summary>
        [TermsPopup]
        [SerializeField]
        string arrestedLocalisationKey = "HUD/StatusUpdate_Arrested";

        [TermsPopup]
        [SerializeField]
        string quarryKillLocalisationKey = "HUD/StatusUpdate_QuarryKill";

        [TermsPopup]
        [SerializeField]
        string hunterKillLocalisationKey = "HUD/StatusUpdate_HunterKill";

        [TermsPopup]
        [SerializeField]
        string innocentKillLocalisationKey = "HUD/StatusUpdate_InnocentKill";

        [TermsPopup]
        [SerializeField]
        string playerJoinedLocalisationKey = "HUD/StatusUpdate_PlayerJoined";

        [TermsPopup]
        [SerializeField]
        string playerLeftLocalisationKey = "HUD/StatusUpdate_PlayerLeft";

        [TermsPopup]
        [SerializeField]
        string chatLocalisationKey = "HUD/StatusUpdate_Chat";

        [TermsPopup]
        [SerializeField]
        string humiliateLocalisationKey = "HUD/StatusUpdate_Humiliate";

        [TermsPopup]
        [SerializeField]
        string quarryCounterLocalisationKey = "HUD/StatusUpdate_QuarryCounter";

        [TermsPopup]
        [SerializeField]
        string hunterCounterLocalisationKey = "HUD/StatusUpdate_HunterCounter";

        [TermsPopup]
        [SerializeField]
        string newQuarryLocalisationKey = "HUD/NewQuarryText";

        [TermsPopup]
        [SerializeField]
        string newHunterLocalisationKey = "HUD/NewHunterText";

        [TermsPopup]
        [SerializeField]
        string lostHunterLeftLocalisationKey = "HUD/LostHunterLeftText";

        [TermsPopup]
        [SerializeField]
        string roundEnd60LocalisationKey = "HUD/RoundEnd60Text";

        [TermsPopup]
        [SerializeField]
        string roundEnd10LocalisationKey = "HUD/RoundEnd10Text";

        [TermsPopup]
        [SerializeField]
        string rfkChangedLocalisationKey = "HUD/RFK_HowToOpen";

        /// <summary>
        /// Applied only to updates of MessageType.Secondary, after their term has been set.
        /// </summary>
        [SerializeField]
        Color secondaryMessageColour;

        /// <summary>
        /// Cloned maxStatusesShown times in Awake. No elements are created after that, so the pool
        /// size caps what can be on screen.
        /// </summary>
        [SerializeField]
        StatusUpdateElement statusUpdatePrefab;

        /// <summary>
        /// Awake raises values below 1 to 1 and logs an error, because an empty pool would never
        /// display anything.
        /// </summary>
        [Tooltip("How many status update elements can be shown at once? Any further updates will be queued until something can be removed.")]
        [Range(1, 20)]
        [SerializeField]
        int maxStatusesShown = 5;

        /// <summary>
        /// Checked in GetUnusedElement when the pool is empty. The oldest shown element is taken
        /// over only after it has been shown strictly longer than this.
        /// </summary>
        [Tooltip("The minimum length of time (in seconds) that a status update can be displayed for. Will only be used if Max Stauses Shown is exceeded.")]
        [SerializeField]
        float minMessageDuration = 1f;

        /// <summary>
        /// UpdateShownMessages compares this only against the oldest shown element, so newer
        /// elements wait for it even when their own time has passed.
        /// </summary>
        [Tooltip("The maximum length of time (in seconds) that a status update should be displayed for. Message will fade out after this time.")]
        [SerializeField]
        float maxMessageDuration = 5f;

        /// <summary>
        /// Turned into a signed per-element offset along one axis by GetElementPositionChange.
        /// </summary>
        [Tooltip("How much space (in whatever Unity uses for UI units) should be allowed between status updates.")]
        [SerializeField]
        float messageSpacing = 30f;

        /// <summary>
        /// Chooses both the parent corner used as the anchor and the axis and sign of the spacing
        /// offset.
        /// </summary>
        [Tooltip("The direction that the status messages will appear in. e.g. TopToBottom = new messages will appear at the top of the "+
            "element and push old ones down.")]
        [SerializeField]
        StatusDirection statusUpdateDirection;

        [Tooltip("The Transform all status updates will be parented to. Will use this object if null.")]
        [SerializeField]
        Transform statusUpdatesParent;

        /// <summary>
        /// Hidden elements ready to take a queued update. Filled in Awake and refilled as shown
        /// elements finish.
        /// </summary>
        List<StatusUpdateElement> unusedStatusUpdateElements;
        /// <summary>
        /// Elements that are showing or fading, in display order. Index 0 is the oldest and is the
        /// only one checked for expiry or reuse; the last entry is the newest.
        /// </summary>
        List<StatusUpdateElement> usedStatusUpdateElements;

        /// <summary>
        /// Updates waiting for an element. Handlers only enqueue; entries are consumed one per
        /// frame in Update, or as a batch in OnEnable.
        /// </summary>
        Queue<StatusUpdateData> unshownUpdates = new Queue<StatusUpdateData>();

        //Used to prevent double showing the player connected status update because the server sends both a connected and name set update when the player joins
        List<uint> recentlyConnectedPlayers = new List<uint>();

        /// <summary>
        /// The pool has to be built here because OnEnable runs right after Awake and before Start,
        /// and UpdateAllUnusedElements reads both lists.
        /// </summary>
        void Awake()
        {
            if (statusUpdatesParent == null)
            {
                statusUpdatesParent = transform;
            }

            // Generate the required status update elements
            if (maxStatusesShown < 1)
            {
                Debug.LogErrorFormat(this.gameObject, "StatusUpdatesHUD::Awake - maxStatusesShown set to {0}, must be a minimum of 1! Will default to 1.", maxStatusesShown);
                maxStatusesShown = 1;
            }

            unusedStatusUpdateElements = new List<StatusUpdateElement>(maxStatusesShown);
            usedStatusUpdateElements = new List<StatusUpdateElement>(maxStatusesShown);

            for (int i = 0; i < maxStatusesShown; i++)
            {
                StatusUpdateElement newElement = Instantiate(statusUpdatePrefab) as StatusUpdateElement;
                newElement.Hide(true);
                // Passing false keeps the prefab's local position, rotation and scale under the
                // new parent instead of preserving its world placement.
                newElement.transform.SetParent(statusUpdatesParent, false);
                unusedStatusUpdateElements.Add(newElement);
            }
        }

        void Start()
        {
            // Handlers are registered from Start until OnDestroy. They stay registered while the
            // component is disabled, so updates keep queuing even though Update does not run.
            RegisterEvents();
        }

		void OnDestroy()
        {
            UnregisterEvents();
            // Drops any IDs whose name-set event never arrived.
            recentlyConnectedPlayers.Clear();
        }
        
        void RegisterEvents()
        {
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<NetworkMessageData.MessageData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerConnected), OnPlayerConnectedLocal);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerNameSet), OnPlayerNameSet);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerDisconnected), OnPlayerDisconnectedLocal);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatMessage), OnChatMessage);
        }

        void UnregisterEvents()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<NetworkMessageData.MessageData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerConnected), OnPlayerConnectedLocal);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerNameSet), OnPlayerNameSet);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerDisconnected), OnPlayerDisconnectedLocal);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatMessage), OnChatMessage);
        }
        
        void OnEnable()
        {
            if (debug) Debug.Log("StatusUpdatesHUD - OnEnable");
            // Drains updates that queued while the component was disabled into pooled elements,
            // instead of releasing them one per frame.
            UpdateAllUnusedElements();
        }

        void OnDisable()
        {
            if (debug) Debug.Log("StatusUpdatesHUD - OnDisable");
        }

        void UpdateAllUnusedElements()
        {
            if (debug) Debug.Log("StatusUpdatesHUD - UpdateAllUnusedElements");

            if (unshownUpdates.Count > 0)
            {
                if (debugUpdateMessages) Debug.LogFormat("StatusUpdatesHUD - UpdateAllUnusedElements - Unshown Updates: {0}", unshownUpdates.Count);

                if (unusedStatusUpdateElements.Count > 0)
                {
                    if (debugUpdateMessages) Debug.LogFormat("StatusUpdatesHUD - UpdateAllUnusedElements - Unused Elements: {0}", unusedStatusUpdateElements.Count);

                    // The i-- after RemoveAt keeps the index on the element that slid into the
                    // freed slot. Only elements with HasSetParams are filled; the others stay
                    // unused. Example: unused [A,B,C] with 2 queued. A is taken and i returns to
                    // 0, then B, now at 0, is taken. The queue is empty, so C stays in the pool.
                    for (int i = 0; i < unusedStatusUpdateElements.Count && unshownUpdates.Count > 0; i++)
                    {
                        StatusUpdateElement element = unusedStatusUpdateElements[i];

                        if (element != null && element.HasSetParams)
                        {
                            if (debugUpdateMessages) Debug.LogFormat("StatusUpdatesHUD - UpdateAllUnusedElements - Element: [{0}], {1}", i, element.name);

                            // The loop stops once the queue has run out. Each processed element
                            // is shown and moved from the unused list to the used list.
                            ProcessElement(element);

                            element.Show();
                            unusedStatusUpdateElements.RemoveAt(i--);
                            usedStatusUpdateElements.Add(element);
                            ArrangeStatuses();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only message is set, and it is used as the localisation term. The type defaults to
        /// Status, the name is null and the IDs and score are 0, so ProcessElement takes its ID
        /// branch.
        /// </summary>
        public void ShowMessage(string message)
        {
            StatusUpdateData newUpdate = new StatusUpdateData() { message = message };
            unshownUpdates.Enqueue(newUpdate);
        }

        void OnPlayerConnectedLocal(uint playerID)
        {
            // Ignores the local player's own connection and any event that arrives before
            // PlayerManager exists.
            if(PlayerManager.Instance == null || PlayerManager.Instance.LocalPlayerID == playerID)
            {
                return;
            }

            var player = PlayerManager.Instance.GetPlayerByNetId(playerID);

            if (player == null)
            {
                Debug.LogErrorFormat("StatusUpdatesHUD::OnPlayerConnectedLocal - Could not find player with ID {0}!", playerID);
                return;
            }

            // AI-controlled players never get a join message.
            if (player.IsAIControlled)
            {
                return;
            }

            // Only records the ID. OnPlayerNameSet enqueues the join update once the name arrives.
            recentlyConnectedPlayers.Add(playerID);

            if (debug) Debug.LogFormat("StatusUpdatesHUD::OnPlayerConnectedLocal - Added recently connected player with ID {0}", playerID);
        }

        void OnPlayerNameSet(uint playerID, string playerName)
        {
            // An empty name returns before touching the list, so the ID stays recorded and a later
            // valid name still produces the join message. Remove takes out one recorded entry, so
            // later name changes for that ID only log.
            if (string.IsNullOrEmpty(playerName))
            {
                Debug.LogWarningFormat("StatusUpdatesHUD::OnPlayerNameSet - Player with ID: {0} has invalid name!", playerID);
                return;
            }
            else if(recentlyConnectedPlayers.Contains(playerID))
            {
                recentlyConnectedPlayers.Remove(playerID);

                StatusUpdateData newUpdate = new StatusUpdateData() { message = playerJoinedLocalisationKey, targetPlayerName = playerName };
                unshownUpdates.Enqueue(newUpdate);
            }
            else
            {
                if (debug) Debug.LogFormat("StatusUpdatesHUD::OnPlayerNameSet - Player not recently connected with ID {0}", playerID);
            }
        }

        /// <summary>
        /// Unlike joins, leaves are enqueued at once, named through LobbyNetworkManager. Both
        /// managers must exist and the player must still be found by PlayerManager at this point;
        /// AI players are skipped silently.
        /// </summary>
        void OnPlayerDisconnectedLocal(uint playerID)
        {
            if (PlayerManager.Instance == null || LobbyNetworkManager.Instance == null)
            {
                return;
            }

            var player = PlayerManager.Instance.GetPlayerByNetId(playerID);

            if (player == null)
            {
                Debug.LogErrorFormat("StatusUpdatesHUD::OnPlayerDisconnected - Could not find player with ID {0}!", playerID);
                return;
            }

            if (player.IsAIControlled)
            {
                return;
            }

            StatusUpdateData newUpdate = new StatusUpdateData() { message = playerLeftLocalisationKey, targetPlayerName = LobbyNetworkManager.Instance.GetPlayerName(playerID) };
            unshownUpdates.Enqueue(newUpdate);

            if (debug) Debug.LogFormat("StatusUpdatesHUD::OnPlayerDisconnectedLocal - Payer disconnected with ID {0}", playerID);
        }

        /// <summary>
        /// The shape of the values array decides the update. With 11 or more values it is a
        /// kill-style update with two player IDs and a score. With exactly one it is a
        /// single-target update. Otherwise only Secondary-handler messages are accepted. Types with
        /// no mapped key are dropped without a log.
        /// </summary>
        void OnReceivedNetworkMessage(NetworkMessageData.MessageData messageData)
        {
            bool usedCounter = false;

            // Read before the key lookup because it selects between the kill and counter keys.
            // Unboxing needs an exact type, so values[5] must hold a boxed bool.
            if(messageData.values.Length >= 11)
            {
                // Are these kill type messages (have target and secondary player IDs) then do we need to use the counter variation of the messages?
                usedCounter = (bool)messageData.values[5];
            }

            string localisationTerm = GetLocalisationKeyForMessageType(messageData.messageType, usedCounter);
            
            // In the kill branch, values[1] becomes the target and values[0] the secondary player,
            // and both must be boxed uint. In the single branch, values[0] must be a boxed int: it
            // is unboxed to int first, because unboxing it straight to uint throws
            // InvalidCastException. Secondary updates carry no player ID, so targetPlayerID stays
            // 0.
            if(localisationTerm != null)
            {
                if (messageData.values.Length >= 11)
                {
                    // Expecting a message with a target and a secondary player (e.g. QuarryKill)
                    StatusUpdateData newUpdate = new StatusUpdateData() { message = localisationTerm, targetPlayerID = (uint)messageData.values[1], secondaryPlayerID = (uint)messageData.values[0], scoreValue = GetTotalScoreForMessage(messageData) };
                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("OnReceivedNetworkMessage - Kill Message - Msg: {0}, Target ID: {1}, Secondary ID: {2}, Score: {3}", newUpdate.message, newUpdate.targetPlayerID, newUpdate.secondaryPlayerID, newUpdate.scoreValue));
                    }
                    unshownUpdates.Enqueue(newUpdate);
                }
                else if (messageData.values.Length == 1)
                {
                    // Expecting a message with a single player ID (e.g. ArrestedDuringAttack)
                    StatusUpdateData newUpdate = new StatusUpdateData() { message = localisationTerm, targetPlayerID = (uint)(int)messageData.values[0] };
                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("OnReceivedNetworkMessage - Message - Msg: {0}, Target ID: {1}", newUpdate.message, newUpdate.targetPlayerID));
                    }
                    unshownUpdates.Enqueue(newUpdate);
                }
                else if(messageData.messageHandler == SELDELOR.UI.NetworkMessageHandler.Secondary)
                {
                    // Expect a message with some data to replace in string (e.g. {0})
                    StatusUpdateData newUpdate = new StatusUpdateData() { messageType = MessageType.Secondary, message = localisationTerm};
                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("OnReceivedNetworkMessage - Secondary Message - Msg: {0}, Target ID: {1}", newUpdate.message, newUpdate.targetPlayerID));
                    }
                    unshownUpdates.Enqueue(newUpdate);
                }
                else
                {
                    // Reached when the values array has 0 or 2 to 10 entries and the handler is
                    // not Secondary. The update is discarded.
                    Debug.LogErrorFormat("StatusUpdatesHUD::OnReceivedNetworkMessage - Not displaying message of type {0} because there are only {1} parameters in the data? Expected {2}.", messageData.messageType.ToString(), messageData.values.Length, 11);
                }
            }
        }

        /// <summary>
        /// Paired message types share one key. Only the first two kill pairs honour usedCounter;
        /// the BeenCountered types always use the counter keys. A null return tells the caller to
        /// drop the message.
        /// </summary>
        string GetLocalisationKeyForMessageType(NetworkMessageType messageType, bool usedCounter)
        {
            switch (messageType)
            {
                case NetworkMessageType.QuarryKill:
                case NetworkMessageType.KilledByHunter:
                    return usedCounter == false ? quarryKillLocalisationKey : quarryCounterLocalisationKey;

                case NetworkMessageType.KilledByQuarry:
                case NetworkMessageType.HunterKill:
                    return usedCounter == false ? hunterKillLocalisationKey : hunterCounterLocalisationKey;

                case NetworkMessageType.InnocentKill:
                case NetworkMessageType.KilledInnocently:
                    return innocentKillLocalisationKey;

                case NetworkMessageType.ArrestedDuringAttack:
                case NetworkMessageType.ArrestedDuringHumiliation:
                case NetworkMessageType.ArrestedPreAttack:
                    return arrestedLocalisationKey;

                case NetworkMessageType.Humiliate:
                    return humiliateLocalisationKey;

                case NetworkMessageType.BeenCounteredByHunter:
                    return quarryCounterLocalisationKey;
                case NetworkMessageType.BeenCounteredByQuarry:
                    return hunterCounterLocalisationKey;

                case NetworkMessageType.NewQuarry:
                    return newQuarryLocalisationKey;

                case NetworkMessageType.NewHunter:
                    return newHunterLocalisationKey;

                case NetworkMessageType.LostHunterLeft:
                    return lostHunterLeftLocalisationKey;

                case NetworkMessageType.RoundEnd60:
                    return roundEnd60LocalisationKey;

                case NetworkMessageType.RoundEnd10:
                    return roundEnd10LocalisationKey;

                case NetworkMessageType.RFKChanged:
                    return rfkChangedLocalisationKey;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Falls back to 0 when RewardManager is missing, so the kill message is still shown, just
        /// with a zero score.
        /// </summary>
        int GetTotalScoreForMessage(NetworkMessageData.MessageData messageData)
        {
            if (CoreGameLoop.RewardManager.Instance == null)
            {
                Debug.LogFormat("StatusUpdatesHUD::GetTotalScoreForMessage - RewardManager.Instance is null!");
                return 0;
            }
            return CoreGameLoop.RewardManager.Instance.GetTotalScoreForMessage(messageData.messageType, messageData.values);
        }

        /// <summary>
        /// Filling runs before expiry, and each call handles at most one element. A burst of 4
        /// queued updates therefore takes 4 frames to appear.
        /// </summary>
        void Update()
        {
            UpdateUnshownMessages();
            UpdateShownMessages();
        }

        /// <summary>
        /// When GetUnusedElement returns null, the update stays at the head of the queue and is
        /// retried next frame.
        /// </summary>
        void UpdateUnshownMessages()
        {
            if(unshownUpdates.Count > 0)
            {
                StatusUpdateElement element = GetUnusedElement();

                if(element != null)
                {
                    ProcessElement(element);

                    element.Show();
                    usedStatusUpdateElements.Add(element);
                    // The new element goes on the end, becoming the newest, and the layout is
                    // recomputed so every shown element shifts one step.
                    ArrangeStatuses();
                }
            }
        }

        /// <summary>
        /// Dequeues exactly one update. On an empty queue it returns early and leaves the element
        /// as it was.
        /// </summary>
        void ProcessElement(StatusUpdateElement element)
        {
            if (unshownUpdates.Count == 0)
            {
                return;
            }

            StatusUpdateData newUpdate = unshownUpdates.Dequeue();

            // Chat passes the sender name, or the sender ID when the name lookup came back empty,
            // plus the chat text. Secondary passes ID 0 and an empty string. Any other update
            // passes its names and score when a target name is set (joins and leaves), otherwise
            // its IDs and score (network messages).
            if (newUpdate.messageType == MessageType.Chat)
            {
                if (!string.IsNullOrEmpty(newUpdate.targetPlayerName))
                {
                    element.SetParameters(newUpdate.targetPlayerName, newUpdate.secondaryPlayerName);
                }
                else
                {
                    element.SetParameters(newUpdate.targetPlayerID, newUpdate.secondaryPlayerName);
                }
            }
            else if (newUpdate.messageType == MessageType.Secondary)
            {
                element.SetParameters(newUpdate.targetPlayerID, string.Empty);
            }
            else
            {
                if (!string.IsNullOrEmpty(newUpdate.targetPlayerName))
                {
                    element.SetParameters(newUpdate.targetPlayerName, newUpdate.secondaryPlayerName, newUpdate.scoreValue);
                }
                else
                {
                    element.SetParameters(newUpdate.targetPlayerID, newUpdate.secondaryPlayerID, newUpdate.scoreValue);
                }

            }
            element.SetLocalisationTerm(newUpdate.message);
            if (newUpdate.messageType == MessageType.Secondary)
            {
                element.AppendColour(secondaryMessageColour);
            }
            // Highlights when the local player is the target or the secondary player. False is set
            // explicitly in the other cases so a reused element does not keep its previous
            // highlight.
            if (PlayerManager.Instance != null)
            {
                if (PlayerManager.Instance.LocalPlayerID == newUpdate.targetPlayerID || PlayerManager.Instance.LocalPlayerID == newUpdate.secondaryPlayerID)
                {
                    element.SetHighlightedState(true);
                }
                else
                {
                    element.SetHighlightedState(false);
                }
            }
            else
            {
                element.SetHighlightedState(false);
            }
            
        }

        /// <summary>
        /// Works in two stages on index 0 only. Once it has been shown for at least
        /// maxMessageDuration, Hide(false) starts it fading. On a later frame, when it is neither
        /// shown nor fading, it goes back to the pool. The remaining elements are not repositioned
        /// here, only on the next ArrangeStatuses.
        /// </summary>
        void UpdateShownMessages()
        {
            if(usedStatusUpdateElements.Count > 0)
            {
                StatusUpdateElement element = usedStatusUpdateElements[0];

                if(element.IsShown)
                {
                    if (element.CurrentShowDuration >= maxMessageDuration)
                    {
                        element.Hide(false);
                    }
                }
                else if(!element.IsShown && !element.IsFading)
                {
                    usedStatusUpdateElements.RemoveAt(0);
                    unusedStatusUpdateElements.Add(element);
                }
            }
        }

        /// <summary>
        /// Prefers the front of the pool. If the pool is empty, it reclaims the oldest shown
        /// element once it has been shown longer than minMessageDuration or is no longer shown, for
        /// example while it fades. Otherwise it returns null. Example with min 1: an oldest element
        /// at 0.8s gives null; at 1.2s it is hidden with Hide(true), as in Awake, and reused.
        /// </summary>
        StatusUpdateElement GetUnusedElement()
        {
            StatusUpdateElement unusedElement = null;

            if (unusedStatusUpdateElements.Count > 0)
            {
                unusedElement = unusedStatusUpdateElements[0];
                unusedStatusUpdateElements.RemoveAt(0);
            }
            else if (usedStatusUpdateElements.Count > 0)
            {
                if (usedStatusUpdateElements[0].CurrentShowDuration > minMessageDuration || !usedStatusUpdateElements[0].IsShown)
                {
                    unusedElement = usedStatusUpdateElements[0];
                    unusedElement.Hide(true);
                    usedStatusUpdateElements.RemoveAt(0);
                }
            }

            return unusedElement;
        }

        /// <summary>
        /// Element i is offset by (Count - 1 - i) steps, so the newest sits at the corner. Example:
        /// 3 shown, TopToBottom, spacing 30. i=2 is at the corner, i=1 at y-30 and i=0 at y-60.
        /// </summary>
        void ArrangeStatuses()
        {
            Vector3 startPos = GetStartCorner();
            Vector3 changePerElement = GetElementPositionChange();

            for (int i = 0; i < usedStatusUpdateElements.Count; i++)
            {
                usedStatusUpdateElements[i].transform.localPosition = startPos + (changePerElement * ((usedStatusUpdateElements.Count - 1) - i));
            }
        }

        /// <summary>
        /// GetLocalCorners fills the corners in the order bottom-left, top-left, top-right,
        /// bottom-right. TopToBottom and LeftToRight therefore both anchor at top-left, BottomToTop
        /// at bottom-left and RightToLeft at top-right. A parent that is not a RectTransform uses
        /// its local origin.
        /// </summary>
        Vector3 GetStartCorner()
        {
            RectTransform rectTransform = statusUpdatesParent as RectTransform;

            if (rectTransform != null)
            {
                Vector3[] localCorners = new Vector3[4];
                rectTransform.GetLocalCorners(localCorners);
                switch (statusUpdateDirection)
                {
                    case StatusDirection.TopToBottom:
                        return localCorners[1];
                    case StatusDirection.BottomToTop:
                        return localCorners[0];
                    case StatusDirection.LeftToRight:
                        return localCorners[1];
                    case StatusDirection.RightToLeft:
                        return localCorners[2];
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// An unlisted direction returns zero, which stacks every element on the same spot.
        /// </summary>
        Vector3 GetElementPositionChange()
        {
            switch (statusUpdateDirection)
            {
                case StatusDirection.TopToBottom:
                    return new Vector3(0f, -messageSpacing, 0f);
                case StatusDirection.BottomToTop:
                    return new Vector3(0f, messageSpacing, 0f);
                case StatusDirection.LeftToRight:
                    return new Vector3(messageSpacing, 0f, 0f);
                case StatusDirection.RightToLeft:
                    return new Vector3(-messageSpacing, 0f, 0f);
            }

            return Vector3.zero;
        }

        /// <summary>
        /// The sender name is looked up when the message arrives. The chat text goes into
        /// secondaryPlayerName and the type is set to Chat, so ProcessElement passes the text as
        /// the second parameter.
        /// </summary>
        void OnChatMessage(uint playerID, string msg)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("OnChatMessage - Player ID: {0}, Msg: {1}", playerID, msg));
            }

            StatusUpdateData newUpdate = new StatusUpdateData() { message = chatLocalisationKey, targetPlayerID = playerID, targetPlayerName = LobbyNetworkManager.Instance.GetPlayerName(playerID), secondaryPlayerName = msg, messageType = MessageType.Chat};
            unshownUpdates.Enqueue(newUpdate);
        }

        /// <summary>
        /// Status is the first value, so an update built without setting messageType is a Status
        /// update.
        /// </summary>
        enum MessageType
        {
            Status,
            Chat,
            Secondary
        }

        /// <summary>
        /// Fields not set by a handler stay null or 0. Which ones are filled decides the
        /// SetParameters overload chosen in ProcessElement.
        /// </summary>
        class StatusUpdateData
        {
            public string message;
            public string targetPlayerName;
            public string secondaryPlayerName;
            public uint targetPlayerID;
            public uint secondaryPlayerID;
            public int scoreValue;
            public MessageType messageType;
        }

        /// <summary>
        /// Selects both the anchor corner in GetStartCorner and the offset in
        /// GetElementPositionChange.
        /// </summary>
        enum StatusDirection
        {
            TopToBottom,
            BottomToTop,
            LeftToRight,
            RightToLeft
        }

    }

}
