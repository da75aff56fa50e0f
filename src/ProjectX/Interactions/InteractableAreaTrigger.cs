/*
 * Turns physics trigger contacts into event-system messages. When a collider enters or leaves this
 * object's trigger, the assigned interactable is sent to that collider's GameObject as
 * InteractableAreaEnter or InteractableAreaExit. Nothing is sent while no interactable is set.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using SELDELOR.Utils;

namespace ProjectX.Interactions
{
    public class InteractableAreaTrigger : MonoBehaviour
    {
        /// <summary>
        /// Static, so one switch turns logging on or off for every trigger.
        /// </summary>
        public static bool debug = false;

        [SerializeField]
        [Tooltip("Interactable for this trigger.")]
        private XInteractable interactable;

        private void OnTriggerEnter(Collider collider)
        {
            if(interactable != null)
            {
                if(debug) DebugLog.Log(this, string.Format("InteractableAreaTrigger - Enter - Collider: {0}", collider.gameObject));
                EventHandler.ExecuteEvent<XInteractable>(collider.gameObject, EventSystem.Events.GetEventIDString(EventID.InteractableAreaEnter), interactable);
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (interactable != null)
            {
                if(debug) DebugLog.Log(this, string.Format("InteractableAreaTrigger - Exit - Collider: {0}", collider.gameObject));
                EventHandler.ExecuteEvent<XInteractable>(collider.gameObject, EventSystem.Events.GetEventIDString(EventID.InteractableAreaExit), interactable);
            }
        }
    }
}
