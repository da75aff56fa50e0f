// Stand-in for the Unity UI InputField, and the part TextMesh Pro's TMP_InputField shares with it (text kept and filtered by its content type, change and end-edit events raised, focus tracked; no keyboard is read), so the game's scripts run outside the engine.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>What the engine's input field and TextMesh Pro's have in common.</summary>
    public abstract class InputFieldBase : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        bool m_Focused;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }

        // The text is filtered by the content type; setting the same text raises nothing.
        public string text
        {
            get => m_Text;
            set
            {
                string t = Filter(value);
                if (t == m_Text) return;
                m_Text = t;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        string Filter(string input)
        {
            input = input ?? string.Empty;
            if (m_ContentType != ContentType.IntegerNumber && m_ContentType != ContentType.DecimalNumber
                && m_ContentType != ContentType.Alphanumeric && m_ContentType != ContentType.Pin)
                return input;
            var sb = new StringBuilder(input.Length);
            bool dot = false;
            foreach (char c in input)
            {
                bool ok;
                switch (m_ContentType)
                {
                    case ContentType.IntegerNumber: case ContentType.Pin: ok = char.IsDigit(c) || (c == '-' && sb.Length == 0); break;
                    case ContentType.DecimalNumber:
                        ok = char.IsDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && !dot);
                        if (c == '.') dot = true;
                        break;
                    default: ok = char.IsLetterOrDigit(c); break;
                }
                if (ok) sb.Append(c);
            }
            return sb.ToString();
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        // Submitting an unfocused field focuses it; submitting a focused one ends the edit, like pressing Enter.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) ActivateInputField();
            else DeactivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }

    public class InputField : InputFieldBase
    {
    }
}
