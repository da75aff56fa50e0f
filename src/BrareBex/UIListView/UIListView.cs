using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace BrareBex.UIListView
{
    /// <summary>
    /// Generic list view over a settings asset T, with one collapsible title per name of the enum
    /// E. E is constrained only to struct and IConvertible, so the enum requirement is enforced at
    /// run time by GetCategory.
    /// </summary>
    public abstract class UIListView<T, E> : MonoBehaviour, IUIListView where T : ScriptableObject where E : struct, IConvertible
    {
        protected List<UIListViewElement> elementList = new List<UIListViewElement>();
        protected List<UIListViewTitleElement> titleElementList = new List<UIListViewTitleElement>();
        protected Dictionary<UIListViewDependencyAttribute, UIListViewElement> dependencyElementLookup = new Dictionary<UIListViewDependencyAttribute, UIListViewElement>(new DependencyReferenceComparer());

        private class DependencyReferenceComparer : IEqualityComparer<UIListViewDependencyAttribute>
        {
            public bool Equals(UIListViewDependencyAttribute x, UIListViewDependencyAttribute y) { return ReferenceEquals(x, y); }
            public int GetHashCode(UIListViewDependencyAttribute obj) { return RuntimeHelpers.GetHashCode(obj); }
        }
        protected List<List<UIListViewButtonElement>> buttonGroups = new List<List<UIListViewButtonElement>>();

        public string localisationCategory;
        public bool openCategoryAtStart;
        public E startingCategory;
        public bool editable = true;
        public bool oneCategoryOpenAtATime = true;

        #region prefabs
        public T data;
        public UIListViewTitleElement titlePrefab;
        public UIListViewInputElement inputElementPrefab;
        public UIListViewSliderElement sliderElementPrefab;
        public UIListViewToggleElement toggleElementPrefab;
        public UIListViewDropdownElement dropdownElementPrefab;
        public UIListViewRemapControlElement remapControlElementPrefab;
        public UIListViewButtonElement buttonElementPrefab;
        #endregion

        #region override methods
        /// <summary>
        /// Override this method to set the data struct to its default values.
        /// </summary>
        /// <param name="soData"></param>
        public abstract void SetDefaultElementData(T soData);
        /// <summary>
        /// Override this method to return a default values for your enumerator.
        /// </summary>
        /// <returns></returns>
        protected virtual E DefaultCategory()
        {
            // Activator.CreateInstance on an enum yields the zero value, which need not be a
            // declared member of E.
            return (E)Activator.CreateInstance(typeof(E));
        }
        #endregion

        /// <summary>
        /// Matches the attribute's category text against E's member names, ignoring case. Null,
        /// empty or unmatched text falls back to DefaultCategory, so a misspelt category puts the
        /// field under that category and logs a warning.
        /// </summary>
        private E GetCategory(string categoryString)
        {
            if (!typeof(E).IsEnum)
            {
                throw new ArgumentException("E must be an enumerated type");
            }

            if (string.IsNullOrEmpty(categoryString))
            {
                Debug.LogWarning("Null or empty string given; returning default value");
                return DefaultCategory();
            }

            foreach (E enumValue in Enum.GetValues(typeof(E)))
            {
                if (enumValue.ToString().Equals(categoryString, StringComparison.InvariantCultureIgnoreCase))
                {
                    return enumValue;
                }
            }

            Debug.LogWarningFormat("Failed to find category '{0}' in Enum.", categoryString);
            return DefaultCategory();
        }

        /// <summary>
        /// Maps a title's loop index to an enum member by numeric value. Title i was made from
        /// Enum.GetNames()[i], so this only lines up when E's values run 0, 1, 2... in declaration
        /// order.
        /// </summary>
        private E GetCategory(int categoryInt)
        {
            if (!typeof(E).IsEnum)
            {
                throw new ArgumentException("E must be an enumerated type");
            }

            foreach (E enumValue in Enum.GetValues(typeof(E)))
            {
                if (Convert.ToInt32(enumValue) == categoryInt)
                {
                    return enumValue;
                }
            }

            Debug.LogWarningFormat("Failed to find category '{0}' in Enum.", categoryInt);
            return DefaultCategory();
        }

        private void Start()
        {
            CreateUIListView();

            // open a category by default
            if (openCategoryAtStart)
            {
                // The enum's numeric value is used as an index into titleElementList. This relies
                // on the same 0-based, declaration-ordered values; the Count check only prevents
                // going past the end.
                int categoryInt = Convert.ToInt32(startingCategory);
                if (titleElementList != null && titleElementList.Count > categoryInt)
                {
                    titleElementList[categoryInt].ShowChildren();
                }
            }
        }

        /// <summary>
        /// Makes every title first and then fills it, so every field is scanned once per category.
        /// With 3 categories and 10 fields there are 30 checks, and a field without a category logs
        /// its warning 3 times.
        /// </summary>
        protected virtual void CreateUIListView()
        {
            string[] categoryNames = Enum.GetNames(typeof(E));
            FieldInfo[] objFields = typeof(T).GetFields();

            // iterate through each each enum value
            for(int i = 0; i < categoryNames.Length; i++)
            {
                // create category title element
                UIListViewTitleElement titleElement = Instantiate(titlePrefab, transform.position, transform.rotation, transform);
                titleElement.Setup(categoryNames[i], this);
                titleElementList.Add(titleElement);

                // iterate through each object's field
                for(int j = 0; j < objFields.Length; j++)
                {
                    // check if the object's field has a category
                    if (Attribute.IsDefined(objFields[j], typeof(UIListViewCategoryAttribute), true))
                    {
                        // see if the category is that of the current enumerator value. if so create it!
                        bool foundCategory = false;
                        // Only the first non-null category attribute counts; any further category
                        // attributes on the same field are ignored.
                        E category = DefaultCategory();

                        foreach (UIListViewCategoryAttribute attribute in objFields[j].GetCustomAttributes(typeof(UIListViewCategoryAttribute), true))
                        {
                            if (attribute != null)
                            {
                                category = GetCategory(attribute.category);
                                foundCategory = true;
                                break;
                            }
                        }

                        // A field is built only under the title whose index maps to its category,
                        // so each field appears in at most one section.
                        if (foundCategory == false || !category.Equals(GetCategory(i)))
                            continue;

                        UIListViewIntButtonAttribute[] intButtonAttributes = objFields[j].GetCustomAttributes(typeof(UIListViewIntButtonAttribute), true) as UIListViewIntButtonAttribute[];
                        List<UIListViewIntButtonAttribute> intButtonAttributeList = new List<UIListViewIntButtonAttribute>(intButtonAttributes);
                        // Sort relies on the attribute's own comparison. The sorted position k
                        // becomes the button's value, and UIListViewButtonElement.Setup sorts
                        // again and uses that value as an index, so both sorts must give the same
                        // order.
                        intButtonAttributeList.Sort();
                        if (intButtonAttributeList.Count > 0)
                        {
                            // The group id is the next index in buttonGroups, so ids match list
                            // positions. The group is added even when every button failed to
                            // build, which keeps later ids aligned.
                            int buttonGroup = buttonGroups.Count;
                            List<UIListViewButtonElement> buttonGroupList = new List<UIListViewButtonElement>();
                            for (int k = 0; k < intButtonAttributeList.Count; k++)
                            {
                                UIListViewIntButtonAttribute attribute = intButtonAttributeList[k];
                                if (attribute != null)
                                {
                                    UIListViewButtonElement buttonElement = AddButtonElement(titleElement, objFields[j], k);
                                    if(buttonElement != null)
                                    {
                                        buttonElement.ButtonGroup = buttonGroup;
                                        buttonGroupList.Add(buttonElement);
                                    }
                                }
                            }
                            buttonGroups.Add(buttonGroupList);
                        }
                        else
                        {
                            // Bool, int, float and string are the only handled field types. Any
                            // other type, including enums, gets no element, only an error.
                            TypeCode typeSwitch = Type.GetTypeCode(objFields[j].FieldType);
                            switch (typeSwitch)
                            {
                                case TypeCode.Boolean:
                                    AddToggleBoxElement(titleElement, objFields[j]);
                                    break;
                                case TypeCode.Int32:
                                case TypeCode.Single:
                                    // Attribute checks run in order, so a numeric field carrying
                                    // both Range and Dropdown becomes a slider.
                                    if (Attribute.IsDefined(objFields[j], typeof(RangeAttribute), true))
                                    {
                                        AddSliderElement(titleElement, objFields[j]);
                                    }
                                    else if (Attribute.IsDefined(objFields[j], typeof(UIListViewDropdownAttribute), true))
                                    {
                                        AddDropdownElement(titleElement, objFields[j]);
                                    }
                                    else if (Attribute.IsDefined(objFields[j], typeof(UIListViewRemapControlAttribute), true))
                                    {
                                        AddRemapControlElement(titleElement, objFields[j]);
                                    }
                                    else
                                    {
                                        AddInputFieldElement(titleElement, objFields[j]);
                                    }
                                    break;
                                case TypeCode.String:
                                    if (Attribute.IsDefined(objFields[j], typeof(UIListViewDropdownAttribute), true))
                                    {
                                        AddDropdownElement(titleElement, objFields[j]);
                                    }
                                    else if (Attribute.IsDefined(objFields[j], typeof(UIListViewRemapControlAttribute), true))
                                    {
                                        AddRemapControlElement(titleElement, objFields[j]);
                                    }
                                    else
                                    {
                                        AddInputFieldElement(titleElement, objFields[j]);
                                    }
                                    break;
                                default:
                                    Debug.LogErrorFormat("Field type {0} currently does not have a element with which it is handled by.", typeSwitch.ToString());
                                    break;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("No category defined for element {0}.", objFields[j].Name);
                    }
                }
            }

            // create a dependency lookup table
            if (IsEditable())
            {
                foreach (UIListViewElement element in elementList)
                {
                    FieldInfo fieldInfo = typeof(T).GetField(element.fieldName);
                    if (fieldInfo != null)
                    {
                        if (Attribute.IsDefined(fieldInfo, typeof(UIListViewDependencyAttribute), true))
                        {
                            foreach (UIListViewDependencyAttribute attribute in fieldInfo.GetCustomAttributes(typeof(UIListViewDependencyAttribute), true))
                            {
                                if (attribute != null && attribute.IsAttributeDataCorrect<T>())
                                {
                                    // Keyed by attribute instance and pointing at the dependent
                                    // element. A field with several dependency attributes
                                    // therefore gets several entries that share one element.
                                    dependencyElementLookup.Add(attribute, element);
                                }
                            }
                        }
                    }
                }

                // do a run through before player can interact to initialize the elements
                foreach (UIListViewElement element in elementList)
                {
                    // Run only after the lookup is complete, so each element's first evaluation
                    // can see every dependency.
                    ValueChangeCheck(element);
                }
            }
        }

        private void AddFieldElement(UIListViewElement element, FieldInfo info, UIListViewTitleElement titleElement, object overrideValue = null)
        {
            // A null override falls back to the asset's field value. Buttons pass their index
            // here, so their value is the index k and not the field's value.
            object setValue = overrideValue != null ? overrideValue : info.GetValue(data);
            element.Setup(info.Name, setValue, this, info);
            titleElement.AddChildElement(element);
            elementList.Add(element);
        }

        #region creating UI elements

        private void AddInputFieldElement(UIListViewTitleElement titleElement, FieldInfo info)
        {
            if (data == null || inputElementPrefab == null)
            {
                Debug.LogError("AddInputFieldElement - data or inputElementPrefab is null");
                return;
            }

            UIListViewInputElement element = Instantiate(inputElementPrefab, transform.position, transform.rotation, transform);
            AddFieldElement(element, info, titleElement);
        }

        private void AddSliderElement(UIListViewTitleElement titleElement, FieldInfo info)
        {
            if (data == null || sliderElementPrefab == null)
            {
                Debug.LogError("AddSliderElement - data or sliderElementPrefab is null");
                return;
            }

            UIListViewSliderElement element = Instantiate(sliderElementPrefab, transform.position, transform.rotation, transform);
            AddFieldElement(element, info, titleElement);
        }

        private void AddToggleBoxElement(UIListViewTitleElement titleElement, FieldInfo info)
        {
            if (data == null || toggleElementPrefab == null)
            {
                Debug.LogError("AddToggleBoxElement - data or toggleElementPrefab is null");
                return;
            }

            UIListViewToggleElement element = Instantiate(toggleElementPrefab, transform.position, transform.rotation, transform);
            AddFieldElement(element, info, titleElement);
        }

        private void AddDropdownElement(UIListViewTitleElement titleElement, FieldInfo info)
        {
            if (data == null || dropdownElementPrefab == null)
            {
                Debug.LogError("AddDropdownElement - data or dropdownElementPrefab is null", gameObject);
                return;
            }

            UIListViewDropdownElement element = Instantiate(dropdownElementPrefab, transform.position, transform.rotation, transform);
            AddFieldElement(element, info, titleElement);
        }

        private void AddRemapControlElement(UIListViewTitleElement titleElement, FieldInfo info)
        {
            if (data == null || remapControlElementPrefab == null)
            {
                Debug.LogError("AddRemapControlElement - data or remapControlElementPrefab is null", gameObject);
                return;
            }

            UIListViewRemapControlElement element = Instantiate(remapControlElementPrefab, transform.position, transform.rotation, transform);
            AddFieldElement(element, info, titleElement);
        }

        /// <summary>
        /// Unlike the other builders, this returns null without logging when data or the prefab is
        /// missing. The caller skips null results.
        /// </summary>
        protected UIListViewButtonElement AddButtonElement(UIListViewTitleElement titleElement, FieldInfo info, int buttonIndex)
        {
            if (data == null || buttonElementPrefab == null)
            {
                return null;
            }

            UIListViewButtonElement element = Instantiate(buttonElementPrefab, transform.position, transform.rotation, transform);
            AddFieldElement(element, info, titleElement, buttonIndex);
            return element;
        }

        #endregion

        /// <summary>
        /// Updates the interactable state of every element that depends on this element's field.
        /// When a dependent element's state flips, that element is checked again, so chains of
        /// dependencies cascade. A cycle that keeps flipping states would recurse without end.
        /// </summary>
        public virtual void ValueChangeCheck(UIListViewElement element)
        {
            // might not need these if statements, might over-complicate the UI class
            if (element == null || dependencyElementLookup == null || dependencyElementLookup.Count <= 0)
            {
                return;
            }

            // search lookup table to see if the current element has any elements which trigger when it changes 
            List<UIListViewDependencyAttribute> dependencies = new List<UIListViewDependencyAttribute>();
            foreach (UIListViewDependencyAttribute dependency in dependencyElementLookup.Keys)
            {
                if (dependency.Field.Name == element.fieldName)
                {
                    dependencies.Add(dependency);
                }
            }

            // so long as there were no dependencies which relied on this element then don't waste any time checking them
            if (dependencies != null && dependencies.Count > 0)
            {
                foreach (UIListViewDependencyAttribute dependency in dependencies)
                {
                    // default the new state and take it from there!
                    bool isInteractable = true;

                    // A disabled source disables everything that depends on it, whatever its
                    // value.
                    if (!element.IsInteractable())
                    {
                        isInteractable = false;
                    }
                    else if (!dependency.IsDependencyCorrect(element.GetValue()))
                    {
                        isInteractable = false;
                    }
                    else
                    {
                        // check to see if this dependency has a pair, by finding all dependencies which lookup the same element
                        List<UIListViewDependencyAttribute> pairedDependencies = new List<UIListViewDependencyAttribute>();
                        // Paired dependencies are other attributes on the same dependent element.
                        // The element is enabled only when all of them hold, so this acts as a
                        // logical AND.
                        foreach(UIListViewDependencyAttribute pairedDependency in dependencyElementLookup.Keys)
                        {
                            if(dependency != pairedDependency && dependencyElementLookup[dependency] == dependencyElementLookup[pairedDependency])
                            {
                                pairedDependencies.Add(pairedDependency);
                            }
                        }

                        // if there was some pairs then make sure they are also true
                        if (pairedDependencies != null && pairedDependencies.Count > 0)
                        {
                            foreach (UIListViewDependencyAttribute otherDependency in pairedDependencies)
                            {
                                // retrieve the element so we can get it's value
                                UIListViewElement otherElement = elementList.Find(x => x.fieldName == otherDependency.Field.Name);

                                if (!otherDependency.IsDependencyCorrect(otherElement.GetValue()))
                                {
                                    isInteractable = false;
                                }
                            }
                        }
                    }

                    // only bother making the changes if the state is different to how it is now!
                    if (isInteractable != dependencyElementLookup[dependency].IsInteractable())
                    {
                        // inform the element whether or not it is interactable
                        dependencyElementLookup[dependency].SetInteractable(isInteractable);

                        // run the check for all elements which need to be reset
                        ValueChangeCheck(dependencyElementLookup[dependency]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether or not the list is editable.
        /// </summary>
        /// <returns></returns>
        public bool IsEditable()
        {
            return editable;
        }

        /// <summary>
        /// Returns the parent key which the compiled elements should sit within.
        /// </summary>
        /// <returns></returns>
        public string GetLocalisationCategory()
        {
            return localisationCategory;
        }

        #region parsing scriptable object data

        /// <summary>
        /// When one category may be open at a time, opening a title closes every other open title.
        /// Closing a title leaves the others unchanged.
        /// </summary>
        public virtual void CategorySelected(UIListViewTitleElement titleElement)
        {
            // close all other visible elements
            if (oneCategoryOpenAtATime && titleElement.ChildrenShown)
            {
                for (int i = 0; i < titleElementList.Count; i++)
                {
                    if (titleElementList[i] == titleElement)
                    {
                        continue;
                    }

                    // only close the elements which are already open
                    if (titleElementList[i].ChildrenShown)
                    {
                        titleElementList[i].HideChildren();
                    }
                }
            }
        }

        public virtual void CategoryPointerEnter(UIListViewTitleElement titleElement)
        {
            
        }

        public virtual void CategoryPointerExit(UIListViewTitleElement titleElement)
        {

        }

        /// <summary>
        /// The data is reset to defaults first, so keys that are missing or unparsable keep their
        /// default values. The result is false on a format error, a missing key, an extra key or a
        /// malformed pair. Only FormatException is caught; other conversion failures, such as
        /// overflow, propagate.
        /// </summary>
        public bool ParseJson(string json, ref T soData)
        {
            bool perfectJson = true;
            Dictionary<string, string> lookupTable = new Dictionary<string, string>();
            perfectJson = UIListView<T, E>.GetJsonLookupTable(json, ref lookupTable, perfectJson);

            // lets set the data struct to their default values
            SetDefaultElementData(soData);

            // now let's compare it to the struct and set the values of the SO
            FieldInfo[] info = typeof(T).GetFields();
            foreach (FieldInfo field in info)
            {
                if (lookupTable.ContainsKey(field.Name))
                {
                    try
                    {
                        field.SetValue(soData, Convert.ChangeType(lookupTable[field.Name], field.FieldType));
                    }
                    catch (FormatException)
                    {
                        Debug.LogErrorFormat("UIListView - Value ({0}) for '{1}' was not in the correct format, could not parse as {2}.", lookupTable[field.Name], field.Name, field.FieldType.ToString());
                        perfectJson = false;
                    }
                    // Removing each matched key leaves only the unknown keys behind, and the check
                    // after the loop uses that.
                    lookupTable.Remove(field.Name);
                }
                // if the json had no key corresponding to one of the struct's variables then someone probably changed the json, but it shouldn't interfere with the parsing
                // throw error msg and return false
                else
                {
                    Debug.LogErrorFormat("UIListView - No value found for the field '{0}'", field.Name);
                    perfectJson = false;
                }
            }

            // json string contained elements which the struct didn't
            if (lookupTable.Count > 0)
            {
                perfectJson = false;
            }
            return perfectJson;
        }

        /// <summary>
        /// A flat splitter, not a real JSON parser. Commas inside values, nested objects or arrays,
        /// and whitespace around keys will break it. Given {"a":"x:y","b":1}, it yields a="x:y" and
        /// b="1".
        /// </summary>
        public static bool GetJsonLookupTable(string json, ref Dictionary<string, string> lookupTable, bool perfectJson = true)
        {
            json = json.TrimStart('{').TrimEnd('}');
            string[] modifiedData = json.Split(',');
            // A fresh table is assigned, so whatever table the caller passed in is discarded.
            lookupTable = new Dictionary<string, string>();
            foreach (string value in modifiedData)
            {
                string[] keyValuePair = value.Split(':');
                if (keyValuePair.Length < 2)
                {
                    // if the json has a mismatching ','
                    perfectJson = false;
                    Debug.LogError("UIListView - Data between ','s did not contain a ':', usure how to parse.");
                }
                else
                {
                    string key = keyValuePair[0].TrimStart('"').TrimEnd('"');
                    string pair = string.Empty;

                    // some values had colons in the line, so merge them back together as we don't care what the original split was at, just that there was at least one
                    for(int i = 1; i < keyValuePair.Length; i++)
                    {
                        if(i == 1)
                        {
                            keyValuePair[i] = keyValuePair[i].TrimStart('"');
                        }
                        if (i == keyValuePair.Length - 1)
                        {
                            keyValuePair[i] = keyValuePair[i].TrimEnd('"');
                        }
                        // if not  the first index's value, rejoin with colon deliminator as UnityEngine.JsonUtility.ToJson doesn't use a space inbetween
                        if (i != 1)
                        {
                            keyValuePair[i] = ":" + keyValuePair[i];
                        }
                        pair += keyValuePair[i];
                    }

                    // check to see if the json has duplicate values
                    if (!lookupTable.ContainsKey(key))
                    {
                        lookupTable.Add(key, pair);
                    }
                    else
                    {
                        // if the json contains a duplicate key then someone fucked with it
                        Debug.LogErrorFormat("UIListView - multiple instances of key '{0}' found within the json.", key);
                        perfectJson = false;
                    }

                }
            }
            return perfectJson;
        }

        /// <summary>
        /// Returns false as soon as a field is missing from the json or its value differs. Values
        /// are converted to the field's type and compared by value. The result is true only when
        /// every field passes without returning early.
        /// </summary>
        public static bool CompareJsonToSO(string json, T soData)
        {
            // get the lookup table for the json file
            Dictionary<string, string> lookupTable = new Dictionary<string, string>();
            // parsing here is irrelevent so no need for knowing whether or not the file was perfect
            UIListView<T, E>.GetJsonLookupTable(json, ref lookupTable);

            FieldInfo[] info = typeof(T).GetFields();
            foreach (FieldInfo field in info)
            {
                if (lookupTable.ContainsKey(field.Name))
                {
                    // just convert them all as the value to a string
                    // maybe add attribute for custom string comparer for classes?
                    try
                    {

                        if (!object.Equals(Convert.ChangeType(field.GetValue(soData), field.FieldType), Convert.ChangeType(lookupTable[field.Name], field.FieldType)))
                        {
                            return false;
                        }
                    }
                    catch (FormatException)
                    {
                        Debug.LogErrorFormat("UIListView - Could not convert '{0}' from the json as type {1}.", field.Name, typeof(T).ToString());
                        return false;
                    }
                }
                // if the lookup table has a different number of values than what the open screen does then it must be a different map to what we have
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the asset's current data with what the elements show, stopping at the first
        /// difference. Unhandled field types reach the default branch, so they are logged and never
        /// count as a change.
        /// </summary>
        public bool CompareDataToUIElements(params string[] ignoreValues)
        {
            bool change = false;
            List<FieldInfo> fieldInfo = new List<FieldInfo>(typeof(T).GetFields());

            // iterate through custom map's elements as element count will always be lower than T's field count
            foreach (UIListViewElement element in elementList)
            {
                // ignore variables given to be ignored i.e. the map name doesn't relfect in the UIListViewElement
                int indexOfIgnoreValue = Array.IndexOf(ignoreValues, element.fieldName);
                // Names listed in ignoreValues are skipped entirely.
                if (indexOfIgnoreValue >= 0)
                {
                    continue;
                }

                FieldInfo soElement = fieldInfo.Find(x => x.Name == element.fieldName);
                // if the current map element corresponds to the T struct's fields then compare values
                if (soElement != null)
                {
                    switch (Type.GetTypeCode(soElement.FieldType))
                    {
                        case TypeCode.Int32:
                            // int comparisons
                            if (Convert.ToInt32(soElement.GetValue(data)) != Convert.ToInt32(element.GetValue()))
                            {
                                change = true;
                            }
                            break;
                        case TypeCode.String:
                            // string comparisons
                            if (Convert.ToString(soElement.GetValue(data)) != Convert.ToString(element.GetValue()))
                            {
                                change = true;
                            }
                            break;
                        case TypeCode.Boolean:
                            // boolean comparisons
                            if (Convert.ToBoolean(soElement.GetValue(data)) != Convert.ToBoolean(element.GetValue()))
                            {
                                change = true;
                            }
                            break;
                        case TypeCode.Single:
                            // float comparisons
                            if (Convert.ToSingle(soElement.GetValue(data)) != Convert.ToSingle(element.GetValue()))
                            {
                                change = true;
                            }
                            break;
                        default:
                            // The type code logged here is taken from the FieldInfo object itself,
                            // not from the field's type.
                            Debug.LogErrorFormat("UIListView - Field '{0}' is of a currently unhandled type ('{1}').", soElement.Name, Type.GetTypeCode(soElement.GetType()).ToString());
                            break;
                    }
                    if (change)
                    {
                        break;
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Compares and updates the UIListView's elements against the data given.
        /// </summary>
        /// <param name="soData">Struct with which all elements correspond to.</param>
        /// <param name="ignoreElementNames">List of elementsnames which should not be updated.</param>
        public void UpdateElementData(T soData, List<string> ignoreElementNames = null)
        {
            foreach(UIListViewElement element in elementList)
            {
                if(ignoreElementNames != null && ignoreElementNames.Contains(element.fieldName))
                {
                    continue;
                }

                // SO's data takes priority over the default
                FieldInfo info = typeof(T).GetField(element.fieldName);
                if (info != null)
                {
                    element.SetValue(info.GetValue(soData));
                }
            }
        }

        /// <summary>
        /// Writes every element's value back into the asset's field. Button elements return null
        /// from GetValue, so elements with a null value are skipped.
        /// </summary>
        public void UpdateScriptableObjectData()
        {
            // iterate through the UIListView's elements and update the scriptable object's data to relect any changes
            foreach (UIListViewElement element in elementList)
            {
                FieldInfo info = typeof(T).GetField(element.fieldName);
                if(info != null && element.GetValue() != null)
                {
                    info.SetValue(data, Convert.ChangeType(element.GetValue(), info.FieldType));
                }
            }
        }
        #endregion

        /// <summary>
        /// Override this method to change the behaviour when an element button is pressed.
        /// </summary>
        /// <param name="buttonGroup"></param>
        /// <param name="values"></param>
        public virtual void IntButtonGroupPressed(int buttonGroup, params int[] values)
        {
            // An id outside the list is ignored; a negative id would throw.
            if(buttonGroups.Count > 0 && buttonGroup < buttonGroups.Count)
            {
                for(int i = 0; i < buttonGroups[buttonGroup].Count; i++)
                {
                    UIListViewButtonElement element = buttonGroups[buttonGroup][i];
                    if(element != null)
                    {
                        bool found = false;
                        // The icon flag stays true only when the match is at values[0], because
                        // any earlier mismatch clears it. For values {2,5}, button 2 shows its
                        // icon and button 5 shows the selected text colour instead.
                        bool buttonIcon = true;
                        for(int j = 0; j < values.Length; j++)
                        {
                            if(element.Value == values[j])
                            {
                                found = true;
                                break;
                            }
                            buttonIcon = false;
                        }
                        element.SetButtonInteractable(found, buttonIcon);
                    }
                }
            }
        }

        public virtual void IntButtonGroupEnter(int buttonGroup, params int[] value)
        {

        }

        public virtual void IntButtonGroupExit(int buttonGroup, params int[] value)
        {

        }
    }
}
