/*
 * A boolean row backed by a Toggle. Start adds a click sound, and Setup sets the starting state
 * and then subscribes ValueChangeCheck, so the starting state is not reported as an edit.
 */
using BrareBex.UIListView;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace BrareBex.UIListView {
    public class UIListViewToggleElement : UIListViewElement {
        public Toggle toggleField;

        protected void Start() {
			if (toggleField != null) {
				toggleField.onValueChanged.AddListener(delegate { OnGenericClick(); });
			}
		}

		public override void Setup(string titleText, object value, IUIListView uiListView, FieldInfo info = null) {
            base.Setup(titleText, value, uiListView);
            
            // The value must be a boxed bool; any other type throws here.
            toggleField.isOn = (bool)value;

            toggleField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
        }

        public override bool IsInteractable() {
            return toggleField.interactable;
        }

        /// <summary>
        /// Also fades the toggle's graphic so a disabled row looks dimmed.
        /// </summary>
        public override void SetInteractable(bool setInteractable) {
            base.SetInteractable(setInteractable);
            toggleField.interactable = setInteractable;
            var labelColour = toggleField.graphic.color;
            labelColour.a = (setInteractable) ? 1f : uninteractableAlpha;
            toggleField.graphic.color = labelColour;
        }

        public override object GetValue() {
			return toggleField.isOn;
		}

		public override void SetValue(object value) {
			if (value.GetType() == typeof(bool)) {
				toggleField.isOn = (bool)value;
			} else {
				Debug.LogErrorFormat("{0} - Invalid value format given", GetType().Name);
			}
		}
	}
}
