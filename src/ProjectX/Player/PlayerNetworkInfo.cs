/*
 * Keeps each player's ping in sync across the network and shows it on screen. Every frame, the
 * owning client reads the current ping from UNetManager. On a change it stores the value,
 * refreshes the ping label and sends the value to the server with CmdPing. The server writes the
 * SyncVar, which UNet sends to clients at most once a second as set by NetworkSettings. On each
 * client the OnPingChanged hook stores the value, refreshes the label for the local player and
 * raises PingChanged with the player's ID and ping.
 */
using ProjectX.EventSystem;
using ProjectX.Networking;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Player
{
    [NetworkSettings(channel=1, sendInterval=1.0f)]
    public class PlayerNetworkInfo : NetworkBehaviour
    {
        [SyncVar(hook = "OnPingChanged")] private int ping;
        public int Ping
        {
            get { return ping; }
        }

        protected NetworkInfo _playerNetInfo;
        /// <summary>
        /// The lookup is lazy and includes inactive children, and the result is cached once found.
        /// While UNetManager or its info object is missing, this returns null and tries again on
        /// the next access.
        /// </summary>
        public NetworkInfo playerNetInfo
        {
            get
            {
                if (_playerNetInfo == null && UNetManager.Instance != null && UNetManager.Instance.playerNetInfo != null)
                {
                    _playerNetInfo = UNetManager.Instance.playerNetInfo.GetComponentInChildren<NetworkInfo>(true);
                }
                return _playerNetInfo;
            }
        }

        private void Update()
        {
            UpdateInfo();
        }

        [ClientCallback]
        private void UpdateInfo()
        {
            if (!NetworkClient.active) return;

            if (isLocalPlayer && UNetManager.Instance != null)
            {
                // Comparing against the stored ping means the command is sent only when the value
                // changes, not every frame.
                int currPing = UNetManager.Instance.GetPing();
                if (currPing != ping)
                {
                    ping = currPing;
                    UpdatePing();
                    CmdPing(ping);
                }
            }
        }

        [Command]
        private void CmdPing(int newPing)
        {
            if (newPing != ping)
            {
                ping = newPing;
            }
        }

        /// <summary>
        /// UNet calls a SyncVar hook instead of assigning the field, so the hook has to store
        /// newPing itself.
        /// </summary>
        [Client]
        private void OnPingChanged(int newPing)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.Player.PlayerNetworkInfo::OnPingChanged(System.Int32)' called on server");
                return;
            }

            ping = newPing;
            if (isLocalPlayer)
            {
                UpdatePing();
            }            

            XPlayer xPlayer = Utility.GetComponentForType<XPlayer>(gameObject);
            if (xPlayer != null)
            {
                EventHandler.ExecuteEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.PingChanged), xPlayer.PlayerID, ping);
            }
        }

        /// <summary>
        /// The label is updated only when both the info object and its text exist; otherwise the
        /// call does nothing.
        /// </summary>
        private void UpdatePing()
        {
            if (playerNetInfo != null && playerNetInfo.pingText != null)
            {
                playerNetInfo.pingText.text = string.Format("Ping: {0}", ping.ToString());
            }
        }
    }
}
