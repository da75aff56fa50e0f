// Stand-in for the Unity UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text): they keep what the game sets, nothing is drawn, so the game's scripts run outside the engine.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(new Shader("UI/Default", "_Color", "_MainTex"));

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }


        /// <summary>
        /// Alpha is set at once, ignoring duration and ignoreTimeScale; Unity fades the
        /// CanvasRenderer's alpha over the duration instead.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
    }

    internal static class TextEstimate
    {
        internal static string StripTags(string s)
        {
            if (string.IsNullOrEmpty(s) || s.IndexOf('<') < 0) return s ?? string.Empty;
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<')
                {
                    int close = s.IndexOf('>', i + 1);
                    if (close > i + 1 && s.IndexOf('<', i + 1, close - i - 1) < 0) { i = close; continue; }
                }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        internal static float Width(string s, float fontSize, bool rich)
        {
            string plain = rich ? StripTags(s) : (s ?? string.Empty);
            int longest = 0;
            foreach (var line in plain.Split('\n')) longest = Math.Max(longest, line.Length);
            return longest * fontSize * 0.5f;
        }

        internal static float Height(string s, float fontSize, bool rich)
        {
            string plain = rich ? StripTags(s) : (s ?? string.Empty);
            if (plain.Length == 0) return 0f;
            return plain.Split('\n').Length * fontSize * 1.2f;
        }
    }
}
