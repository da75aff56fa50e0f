// Stand-in for the Unity UI InputField (text kept and checked against its content type and limit, change/end-edit events raised, focus tracked; no keyboard is read), so the game's scripts run outside the engine.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Which characters each content type lets through; shared with TMPro's input field.
    internal static class InputRules
    {
        // contentType numbering is the same for both input fields:
        // 0 Standard, 1 Autocorrected, 2 IntegerNumber, 3 DecimalNumber, 4 Alphanumeric, 5 Name, 6 EmailAddress, 7 Password, 8 Pin, 9 Custom.
        internal static string Apply(string text, int contentType, int characterLimit)
        {
            text = text ?? string.Empty;
            if (contentType == 2 || contentType == 3 || contentType == 4 || contentType == 8)
            {
                var sb = new StringBuilder(text.Length);
                bool dot = false;
                foreach (char c in text)
                {
                    bool ok;
                    switch (contentType)
                    {
                        case 2: case 8: ok = char.IsDigit(c) || (c == '-' && sb.Length == 0); break;
                        case 3:
                            ok = char.IsDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && !dot);
                            if (c == '.') dot = true;
                            break;
                        default: ok = char.IsLetterOrDigit(c); break;
                    }
                    if (ok) sb.Append(c);
                }
                text = sb.ToString();
            }
            if (characterLimit > 0 && text.Length > characterLimit) text = text.Substring(0, characterLimit);
            return text;
        }
    }

    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;

        bool m_Focused;
        int m_Caret;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public LineType lineType { get; set; } = LineType.SingleLine;
        public bool readOnly { get; set; }
        public char asteriskChar { get; set; } = '*';
        public bool isFocused => m_Focused;
        public bool multiLine => lineType != LineType.SingleLine;

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set { m_ContentType = value; UpdateLabel(); }
        }

        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }

        void SetText(string input, bool sendCallback)
        {
            string t = InputRules.Apply(input, (int)m_ContentType, m_CharacterLimit);
            if (t == m_Text) return;
            m_Text = t;
            m_Caret = Mathf.Clamp(m_Caret, 0, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
            m_Caret = m_Text.Length;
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
}
