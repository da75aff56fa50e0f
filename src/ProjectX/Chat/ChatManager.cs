/*
 * Relays chat messages from the event system: on each ChatServerMessage event it fills a
 * ChatRecord with the player ID and text and passes it to ChatMessage.SendPlayerChatInfo. It
 * subscribes in Awake through Init, unsubscribes in OnDestroy, and persists across scene loads.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;

namespace ProjectX.Chat
{
    public class ChatManager : SELDELOR.Utils.Singleton<ChatManager>
    {
        public static bool debug = false;
        private ChatRecord lastSendData;

        protected void Awake()
        {
            DontDestroyOnLoad(this);
            Init();
        }

        private void Init()
        {
            EventHandler.RegisterEvent<uint, string>(Events.GetEventIDString(EventID.ChatServerMessage), OnChatServerMessage);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EventHandler.UnregisterEvent<uint, string>(Events.GetEventIDString(EventID.ChatServerMessage), OnChatServerMessage);
        }

        private void OnChatServerMessage(uint playerID, string msg)
        {
            // Only the first message allocates a record; every later message refills the same
            // instance through SetUp.
            if (lastSendData == null)
            {
                lastSendData = new ChatRecord(playerID, msg);
            }
            else
            {
                lastSendData.SetUp(playerID, msg);
            }
            ChatMessage.SendPlayerChatInfo(lastSendData);
        }
    }
}
