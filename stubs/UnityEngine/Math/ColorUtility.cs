// Stand-in for the Unity engine's ColorUtility, so the game's scripts run outside the engine.
namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>The colour as eight hex digits, red, green, blue and alpha, e.g. "FF8000FF".</summary>
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }
    }
}
