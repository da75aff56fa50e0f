/*
 * Gives a field the list of choices a dropdown offers, and their element type, built in one of
 * three ways. The first takes literal values of a single runtime type, and the second takes every
 * value of an enum except the excluded ones. The third reads a named source at runtime: screen
 * resolutions, quality level names, available level names or languages. Attribute constructors run
 * whenever the attribute is retrieved by reflection, so the runtime sources reflect their state at
 * that moment. When a constructor rejects its input or the token is not recognised, the list stays
 * empty and DropdownType stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace BrareBex.UIListView
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class UIListViewDropdownAttribute : Attribute
    {
        private Type dropdownType;

        private List<object> dropdownElements = new List<object>();


        public List<object> DropdownElements { get { return this.dropdownElements; } }

        public Type DropdownType { get { return this.dropdownType; } }


        #region Constructors

        public UIListViewDropdownAttribute(params object[] elements)
        {
            if (elements != null && elements.Length > 0)
            {
                object checkElement = elements.FirstOrDefault();

                // A null first element makes the whole set invalid. Otherwise every element must
                // share the first element's exact runtime type, so mixing 1 and 1f is rejected.
                bool typeCheckSame = checkElement == null ? false : elements.All(x => x.GetType() == checkElement.GetType());

                if (typeCheckSame)
                {
                    this.dropdownElements.AddRange(elements);
                    this.dropdownType = checkElement.GetType();
                }
                else
                {
                    Debug.LogError("UIListViewDropdownAttribute - Given objects are not all of the same type, or are null.");
                }
            }
        }

        public UIListViewDropdownAttribute(Type eType, params object[] ignoreValues)
        {
            if (eType.IsEnum)
            {
                // Replaces the initial empty list with one boxed entry per enum value, in the
                // order Enum.GetValues returns them.
                this.dropdownElements = Enum.GetValues(eType).Cast<object>().ToList();
                this.dropdownType = eType;

                if (ignoreValues.Length > 0)
                {
                    for (int i = 0; i < ignoreValues.Length; i++)
                    {
                        if (ignoreValues[i].GetType() != eType)
                        {
                            Debug.LogError("UIListViewDropdownAttribute::UIListViewDropdownAttribute - Given ignoreValue is not of the same type as the dropdown.");
                        }
                        else
                        {
                            // Remove compares boxed enum values with Equals and drops only the
                            // first occurrence. A value of another type is logged and skipped, and
                            // the loop carries on.
                            this.dropdownElements.Remove(ignoreValues[i]);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("UIListViewDropdownAttribute - Given type cannot be handled by the UIListView Dropdown Attribute.");
            }
        }

        public UIListViewDropdownAttribute(string specificToken)
        {
            switch (specificToken)
            {
                case "Screen.resolutions":

                    List<string> resolutions = new List<string>();
                    for (int i = 0; i < Screen.resolutions.Length; i++)
                    {
                        resolutions.Add(Screen.resolutions[i].ToString());
                    }
                    this.dropdownElements = resolutions.Select(s => (object)s).ToList(); // cast strings to objects

                    this.dropdownType = typeof(string);
                    break;

                case "QualitySettings.names":

                    this.dropdownElements = QualitySettings.names.Cast<object>().ToList();
                    this.dropdownType = typeof(string);
                    break;

                case "LevelType.Available":

                    // LevelManager.Instance must be available whenever this attribute is
                    // constructed.
                    List<ProjectX.Levels.LevelType> availableLevelTypes = ProjectX.Levels.LevelManager.Instance.GetAvailableLevelTypes();
                    List<string> availableLevelNames = new List<string>();

                    if (availableLevelTypes.Count > 0)
                    {
                        for (int i = 0; i < availableLevelTypes.Count; i++)
                        {
                            ProjectX.Levels.LevelType levelType = availableLevelTypes[i];

                            string localisedLevelName = ProjectX.Levels.LevelManager.Instance.GetLevelLocalisedName(levelType);

                            // Levels without a localised name are left out, so an index in the
                            // resulting list need not match the same index in availableLevelTypes.
                            if (string.IsNullOrEmpty(localisedLevelName) == false)
                            {
                                availableLevelNames.Add(localisedLevelName);
                            }
                        }
                    }

                    this.dropdownElements = availableLevelNames.Select(s => (object)s).ToList(); // cast strings to objects
                    this.dropdownType = typeof(string);

                    break;
                case "Language.types":
                    List<string> languageList = I2.Loc.LocalizationManager.GetAllLanguages(true);
                    // An empty language list leaves the dropdown empty, with no type set.
                    if (languageList.Count > 0)
                    {
                        this.dropdownElements = languageList.Select(s => (object)s).ToList(); // cast strings to objects
                        this.dropdownType = typeof(string);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

    }
}
