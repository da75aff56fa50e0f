/*
 * A collapsible category header that owns a list of row elements. Clicking toggles whether the
 * children are active, then tells the list view which category was selected. Hovering notifies the
 * list view and plays a sound. Children added later take on the current shown state, which starts
 * as hidden.
 */
using BrareBex.UIListView;
using I2.Loc;
using ProjectX.Audio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrareBex.UIListView {
    public class UIListViewTitleElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

        [SerializeField]
        Localize TextLocalisationElement;

        /// <summary>
        /// False by default, so children stay inactive until the header is shown or clicked.
        /// </summary>
        private bool childrenShown;
        List<UIListViewElement> childrenElements = new List<UIListViewElement>();

        IUIListView iListView;
        private Button titleButton;
        AudioButtonEvents audioButtonEvents;

        public bool ChildrenShown {
            get { return childrenShown; }
        }

        public int NumberOfChildren {
            get {
                if (childrenElements != null) {
                    return childrenElements.Count;
                } else {
                    return 0;
                }
                
            }
        }

        /// <summary>
        /// Finds the Button on first access and caches it.
        /// </summary>
        public Button TitleButton {
            get {
                if (titleButton == null) {
                    titleButton = GetComponent<Button>();
                }
                return titleButton;
            }
        }

        protected virtual void Awake() {
            audioButtonEvents = GetComponent<AudioButtonEvents>();
        }

        public void Setup (string name, IUIListView uiListView) {
			iListView = uiListView;

            if (TextLocalisationElement != null) {
                // Builds the term "category/name" from the list view's localisation category.
                TextLocalisationElement.SetTerm(string.Format("{0}/{1}", iListView.GetLocalisationCategory(), name));
            }
		}

		public void AddChildElement (UIListViewElement childElement) {
			childrenElements.Add(childElement);
			// The new child matches the header's current state, so it is hidden under a collapsed
			// header.
			childElement.gameObject.SetActive(childrenShown);
		}

        public UIListViewElement GetChildElement(int index) {
            // Returns null for an empty list or an index at or past the end.
            if (childrenElements.Count > 0 && index < childrenElements.Count) {
                return childrenElements[index];
            }
            return null;
        }

		public void OnClick() {
			// The toggle runs before the notification, so the list view sees the new ChildrenShown
			// value.
			ToggleChildren();
			iListView.CategorySelected(this);
		}

		public void OnPointerEnter(PointerEventData eventData) {
			iListView.CategoryPointerEnter(this);
            audioButtonEvents.OnEnter();
		}

		public void OnPointerExit(PointerEventData eventData) {
			iListView.CategoryPointerExit(this);
		}

		public void ShowChildren () {
            SetChildren(true);
		}

		public void HideChildren () {
            SetChildren(false);
		}

		void ToggleChildren() {
            SetChildren(!childrenShown);
		}

        /// <summary>
        /// Stores the state first, then activates or deactivates every child to match it.
        /// </summary>
        void SetChildren(bool setState) {
            childrenShown = setState;

            foreach (UIListViewElement element in childrenElements) {
                element.gameObject.SetActive(childrenShown);
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            audioButtonEvents.OnGenericClick();
        }
    }
}
