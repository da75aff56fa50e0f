/*
 * A text-input row that prefers the TMP input field and falls back to the legacy one. Setup sets
 * the content type and the starting text from the field's type code: int, float and string are
 * handled, and other types keep the widget's settings. It then subscribes ValueChangeCheck.
 * GetValue always returns the raw text, so the caller must convert numbers.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrareBex.UIListView {
    public class UIListViewInputElement : UIListViewElement {
		public InputField inputField;
		public TMP_InputField tmpInputField;

		public override void Setup(string titleText, object value, IUIListView uiListView, FieldInfo info = null) {
			base.Setup(titleText, value, uiListView);

			if (info != null) {
				switch (System.Type.GetTypeCode(info.FieldType)) {
				case TypeCode.Int32:
					// The legacy enum is sent as an int and cast to whichever enum type the
					// assigned field uses.
					SetInputFieldContentField((int)InputField.ContentType.IntegerNumber);
					// The value must be a boxed int here; unboxing another type throws.
					SetInputFieldText(((int)value).ToString());
					break;
				case TypeCode.Single:
					SetInputFieldContentField((int)InputField.ContentType.DecimalNumber);
					SetInputFieldText(((float)value).ToString());
					break;
				case TypeCode.String:
					SetInputFieldContentField((int)InputField.ContentType.Standard);
					SetInputFieldText(((string)value));
					break;
				}
			}
			// Subscribed after the starting text is written, so that write does not report a
			// change.
			if (tmpInputField != null) {
				tmpInputField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
			} else if (inputField != null) {
				inputField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
			}
			
		}

        public override bool IsInteractable() {
            if (tmpInputField != null) {
                return tmpInputField.interactable;
            } else if (inputField != null) {
                return inputField.interactable;
            }

            return false;
        }

        public override void SetInteractable(bool setInteractable) {
            base.SetInteractable(setInteractable);
            if (tmpInputField != null) {
                tmpInputField.interactable = setInteractable;
            } else if (inputField != null) {
                inputField.interactable = setInteractable;
            }
        }

        /// <summary>
        /// Returns a string even for int or float fields; returns null when no input is assigned.
        /// </summary>
        public override object GetValue() {
			if (tmpInputField != null) {
				return tmpInputField.text;
			} else if (inputField != null) {
				return inputField.text;
			}

			return null;
		}

		public override void SetValue(object value) {
			// Only strings and ints are accepted; a float value is logged as an error and ignored.
			if (value.GetType() == typeof(string) || value.GetType() == typeof(int)) {
				if (tmpInputField != null) {
					tmpInputField.text = Convert.ToString(value);
				} else if (inputField != null) {
					inputField.text = Convert.ToString(value);
				}
			} else {
				Debug.LogErrorFormat("{0} - Invalid value format given; {1}", GetType().Name, value.GetType().ToString());
			}
		}

		void SetInputFieldContentField(int contentType) {
            if (tmpInputField != null) {
				tmpInputField.contentType = (TMP_InputField.ContentType)contentType;
			} else if (inputField) {
				inputField.contentType = (InputField.ContentType)contentType;
			}
		}

		void SetInputFieldText(string text) {
            if (tmpInputField != null) {
				tmpInputField.text = text;
			} else if (inputField) {
                inputField.text = text;
			}
		}
	}
}
