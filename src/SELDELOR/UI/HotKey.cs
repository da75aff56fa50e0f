/*
 * Lets a Rewired input action press the attached Button. Each frame, when the action goes down and
 * the button is interactable, it invokes onClick and, if an EventTrigger is present, sends it a
 * pointer click.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SELDELOR.UI
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;
    [RequireComponent(typeof(Button))]
    public class Hotkey : MonoBehaviour
    {
        //Hotkey whose rewired input to look for when the Button is shown.
        [SerializeField] private string inputAction = default;
        //Serialized in inspector and private. 

        private Button button;
        private EventTrigger trigger;

        private Player rwPlayer;
        /// <summary>
        /// Never assigned here, so it stays 0 and Awake fetches Rewired player 0.
        /// </summary>
        private int rwPlayerId;

        private void Awake()
        {
            button = GetComponent<Button>();
            trigger = GetComponent<EventTrigger>();
            rwPlayer = ReInput.players.GetPlayer(rwPlayerId);
        }

        private void Update()
        {
            // An empty action name or a non-interactable button skips the press.
            if (button && !string.IsNullOrEmpty(inputAction) && rwPlayer.GetButtonDown(inputAction) && button.interactable)
            {
                button.onClick.Invoke();

                if (trigger)
                {
                    trigger.OnPointerClick(new PointerEventData(EventSystem.current));
                }
            }
        }
    }
}
