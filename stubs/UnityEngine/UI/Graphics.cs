// Stand-in for the Unity UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, Mask): they keep what the game sets, nothing is drawn, so the game's scripts run outside the engine.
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
        [SerializeField] bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(new Shader("UI/Default", "_Color", "_MainTex"));

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public int depth => -1;

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }


        // Nothing is animated: the renderer takes the target at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color cur = canvasRenderer.GetColor();
            Color c = targetColor;
            if (!useRGB) { c.r = cur.r; c.g = cur.g; c.b = cur.b; }
            if (!useAlpha) c.a = cur.a;
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;

    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        Sprite m_OverrideSprite;
        public Type type { get; set; } = Type.Simple;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public override Texture mainTexture => m_Texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        public int fontSize { get; set; } = 14;
        public bool supportRichText { get; set; } = true;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public float lineSpacing { get; set; } = 1f;

        // No font is rasterised: the size is estimated as half an em per character and 1.2 em per line.
        public virtual float preferredWidth => TextEstimate.Width(m_Text, fontSize, supportRichText);
        public virtual float preferredHeight => TextEstimate.Height(m_Text, fontSize, supportRichText) * lineSpacing;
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

    public class Mask : UIBehaviour
    {
        [SerializeField] bool m_ShowMaskGraphic = true;

        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
    }
}
