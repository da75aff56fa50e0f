/*
 * A clickable list entry that stands for one integer choice in a group of buttons built from a
 * field's int-button attributes. Setup stores the integer it is given as Value and uses it as an
 * index into that field's sorted attributes to pick the attribute this button runs. SetupDelegate
 * must come after Setup, since it resolves the method named by that attribute on the given type. A
 * click invokes that method and then reports the group and value to the owning list view, which
 * updates the appearance of every button in the group.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrareBex.UIListView
{
    public class UIListViewButtonElement : UIListViewElement, IPointerExitHandler
    {
        private MethodInfo methodInfo;
        private object delegateObject;
        private UIListViewIntButtonAttribute intButtonAttribute;

        private Button button;
        [SerializeField]
        private Image selectedIcon;
        [SerializeField]
        private TMPro.TextMeshProUGUI buttonText;
        [SerializeField]
        private Color buttonSelectedColour;
        /// <summary>
        /// Captured in Awake so that SetButtonInteractable can restore the text colour after a
        /// button stops being the selected one.
        /// </summary>
        private Color buttonDefaultColour;

        private int value;
        /// <summary>
        /// Stays -1 until the list view assigns the index of the group this button belongs to.
        /// </summary>
        private int buttonGroup = -1;
        public int Value { get { return value; } }
        public int ButtonGroup { get { return buttonGroup; } set { buttonGroup = value; } }

        protected override void Awake()
        {
            base.Awake();

            // setup the button
            button = GetComponentInChildren<Button>();
            if (button != null)
            {
                button.onClick.AddListener(() => { OnClick(); });
            }
            else
            {
                Debug.LogError("UIListViewButtonElement::Awake - button is null");
            }
            if(buttonText != null)
            {
                buttonDefaultColour = buttonText.color;
            }
            else
            {
                Debug.LogError("UIListViewButtonElement::Awake - buttonText is null");
            }
        }

        public override void Setup(string setFieldName, object setValue, IUIListView uiListView, FieldInfo info = null)
        {
            base.Setup(setFieldName, setValue, uiListView, null);
            // The list view passes the button's position in the sorted attribute list as the
            // value, so the first button of a group has Value 0.
            this.value = Convert.ToInt32(setValue);

            if (info != null && Attribute.IsDefined(info, typeof(UIListViewIntButtonAttribute), true))
            {
                int valueIndex = Convert.ToInt32(setValue);
                UIListViewIntButtonAttribute[] intButtonAttributes = info.GetCustomAttributes(typeof(UIListViewIntButtonAttribute), true) as UIListViewIntButtonAttribute[];
                List<UIListViewIntButtonAttribute> intButtonAttributeList = new List<UIListViewIntButtonAttribute>(intButtonAttributes);
                // Sorted the same way the list view sorts them, so index k selects the same
                // attribute here. With three attributes, index 2 picks the third and index 3 logs
                // an error, leaving the attribute null.
                intButtonAttributeList.Sort();
                if (intButtonAttributeList.Count > 0 && valueIndex < intButtonAttributeList.Count)
                {
                    intButtonAttribute = intButtonAttributeList[valueIndex];
                }
                else
                {
                    Debug.LogErrorFormat("UIListViewButtonElement::Setup - Failed to get attribute for index {0}", valueIndex);
                }
            }
        }

        public void SetupDelegate(Type delegateType, object setDelegateObject, string locTerm)
        {
            delegateObject = setDelegateObject;
            // A null attribute here means Setup found none, so no method is resolved and OnClick
            // will only log.
            if (intButtonAttribute != null)
            {
                methodInfo = delegateType.GetMethod(intButtonAttribute.DelegateName);
                if (TitleLocalisation != null)
                {
                    TitleLocalisation.SetTerm(locTerm);
                }
            }
            else
            {
                Debug.LogError("UIListViewButtonElement::SetupDelegate - intButtonAttribute is null");
            }
        }

        /// <summary>
        /// A state of true marks this as the chosen button and disables it. With icon true the icon
        /// is shown; with icon false the text takes the selected colour instead.
        /// </summary>
        public void SetButtonInteractable(bool state, bool icon)
        {
            button.interactable = !state;
            if (selectedIcon != null)
            {
                selectedIcon.enabled = state && icon;
            }
            if(buttonText != null)
            {
                buttonText.color = state && !icon ? buttonSelectedColour : buttonDefaultColour;
            }
        }

        public override void SetValue(object value)
        {
            Debug.LogErrorFormat("{0} - Invalid value format given; {1}", GetType().Name, value.GetType().ToString());
        }

        public override object GetValue()
        {
            // Null makes UpdateScriptableObjectData skip this element, so buttons never write into
            // the asset.
            return null;
        }

        public override bool IsInteractable()
        {
            // Always false, so in ValueChangeCheck any element that depends on a button is made
            // non-interactable.
            return false;
        }

        public void OnClick()
        {
            if (intButtonAttribute != null)
            {
                // The bound method runs before the group is notified, so the group's appearance is
                // updated only after the action has been invoked.
                intButtonAttribute.ButtonMethod(methodInfo, delegateObject);
                iListView.IntButtonGroupPressed(buttonGroup, Value);
            }
            else
            {
                Debug.LogError("UIListViewButtonElement::OnClick - intButtonAttribute is null");
            }
        }

        public void ChangeLocalisationToken(string term)
        {
            TitleLocalisation.SetTerm(term);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            iListView.IntButtonGroupEnter(buttonGroup, Value);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            iListView.IntButtonGroupExit(buttonGroup, Value);
        }
    }
}
