/*
 * A numeric slider row. Setup chooses whole-number mode from the field's type, applies the first
 * Range attribute to the slider bounds and their labels, and sets the starting value. It then
 * subscribes both ValueChangeCheck and a label refresh. GetValue returns the slider's float
 * whatever the field's type.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrareBex.UIListView {
    public class UIListViewSliderElement : UIListViewElement {
        public Slider sliderField;

        public TextMeshProUGUI minValue;
        public TextMeshProUGUI maxValue;
		public TextMeshProUGUI currentValue;

		public override void Setup(string titleText, object value, IUIListView uiListView, FieldInfo info = null) {
            base.Setup(titleText, value, uiListView);
			if (info != null) {
				switch (System.Type.GetTypeCode(info.FieldType)) {
				case TypeCode.Int32:
					sliderField.wholeNumbers = true;
					break;
				case TypeCode.Single:
					sliderField.wholeNumbers = false;
					break;
				}
			}

			if (info != null) {
				// Only the first RangeAttribute found is applied; without one, the slider keeps
				// its configured bounds.
				if (System.Attribute.IsDefined(info, typeof(RangeAttribute), true)) {
					object[] customAttributes = info.GetCustomAttributes(typeof(RangeAttribute), true);

					foreach (object attribute in customAttributes) {
						RangeAttribute range = attribute as RangeAttribute;
						if (range != null) {

							sliderField.minValue = range.min;
							minValue.text = range.min.ToString();

							sliderField.maxValue = range.max;
							maxValue.text = range.max.ToString();

							break;
						}
					}
				}
			}

			// Converted to float, so a boxed int or float value is accepted.
			sliderField.value = Convert.ToSingle(value);
			// The starting label uses the value's own text; later updates use the slider's float
			// text.
			currentValue.text = value.ToString();

			// Both listeners are added after the starting value is set, so setup does not report a
			// change.
			sliderField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
			sliderField.onValueChanged.AddListener(delegate { UpdateCurrentValueText(); });
		}

        public override bool IsInteractable() {
            return sliderField.interactable;
        }

        public override void SetInteractable(bool setInteractable) {
            base.SetInteractable(setInteractable);
            sliderField.interactable = setInteractable;
        }

        public override object GetValue() {
			return sliderField.value;
		}

		/// <summary>
		/// Accepts only a boxed int or float; the Slider itself clamps the value to its bounds.
		/// </summary>
		public override void SetValue(object value) {
			if (value.GetType() == typeof(int)) {
				sliderField.value = (int)value;
			} else if (value.GetType() == typeof(float)) {
				sliderField.value = (float)value;
			} else {
				Debug.LogErrorFormat("{0} - Invalid value format given", this.GetType().Name);
			}
		}

		private void UpdateCurrentValueText() {
			currentValue.text = sliderField.value.ToString();
        }
    }
}
