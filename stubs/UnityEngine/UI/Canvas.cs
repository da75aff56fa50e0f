// Stand-in for the Unity engine's Canvas, CanvasGroup and CanvasRenderer (their settings are kept; nothing is drawn), so the game's scripts run outside the engine.
using UnityEngine;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; Drive(); } }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value; Drive(); } }

        // The outermost canvas above (or at) this one.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform != null ? transform.parent : null; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        // A root canvas in screen space covers the screen; an overlay one also sits with its lower-left corner at the
        // screen origin, so world and screen coordinates agree. Redone each frame as the screen may change.
        void OnEnable() => Drive();
        void LateUpdate() => Drive();

        internal void Drive()
        {
            var rt = transform as RectTransform;
            if (rt == null || renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            float s = scaleFactor > 0f ? scaleFactor : 1f;
            rt.DriveAsRootCanvas(new Vector2(Screen.width / s, Screen.height / s));
            if (renderMode != RenderMode.ScreenSpaceOverlay) return;
            rt.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            rt.localRotation = Quaternion.identity;
            rt.localScale = new Vector3(s, s, s);
        }

    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        float m_Alpha = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Whether the groups on this object and its parents let UI under `t` be interacted with.
        internal static bool AllowsInteraction(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        public void SetAlpha(float alpha) { }
        public void Clear() { }
    }
}
