/*
 * Editor-created asset listing, for each network message type, how that message is presented: its
 * handler, priority, duration, icon and info type, plus a values array that is hidden from the
 * inspector.
 */
using System.Collections.Generic;
using ProjectX;
using SELDELOR.UI;
using UnityEngine;

[CreateAssetMenu(fileName = "NetworkMessageData", menuName = "ProjectX/MessageNetworkManager/NetworkMessageData", order = 1)]
public class NetworkMessageData : ScriptableObject
{
	public List<MessageData> messageDatas;

	[System.Serializable]
	public class MessageData
    {
		public NetworkMessageType messageType;

        [Header("Message Parameters")]
		public NetworkMessageHandler messageHandler;
		public MessagePriority messagePriority;
		public float messageDuration;
		public Sprite messageIcon;

        [HideInInspector]
		public object[] values;
		public MessageInfoType messageInfoType = MessageInfoType.Neutral;

        /// <summary>
        /// Copies field by field. Because values is an array, only its reference is copied, so both
        /// instances share the same array afterwards.
        /// </summary>
        public void Copy(MessageData otherData)
        {
            messageType = otherData.messageType;
            messageHandler = otherData.messageHandler;
            messageInfoType = otherData.messageInfoType;
            messagePriority = otherData.messagePriority;
            messageDuration = otherData.messageDuration;
            messageIcon = otherData.messageIcon;
            values = otherData.values;
        }
	}	
}
