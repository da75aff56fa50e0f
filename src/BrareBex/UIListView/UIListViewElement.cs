/*
 * Base for one editable row of a list view. Setup stores the owning IUIListView and titles the row
 * with a localisation term "category/field", or with plain TMP or legacy text when there is no
 * localiser. It then enables or disables the row from the list's editable state. Subclasses keep
 * their value in a widget through GetValue and SetValue, and call ValueChangeCheck to report edits
 * back to the list. Issue flags add a suffix to the localised title, and pointer and click events
 * play sounds.
 */
using I2.Loc;
using ProjectX.Audio;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrareBex.UIListView {
    public abstract class UIListViewElement : MonoBehaviour, IPointerEnterHandler {
        [SerializeField]
        Text title;

        [SerializeField]
        TextMeshProUGUI titleTMPro;

        [SerializeField]
        Localize titleLocalisation;

		/// <summary>
		/// Assigned in Setup; ValueChangeCheck, getLocCategory and CategorySelected use it, so they
		/// need Setup to have run first.
		/// </summary>
		protected IUIListView iListView;

		/// <summary>
		/// Alpha used for the title and for subclass labels while the row cannot be used.
		/// </summary>
		protected const float uninteractableAlpha = 0.7f;

		public string fieldName { get; private set; }

        public Localize TitleLocalisation { get { return titleLocalisation; } }

        [System.Flags]
        public enum ElementIssue {
            None = 0,
            RestartRequired = (1 << 0)
        }
        private ElementIssue elementIssues;

        private AudioButtonEvents audioButtonEvents;

        protected virtual void Awake() {
            audioButtonEvents = GetComponent<AudioButtonEvents>();
        }

        public virtual void Setup(string setFieldName, object value, IUIListView uiListView, FieldInfo info = null) {
			iListView = uiListView;
			if (this.titleLocalisation != null) {
                // For example, category "Audio" and field "Volume" give the term "Audio/Volume".
                titleLocalisation.SetTerm(string.Format("{0}/{1}", getLocCategory(), setFieldName));
			} else if (titleTMPro != null) {
                titleTMPro.text = setFieldName;
            } else if (title != null) {
                title.text = setFieldName;
            }
			fieldName = setFieldName;
			// SetInteractable is virtual, so the subclass override runs here, before the rest of
			// that subclass's Setup.
			SetInteractable(uiListView.IsEditable());
		}

        public virtual void SetInteractable(bool setInteractable) {
            // Only the TMP text is greyed; rows without one keep their title colour.
            if (titleTMPro == null) {
                return;
            }
            var titleColour = titleTMPro.color;
            titleColour.a = (setInteractable) ? 1f : uninteractableAlpha;
            titleTMPro.color = titleColour;
        }

        public abstract object GetValue();
        public abstract void SetValue(object value);
        /// Returns the "interactable" state of the element
        public abstract bool IsInteractable();

        protected void ValueChangeCheck() {
			iListView.ValueChangeCheck(this);
		}

		protected string getLocCategory() {
			return iListView.GetLocalisationCategory();
		}

		protected void CategorySelected(UIListViewTitleElement titleElement) {
			iListView.CategorySelected(titleElement);
		}

        public void AddIssue(ElementIssue issue) {
            // Only updates when some bit of the issue is missing, so adding the same issue twice
            // does nothing.
            if ((elementIssues & issue) != issue) {
                elementIssues |= issue;
                UpdateTextElement();
            }
        }

        public void RemoveIssue(ElementIssue issue) {
            if ((elementIssues & issue) == issue) {
                elementIssues &= ~issue;
                UpdateTextElement();
            }
        }

        /// <summary>
        /// RestartRequired marks the title with a "*" suffix. The title is re-localised only when
        /// the suffix actually changed, and titleLocalisation must be assigned.
        /// </summary>
        void UpdateTextElement() {
            var originalTermSuffix = TitleLocalisation.TermSuffix;
            if ((elementIssues & ElementIssue.RestartRequired) == ElementIssue.RestartRequired) {
                TitleLocalisation.TermSuffix = "*";
            } else {
                TitleLocalisation.TermSuffix = string.Empty;
            }

            if (originalTermSuffix != TitleLocalisation.TermSuffix) {
                TitleLocalisation.OnLocalize(true);
            }
        }

        /// <summary>
        /// Uses the AudioButtonEvents component fetched in Awake.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) {
            audioButtonEvents.OnEnter();
        }

        protected void OnGenericClick() {
            audioButtonEvents.OnGenericClick();
        }
    }
}
