/*
 * A row that shows one input binding and starts its remapping. The key code, the display name and
 * the action ID arrive separately through SetValue, which picks the target by the runtime type of
 * the value. GetValue returns only the key code. RemapControl raises an add event or a remap event
 * through EventHandler, carrying the name and the action ID, depending on whether the button label
 * is empty.
 */
using BrareBex.UIListView;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using Rewired;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrareBex.UIListView {
    public class UIListViewRemapControlElement : UIListViewElement {
        [SerializeField]
        [Tooltip ("Label for Action Name for control.")]
        TextMeshProUGUI actionNameLabel;

        [SerializeField]
        [Tooltip ("Button for showing and remapping new control.")]
        Button remapButton;

        [SerializeField]
        [Tooltip ("Label for remap Button to show current value of control.")]
        TextMeshProUGUI remapButtonLabel;

        /// <summary>
        /// Static, so one switch turns on logging for every remap row.
        /// </summary>
        public static bool debugRemapControl = false;
        KeyCode remapControlKeyCode;
        int remapControlAction;
        string remapControlName = string.Empty;

        /// <summary>
        /// Only the base setup runs; the values are supplied afterwards through SetValue.
        /// </summary>
        public override void Setup(string titleText, object value, IUIListView uiListView, FieldInfo info = null) {
            base.Setup(titleText, value, uiListView);
        }

        public override bool IsInteractable() {
            return remapButton.interactable;
        }

        /// <summary>
        /// Also fades the button label, beyond the title fading done by the base.
        /// </summary>
        public override void SetInteractable(bool setInteractable) {
            base.SetInteractable(setInteractable);
            remapButton.interactable = setInteractable;
            var labelColour = remapButtonLabel.color;
            labelColour.a = (setInteractable) ? 1f : uninteractableAlpha;
            remapButtonLabel.color = labelColour;
        }

        public override object GetValue() {
            return remapControlKeyCode;
        }

        /// <summary>
        /// A KeyCode stores the key, a string stores the name and shows it on the button, and an
        /// int stores the action ID.
        /// </summary>
        public override void SetValue(object value) {
            if (value.GetType () == typeof (KeyCode)) {
                remapControlKeyCode = (KeyCode)value;
                if (debugRemapControl) {
                    Debug.LogFormat(gameObject, "RemapControl - Set Value - Key Code: {0}", remapControlKeyCode.ToString());
                }
            } else if (value.GetType() == typeof(string)) {
                remapControlName = (string)value;
                remapButtonLabel.text = remapControlName;
                if (debugRemapControl) {
                    Debug.LogFormat(gameObject, "RemapControl - Set Value - Name: {0}", remapControlName);
                }
            } else if (value.GetType() == typeof(int)) {
                remapControlAction = (int)value;
			} else {
                Debug.LogErrorFormat("{0} - Invalid value format given", this.GetType().Name);
            }
        }

        /// <summary>
        /// The label is filled only by a string SetValue, so an empty label means no binding name
        /// was shown and an add event is sent instead of a remap event.
        /// </summary>
        public void RemapControl() {
            if (debugRemapControl) {
                Debug.LogFormat(gameObject, "RemapControl - Action Name: {0}, Action ID: {1}", remapControlName, remapControlAction);
            }
            if (string.IsNullOrEmpty(remapButtonLabel.text)) {
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AddInputControl), remapControlName, remapControlAction);
            } else {
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.RemapInputControl), remapControlName, remapControlAction);
            }
        }
	}
}
