/*
 * Raises position events for the local player and for any player flagged as quarry or hunter.
 * Update compares the current position with the last one sent. Once the gap reaches
 * minPositionChange, SendPositionUpdateEvent records the new position and raises an event. The
 * local player gets a plain position event, while other players get one event per role, carrying
 * their PlayerID. SetIsQuarry and SetIsHunter toggle the roles: turning a role on sends the
 * position at once plus a client network message, and the hunter role also raises add and remove
 * events.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;

namespace ProjectX.Player
{
    [RequireComponent(typeof(XPlayer))]
    public class PlayerPositionTracker : MonoBehaviour
    {
        private XPlayer player;

        private bool isQuarry;
        private bool isHunter;

        [Tooltip("How far this player has to move before an event will be dispatched to update their position.")]
        [SerializeField]
        private float minPositionChange = 0.3f;

        /// <summary>
        /// This starts at the origin, so the first tracked Update fires unless the player stands
        /// within minPositionChange of it.
        /// </summary>
        private Vector3 prevPosition = Vector3.zero;

        private void Awake()
        {
            player = GetComponent<XPlayer>();
        }

        public void SetIsQuarry(bool newVal)
        {
            // Passing the current value does nothing, so the event and the message go out only on
            // a real change. Clearing the quarry flag only stops role tracking.
            if (isQuarry != newVal)
            {
                isQuarry = newVal;
                if (isQuarry)
                {
                    SendPositionUpdateEvent();
                    MessageNetworkManager.Instance.ClientSendMessage(NetworkMessageType.NewQuarry);
                }
            }
        }

        public void SetIsHunter(bool newVal)
        {
            if (isHunter != newVal)
            {
                isHunter = newVal;
                if (isHunter)
                {
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.AddLocalHunter), player.PlayerID);
                    SendPositionUpdateEvent();
                    MessageNetworkManager.Instance.ClientSendMessage(NetworkMessageType.NewHunter);
                }
                else
                {
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RemoveLocalHunter), player.PlayerID);
                }
            }
        }

        private void SendPositionUpdateEvent()
        {
            prevPosition = transform.position;
            // The local player never raises role events here, even while flagged as quarry or
            // hunter.
            if (player.isLocalPlayer)
            {
                EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.UpdateLocalPlayerPosition), prevPosition);
            }
            else
            {
                // A player holding both roles raises both events, each with the same position.
                if (isQuarry) { 
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.UpdateLocalQuarryPosition), player.PlayerID, prevPosition);
                }
                if (isHunter)
                {
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.UpdateLocalHunterPosition), player.PlayerID, prevPosition);
                }
            }
        }

        private void Update()
        {
            if (player.isLocalPlayer || isHunter || isQuarry)
            {
                // If you move far enough away, send an update event
                if (Vector3.SqrMagnitude(transform.position - prevPosition) >= (minPositionChange * minPositionChange))
                {
                    SendPositionUpdateEvent();
                }
            }
        }
    }
}
