/*
 * Drives an animated HUD panel that lists the local player's weapon sets with their reward stars.
 * Awake caches the Animator and the hash of the show bool, then subscribes handlers. An RFK change
 * fills the rows through RFKWeaponSetInfo, and a server config sync pulls the RFK from
 * RewardManager down the same path. Open and close events set the animator bool directly.
 * Automatic showing uses two Network.time timestamps that Update polls, with 0 meaning unset.
 * openTrigger chooses whether an RFK change or a quarry kill by the local player starts the delay.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using SELDELOR.Localisation;
using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;

using System;
using System.Collections.Generic;

using ProjectX.CoreGameLoop;
using ProjectX.Player;
using ProjectX.Weapons;

using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.UI.HUD
{
    public class RFKTable : MonoBehaviour
    {
        public static bool debug = false;

        [SerializeField]
        private RFKWeaponSetInfo[] rfkTable;

        /// <summary>
        /// Hashed once in Awake, so changing the name at runtime has no effect.
        /// </summary>
        [Tooltip("The animator bool to set to aniamte the panel.")]
        [SerializeField]
        private string animatorShowBool;
        /// <summary>
        /// Seconds the panel stays up after an automatic show, before Update hides it.
        /// </summary>
        [Tooltip("The time the RFK table will be displayed for.")]
        [SerializeField]
        private float rfkDisplayTime = 4f;
        /// <summary>
        /// A value of zero or less skips the wait and shows the panel at once.
        /// </summary>
        [Tooltip("The time it will take for the RFK to be displayed when opened through game events.")]
        [SerializeField]
        private float rfkDisplayDelay = 5f;
        /// <summary>
        /// Read in Awake to decide whether to subscribe to network messages, and read again on
        /// every RFK change. Setting it to AnyQuarryKill after Awake does not add the subscription.
        /// None starts neither path.
        /// </summary>
        [Tooltip("Whether the RFK panel should open when the rfk changes.")]
        [SerializeField]
        private RFKTrigger openTrigger = RFKTrigger.WhenRFKChanges;

        private Coroutine displayRFKCo;
        private Animator animator;
        private int animatorShowBoolHash;

        /// <summary>
        /// Both are absolute Network.time values in seconds. 0 means nothing is pending, which is
        /// the test Update relies on.
        /// </summary>
        private float showRFKEndTime = 0f;
        private float delayRFKShowTime = 0f;

        private enum RFKTrigger
        {
            None = 0,
            WhenRFKChanges,
            AnyQuarryKill
        }

        private void Awake()
        {
            if(debug)
            {
                Debug.LogFormat("RFKTable::Awake - Registering for relevant events.");
            }

            animator = GetComponent<Animator>();

            animatorShowBoolHash = Animator.StringToHash(animatorShowBool);

            // Listen to the players RFK changing
            EventHandler.RegisterEvent<List<WeaponSet>>(EventSystem.Events.GetEventIDString(EventSystem.EventID.LocalPlayerRFKChanged), OnLocalPlayerRKFChanged);
            EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.ServerConfigSynced), OnServerConfigSynced);

            // Open and close the RFK table on request
            EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RFKOpen), OnRFKOpen);
            EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RFKClose), OnRFKClose);

            // Whould we like the rfk table to be displayed whenever there is a quarry kill?
            if (openTrigger == RFKTrigger.AnyQuarryKill)
            {
                // Subscribed only when the trigger is AnyQuarryKill at Awake time.
                EventHandler.RegisterEvent<NetworkMessageData.MessageData> (EventSystem.Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            }
        }

        private void OnEnable()
        {
            // Each enable starts with the panel hidden and no pending automatic show or hide.
            OnRFKClose();
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<List<WeaponSet>>(EventSystem.Events.GetEventIDString(EventSystem.EventID.LocalPlayerRFKChanged), OnLocalPlayerRKFChanged);
            EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.ServerConfigSynced), OnServerConfigSynced);

            EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RFKOpen), OnRFKOpen);
            EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RFKClose), OnRFKClose);

            EventHandler.UnregisterEvent<NetworkMessageData.MessageData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
        }

        private void OnLocalPlayerRKFChanged(List<WeaponSet> updatedRFK)
        {
            if(debug)
            {
                Debug.LogFormat("RFKTable::OnLocalPlayerRKFChanged - Updating RFK Table.");
            }

            // Hide weapons not in our RFK list
            for (int i = 0; i < rfkTable.Length; ++i)
            {
                rfkTable[i].gameObject.SetActive(i < updatedRFK.Count);
            }

            // Update rfk table with new set enabled
            for (int i = 0; i < updatedRFK.Count; ++i)
            {
                // Each shown row gets its weapon set and the local player's reward for that set.
                rfkTable[i].SetupForWeapon(updatedRFK[i], RewardManager.Instance.GetRewardForWeapon(PlayerManager.Instance.LocalPlayerID, updatedRFK[i]));
            }

            if (openTrigger == RFKTrigger.WhenRFKChanges)
            {
                CheckDelayRFKOpen();
            }
        }

        private void OnReceivedNetworkMessage(NetworkMessageData.MessageData messageData)
        {
            // Only quarry-kill messages with at least two values count, and only when the second
            // value, cast to uint, equals the local player's ID.
            if (PlayerManager.Instance != null && messageData != null && messageData.values.Length >= 2 &&
                messageData.messageType == NetworkMessageType.QuarryKill &&
                (uint)messageData.values[1] == PlayerManager.Instance.LocalPlayerID)
            {
                CheckDelayRFKOpen();
            }
        }

        private void OnServerConfigSynced()
        {
            if(debug)
            {
                Debug.LogFormat("RFKTable::OnServerConfigSynced - Getting most up-to-date RFK for local player.");
            }

            if (RewardManager.Instance != null)
            {
                List<WeaponSet> weaponSets = RewardManager.Instance.GetRFKForPlayer(PlayerManager.Instance.LocalPlayerID);
                if (weaponSets != null)
                {
                    // Reuses the change handler, so a sync can also start the delayed automatic
                    // show when the trigger is WhenRFKChanges.
                    OnLocalPlayerRKFChanged(weaponSets);
                }
            }
        }

        private void OnRFKOpen()
        {
            animator.SetBool(animatorShowBoolHash, true);

            // An explicit open or close cancels any pending automatic show or hide, so a timer
            // cannot override it later.
            ClearDelayValues();
        }

        private void OnRFKClose()
        {
            animator.SetBool(animatorShowBoolHash, false);

            ClearDelayValues();
        }

        private void CheckDelayRFKOpen()
        {
            // With a 5 second delay at Network.time 100, delayRFKShowTime becomes 105. Update
            // shows the panel on the first frame after 105 and hides it about 4 seconds later. A
            // further trigger during the wait pushes the show time back.
            if (rfkDisplayDelay > 0f)
            {
                // Set the delayed end time of the RFK table.
                delayRFKShowTime = (float)Network.time + rfkDisplayDelay;
            }
            else
            {
                AutoShowRFK();
            }
        }

        private void AutoShowRFK()
        {
            // Clearing the delay stops Update from calling this again on every frame.
            delayRFKShowTime = 0f;
            showRFKEndTime = (float)Network.time + rfkDisplayTime;

            animator.SetBool(animatorShowBoolHash, true);
        }

        /// <summary>
        /// Because of the else-if, the hide check is skipped on the frame the show fires. Both
        /// checks use a strict greater-than against Network.time.
        /// </summary>
        private void Update()
        {
            // Showing the RFK
            if (delayRFKShowTime != 0f && (float)Network.time > delayRFKShowTime)
            {
                AutoShowRFK();
            }

            // Hiding the RFK
            else if (showRFKEndTime != 0f && (float)Network.time > showRFKEndTime)
            {
                animator.SetBool(animatorShowBoolHash, false);
                // Reset so the hide happens only once.
                showRFKEndTime = 0f;
            }
        }

        private void ClearDelayValues()
        {
            showRFKEndTime = 0f;
            delayRFKShowTime = 0f;
        }

        // For sounds
        public void PlaySound(string sound)
        {
            // Only the exact strings "Show" and "Hide" post a sound event on this object; any
            // other string does nothing.
            if (sound == "Show")
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_INGAMESCOREIN, this.gameObject);
            }
            else if (sound == "Hide")
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_INGAMESCOREOUT, this.gameObject);
            }
        }
    }
}
