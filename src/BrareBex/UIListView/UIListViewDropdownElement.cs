/*
 * Binds one reflected field to a dropdown, using the TextMesh Pro dropdown when it is assigned and
 * the legacy Unity dropdown otherwise. Setup reads the field's UIListViewDropdownAttribute and
 * turns each element into a string through the attribute's DropdownType. It localises those
 * strings as the options and keeps the unlocalised strings in dropdownElements, so
 * UpdateLocalisedText can rebuild the options later. GetValue turns the selected position back
 * into the field's type, and uses the explicit outputValues list from ChangeDropdownElement first
 * when it has entries. SetValue accepts an int (an enum value or a position) or a string (an
 * option text).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectX.Audio;
using SELDELOR.Localisation;

namespace BrareBex.UIListView {
	public class UIListViewDropdownElement : UIListViewElement {
		public Dropdown dropdownField;
		public TMP_Dropdown tmpDropdownField;

		UIListViewDropdownAttribute dropdownAttribute;
		Type fieldType;
		List<object> outputValues = new List<object>();
		List<string> dropdownElements = new List<string>();
		/// <summary>
		/// Position of the current selection, read from the TMP dropdown first; -1 when no dropdown
		/// is assigned, which GetValue treats as no value.
		/// </summary>
		int index => (tmpDropdownField != null) ? tmpDropdownField.value : (dropdownField != null) ? dropdownField.value : -1;

		// Dropdown objects can either be enum or int types
		Type dropdownType {
			// Falls back to int when no attribute was found, so SetValue then treats int values as
			// plain positions.
			get {
				if (dropdownAttribute != null)
					return dropdownAttribute.DropdownType;

				return typeof(int);
			}
		}

		/// <summary>
		/// Only the TMP dropdown gets the click sound; this listener is separate from the
		/// ValueChangeCheck listener that Setup adds.
		/// </summary>
		protected void Start() {
			if (tmpDropdownField != null) {
				tmpDropdownField.onValueChanged.AddListener(delegate { OnGenericClick(); });
			}
		}

		public override void Setup(string titleText, object value, IUIListView uiListView, FieldInfo info = null) {
			base.Setup(titleText, value, uiListView);

			List<string> localisedText = new List<string>();
			// Cleared so GetValue converts through the attribute elements instead of a mapping
			// left by an earlier ChangeDropdownElement call.
			outputValues.Clear();

			if (info != null) {
				fieldType = info.FieldType;

				// Set the dropdown elements
				if (info.IsDefined(typeof(UIListViewDropdownAttribute), true)) {
					object[] customAttributes = info.GetCustomAttributes(typeof(UIListViewDropdownAttribute), true);

					foreach (object attribute in customAttributes) {
						// Only the first attribute that casts is used, because of the break below.
						dropdownAttribute = attribute as UIListViewDropdownAttribute;
						if (dropdownAttribute != null) {
							foreach (object element in dropdownAttribute.DropdownElements) {
								// ChangeType with an enum DropdownType yields an enum member, so
								// ToString gives the member's name, which is the localisation key
								// and the stored string.
								string elementString = Convert.ChangeType(element, dropdownAttribute.DropdownType).ToString();
								localisedText.Add(LocalisationManager.GetLocalisedString(elementString, getLocCategory(), true));

								// Store the het English string value for later retreival if the localisation changes
								dropdownElements.Add(elementString);
							}
							break;
						}
					}

					// Make sure the value is set at the end
					int valueIndex = -1;
					if (tmpDropdownField != null) {
						tmpDropdownField.ClearOptions();
						tmpDropdownField.AddOptions(localisedText);
						// Matches the localised option text against the raw value's string, so
						// this finds a match only when the two texts are identical.
						valueIndex = tmpDropdownField.options.FindIndex(x => x.text == value.ToString());
					} else if (dropdownField != null) {
						dropdownField.ClearOptions();
						dropdownField.AddOptions(localisedText);
						valueIndex = dropdownField.options.FindIndex(x => x.text == value.ToString());
					}

					if (valueIndex != -1) {
						// An int is passed through so SetValue can treat it as an enum value or a
						// position; anything else is matched as option text.
						SetValue(value is int ? value : value.ToString());
					} else {
						// If we don't find the value in the options, then try and set it as the index value
						if ((value is int || value is Enum) && Convert.ToInt32(value) < GetDropdownOptionCount()) {
							SetValue(Convert.ToInt32(value));
						} else {
							Debug.LogWarningFormat("UIListViewDropdownElement - could not set default value of '{0}' for field '{1}'.", value.ToString(), fieldName);
						}
					}

					// Make sure that the value is set
					if (tmpDropdownField != null) {
						// RefreshShownValue redraws the caption after the value was set directly.
						tmpDropdownField.RefreshShownValue();
					} else if (dropdownField != null) {
						dropdownField.RefreshShownValue();
					}
				}

				// Once we've finished setting all the options, then register the valueChanged event
				if (tmpDropdownField != null) {
					// Subscribed only after the options and the starting value are set, so the
					// setup above does not report a change to the list view.
					tmpDropdownField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
				} else if (dropdownField != null) {
					dropdownField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
				}
			}
		}

		/// <summary>
		/// Replaces the TMP dropdown's options with elementNames, and GetValue then returns the
		/// matching entry of outputIndicies. The two lists are paired by position. If their counts
		/// differ, an error is logged and nothing changes; with only a legacy dropdown assigned,
		/// nothing changes either.
		/// </summary>
		public void ChangeDropdownElement(List<int> outputIndicies, List<string> elementNames, int value = -1) {
			// Need to make sure they're equal so that we can set the indices.
			if (outputIndicies.Count != elementNames.Count) {
				Debug.LogError("UIListViewDropdownElement::ChangeDropdownElement - output values and names do not match; cannot setup dropdown");
				return;
			}

			if (tmpDropdownField != null) {
				tmpDropdownField.ClearOptions();

				List<string> localisedText = new List<string>();
				for (int i = 0; i < elementNames.Count; i++) {
					localisedText.Add(LocalisationManager.GetLocalisedString(elementNames[i], getLocCategory(), true));
				}
				tmpDropdownField.AddOptions(localisedText);
				dropdownElements.Clear();
				// Unlocalised names are kept so UpdateLocalisedText can localise them again.
				dropdownElements.AddRange(elementNames);

				outputValues.Clear();
				for (int i = 0; i < outputIndicies.Count; i++) {
					outputValues.Add(outputIndicies[i]);
				}
				int newValue = value >= 0 ? value : tmpDropdownField.options.Count;
				SetDropdownValue(newValue);
				tmpDropdownField.RefreshShownValue();
			}
		}

		/// <summary>
		/// Writes to the TMP dropdown first, otherwise to the legacy one; does nothing if neither
		/// is assigned.
		/// </summary>
		private void SetDropdownValue(int value) {
			if (tmpDropdownField != null) {
				tmpDropdownField.value = value;
			} else if (dropdownField != null) {
				dropdownField.value = value;
			}
		}

		/// <summary>
		/// Returns 0 without a dropdown, so SetValue rejects every int position.
		/// </summary>
		private int GetDropdownOptionCount() {
			if (tmpDropdownField != null) {
				return tmpDropdownField.options.Count;
			} else if (dropdownField != null) {
				return dropdownField.options.Count;
			}

			return 0;
		}

		public override object GetValue() {
			// Returns null outside the attribute's element range. Explicit output values are range
			// checked separately below.
			if (index < 0 || (outputValues.Count == 0 && (dropdownAttribute == null || index >= dropdownAttribute.DropdownElements.Count))) {
				return null;
			}

			// For example, after ChangeDropdownElement([5, 9], …), selecting the second option
			// returns the boxed int 9.
			if (outputValues.Count > 0) {
				if (index >= 0 && index < outputValues.Count) {
					return outputValues[index];
				}

				Debug.LogErrorFormat("UIListViewDropdownElement::GetValue - index given ({0}) is not within the range of the outputValues", index);
				return 0;
			}

			// We want to make sure that the original type is retreived, rather than an int
			if (fieldType == typeof(int) && dropdownType.IsEnum) {
				List<object> elements = dropdownAttribute.DropdownElements;
				if (elements == null) {
					return 0;
				}
				return elements[index];
			} else if (fieldType == typeof(int) && dropdownType == typeof(string)) {
				if (index < dropdownAttribute.DropdownElements.Count) {
					int elementInt;
					if (Int32.TryParse(dropdownAttribute.DropdownElements[index].ToString(), out elementInt)) {
						return elementInt;
					} else {
						return index;
					}
				}
				return index;
			} else if (fieldType == typeof(string) && dropdownType.IsEnum) {
				return dropdownAttribute.DropdownElements[index].ToString();
			} else if (fieldType.IsEnum && dropdownType == typeof(string)) {
				try {
					return Enum.Parse(fieldType, dropdownAttribute.DropdownElements[index].ToString(), true);
				} catch {
					return Enum.GetValues(fieldType).GetValue(index);
				}
			}

			// Any other type pair is converted with Convert.ChangeType from the element to the
			// field type.
			return DefaultConversion();
		}

		/// <summary>
		/// For an int with an enum dropdown, searches for the element whose numeric value equals
		/// the int, so the value 2 selects wherever that member sits, not option 2. Other ints are
		/// used as positions below the option count. A string must equal an option's text exactly.
		/// A value that is not found leaves the selection unchanged.
		/// </summary>
		public override void SetValue(object value) {
			if (value.GetType() == typeof(int)) {
				if (dropdownType.IsEnum) {
					List<object> elements = dropdownAttribute.DropdownElements;
					if (elements == null) {
						return;
					}

					for (int i = 0; i < elements.Count; i++) {
						if (Convert.ToInt32(elements[i]) == Convert.ToInt32(value)) {
							SetDropdownValue(i);
							break;
						}
					}
				} else if ((int)value < GetDropdownOptionCount()) {
					SetDropdownValue((int)value);
				}
			} else if (value.GetType() == typeof(string)) {
				// Find 'string' index in the dropdown and set it to that value
				int valueIndex = -1;
				if (tmpDropdownField != null) {
					valueIndex = tmpDropdownField.options.FindIndex(x => x.text == (string)value);
				} else if (dropdownField != null) {
					valueIndex = dropdownField.options.FindIndex(x => x.text == (string)value);
				}

				// If we've found the index and it's valid, then set the dropdown value to the index
				if (valueIndex != -1) {
					SetDropdownValue(valueIndex);
				}
			} else {
				Debug.LogErrorFormat("{0} - Invalid value format given", GetType().Name);
			}
		}

		object DefaultConversion() {
			return Convert.ChangeType(dropdownAttribute.DropdownElements[index], fieldType);
		}

		/// <summary>
		/// Returns false when no dropdown is assigned.
		/// </summary>
		public override bool IsInteractable() {
			if (tmpDropdownField != null) {
				return tmpDropdownField.interactable;
			} else if (dropdownField != null) {
				return dropdownField.interactable;
			}

			return false;
		}

		/// <summary>
		/// The base call fades the title first, then the dropdown is enabled or disabled.
		/// </summary>
		public override void SetInteractable(bool setInteractable) {
			base.SetInteractable(setInteractable);
			if (tmpDropdownField != null) {
				tmpDropdownField.interactable = setInteractable;
			} else if (dropdownField != null) {
				dropdownField.interactable = setInteractable;
			}
		}

		/// <summary>
		/// Works on the TMP dropdown only, and adds the option only when no option already has that
		/// text.
		/// </summary>
		public void AddDropdownElement(string elementName, bool setActive = true) {
			int valueIndex = tmpDropdownField.options.FindIndex(x => x.text == elementName);
			if (valueIndex < 0) {
				List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
				optionData.Add(new TMP_Dropdown.OptionData(elementName));
				tmpDropdownField.AddOptions(optionData);
			}

			// Check if we want to set this element as the active one
			if (setActive) {
				tmpDropdownField.value = tmpDropdownField.options.Count;
			}
		}

		/// <summary>
		/// Removes the first option with that text from the TMP options list only; dropdownElements
		/// and outputValues are left as they are.
		/// </summary>
		public void RemoveDropdownElement(string elementName) {
			int valueIndex = tmpDropdownField.options.FindIndex(x => x.text == elementName);
			if (valueIndex >= 0) {
				tmpDropdownField.options.RemoveAt(valueIndex);
			}
		}

		/// <summary>
		/// Rebuilds the options in the current language from the stored unlocalised strings,
		/// keeping the selected position.
		/// </summary>
		public void UpdateLocalisedText() {
			// If the type is a string, then we have to match the 'value' to the text of the dropdown
			if (dropdownElements.Count > 0) {
				List<string> localisedText = new List<string>();
				for (int i = 0; i < dropdownElements.Count; i++) {
					localisedText.Add(LocalisationManager.GetLocalisedString(dropdownElements[i], getLocCategory(), true));
				}

				// Read before the options are rebuilt, so the same position can be restored
				// afterwards.
				int currentValue = index;
				if (tmpDropdownField != null) {
					tmpDropdownField.ClearOptions();
					tmpDropdownField.AddOptions(localisedText);
					SetDropdownValue(currentValue);
					tmpDropdownField.RefreshShownValue();
				} else if (dropdownField != null) {
					dropdownField.ClearOptions();
					dropdownField.AddOptions(localisedText);
					SetDropdownValue(currentValue);
					dropdownField.RefreshShownValue();
				}
			}
		}
	}
}
