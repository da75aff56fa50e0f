/*
 * Shows the on-screen interaction prompt: an input key and a localised action label. It is driven
 * by InteractionChange, StartLevel and SettingsUpdateControls events. Show and Hide both go
 * through SetInteraction, which stores the active flag, key term and action term together and then
 * refreshes both texts. When the action is bound to a mapped mouse input, the key appears as a
 * TextMeshPro inline sprite; otherwise it appears as a localised key term.
 */
using ProjectX.Controls;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using SELDELOR;
using SELDELOR.Utils;

namespace ProjectX.UI.HUD
{
    public class InteractionHUD : MonoBehaviour
    {
        public bool debug = false;
        [SerializeField]
        private Localize keyText = null;
        [SerializeField]
        private TextMeshProUGUI mouseText = null;
        [SerializeField]
        private Localize actionText = null;

        private bool isActive;
        private string keyTxt;
        private string actionTxt;
        /// <summary>
        /// Maps Rewired mouse element names to sprite names in the TextMeshPro sprite asset; names
        /// not listed here fall back to the localised key text.
        /// </summary>
        private Dictionary<string, string> mouseInputNames;

        public InteractionHUD()
        {
            keyTxt = string.Empty;
            actionTxt = string.Empty;

            mouseInputNames = new Dictionary<string, string>();
            mouseInputNames.Add("Left Mouse Button", "mouse_left");
            mouseInputNames.Add("Right Mouse Button", "mouse_right");
            mouseInputNames.Add("Mouse Wheel Up", "mouse_wheel_up");
            mouseInputNames.Add("Mouse Wheel Down", "mouse_wheel_down");
            mouseInputNames.Add("Mouse Button 3", "mouse_middle");
        }

        private void Awake()
        {
            // Each handler registered here is removed in OnDestroy with the same event id and
            // delegate.
            EventHandler.RegisterEvent<string, string>(Events.GetEventIDString(EventID.InteractionChange), OnInteractionChange);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.StartLevel), OnStartLevel);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SettingsUpdateControls), OnSettingsUpdateControls);
            // Starts hidden. Hide already refreshes both texts, so the key and action objects are
            // deactivated from the first frame.
            Hide();
            UpdateInputText();
            UpdateActionText();
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<string, string>(Events.GetEventIDString(EventID.InteractionChange), OnInteractionChange);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.StartLevel), OnStartLevel);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SettingsUpdateControls), OnSettingsUpdateControls);
            Hide();
        }

        private void OnInteractionChange(string key, string action)
        {
            // A null key hides the prompt; any non-null key shows it, even if the action is null.
            if (key != null)
            {
                Show(key, action);
            }
            else
            {
                Hide();
            }
        }

        private void OnStartLevel()
        {
            Hide();
        }

        public void Hide()
        {
            SetInteraction(false);
        }

        public void Show(string key = "-", string action = "oops")
        {
            SetInteraction(true, key, action);
        }

        /// <summary>
        /// When Hide is called, these defaults overwrite the stored terms, but nothing is displayed
        /// while isActive is false.
        /// </summary>
        private void SetInteraction(bool isActive, string keyTxt = "Input_Interact", string actionTxt = "INTERACT")
        {
            this.isActive = isActive;
            this.keyTxt = keyTxt;
            this.actionTxt = actionTxt;

            UpdateInputText();
            UpdateActionText();
        }

        public void UpdateActionText()
        {
            if (debug)
            {
                Debug.Log("RiposteHUD - UpdateActionText");
            }

            if (actionText != null)
            {
                // The term is only replaced when active and non-null, so a null action keeps
                // showing the previous label.
                if (isActive && actionTxt != null)
                {
                    actionText.SetTerm(actionTxt);

                    if (debug)
                    {
                        Debug.LogFormat("RiposteHUD - UpdateActionText: {0}", actionTxt);
                    }
                }

                actionText.gameObject.SetActive(isActive);
            }
        }

        private void UpdateInputText()
        {
            if (debug)
            {
                Debug.Log("InteractionHUD - UpdateInputText");
            }

            // Both key displays are turned off first, so afterwards at most one of them is active.
            if (keyText != null)
            {
                keyText.gameObject.SetActive(false);
            }
            if (mouseText != null)
            {
                mouseText.gameObject.SetActive(false);
            }

            if (isActive)
            {
                string name = string.Empty;
                if (mouseText != null)
                {
                    // Asks for the name of the mouse element bound to the key action, if any.
                    name = Singleton<RewiredUtils>.Instance.GetInputActionName(keyTxt, Rewired.ControllerType.Mouse);
                    if (!string.IsNullOrEmpty(name))
                    {
                        // e.g. "Mouse Button 3" becomes <sprite name="mouse_middle">. An unmapped
                        // name is cleared so the key text below is used instead.
                        if (mouseInputNames.ContainsKey(name))
                        {
                            mouseText.text = string.Format("<sprite name=\"{0}\">", mouseInputNames[name]);
                            mouseText.gameObject.SetActive(true);
                        }
                        else
                        {
                            name = string.Empty;
                        }
                    }
                }

                // The key text is used when there is no mouse text component, no mouse binding, or
                // no mapped sprite.
                if (string.IsNullOrEmpty(name) && keyText != null)
                {
                    keyText.SetTerm(keyTxt);

                    keyText.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Only the key display is refreshed, since a control rebind changes the bound input but
        /// not the action label.
        /// </summary>
        private void OnSettingsUpdateControls()
        {
            if (debug)
            {
                Debug.Log("InteractionHUD - OnSettingsUpdateControls");
            }

            UpdateInputText();
        }
    }
}
