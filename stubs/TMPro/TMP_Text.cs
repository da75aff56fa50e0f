// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI) and their text info: text, formatting and settings are kept, nothing is rendered, so the game's scripts run outside the engine.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // What the last text update produced: counts of the spaces and words.
    public class TMP_TextInfo
    {
        public int spaceCount;
        public int wordCount;

        public TMP_TextInfo() { }
        /// <summary>
        /// The component is ignored here; TextMesh Pro's own TMP_TextInfo keeps it as textComponent
        /// and sets up arrays such as characterInfo and lineInfo.
        /// </summary>
        public TMP_TextInfo(TMP_Text textComponent) { }

        internal void Update(string plain)
        {
            spaceCount = 0; wordCount = 0;
            bool inWord = false;
            foreach (char c in plain)
            {
                if (char.IsWhiteSpace(c)) { if (c == ' ') spaceCount++; inWord = false; }
                else if (!inWord) { inWord = true; wordCount++; }
            }
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_isRichText = true;

        TMP_TextInfo m_TextInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                value = value ?? string.Empty;
                if (m_text == value) return;
                m_text = value;
                UpdateTextInfo();
            }
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public float alpha
        {
            get => color.a;
            set { Color c = color; c.a = value; color = c; }
        }


        // No glyphs are laid out: half an em per character, 1.2 em per line.
        public float preferredWidth => TextEstimate.Width(m_text, m_fontSize, m_isRichText);
        public float preferredHeight => TextEstimate.Height(m_text, m_fontSize, m_isRichText);

        public string GetParsedText() => m_isRichText ? TextEstimate.StripTags(m_text) : m_text;

        void UpdateTextInfo()
        {
            if (m_TextInfo == null) m_TextInfo = new TMP_TextInfo(this);
            m_TextInfo.Update(GetParsedText());
        }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0, 0f, 0f);

        // "{n}" writes argument n; "{n:d}" writes it with d decimals.
        static string Format(string source, float a0, float a1, float a2)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;
            var sb = new StringBuilder(source.Length + 8);
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                int close = c == '{' ? source.IndexOf('}', i + 1) : -1;
                if (close > i + 1)
                {
                    string spec = source.Substring(i + 1, close - i - 1);
                    int colon = spec.IndexOf(':');
                    string idx = colon >= 0 ? spec.Substring(0, colon) : spec;
                    int n, decimals = -1;
                    if (int.TryParse(idx, NumberStyles.None, CultureInfo.InvariantCulture, out n) && n <= 2 &&
                        (colon < 0 || int.TryParse(spec.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out decimals)))
                    {
                        float v = n == 0 ? a0 : n == 1 ? a1 : a2;
                        sb.Append(decimals >= 0 ? v.ToString("F" + decimals, CultureInfo.InvariantCulture) : v.ToString(CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
