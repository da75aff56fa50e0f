// Stand-in for the Unity engine's Screen, Resolution, Cursor, CursorLockMode and FullScreenMode, so the game's scripts run outside the engine.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        int m_Width, m_Height, m_RefreshRate;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public int refreshRate { get { return m_RefreshRate; } set { m_RefreshRate = value; } }

        public override string ToString() { return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz"; }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    // A display of 1920 x 1080 at 60Hz offering the common 16:9 and 16:10 modes; the game starts full screen at the desktop size.
    public sealed class Screen
    {
        static readonly int[,] modes =
        {
            { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1440, 900 }, { 1600, 900 }, { 1680, 1050 },
            { 1920, 1080 }, { 1920, 1200 }, { 2560, 1440 }, { 2560, 1600 }, { 3840, 2160 }
        };
        const int desktopWidth = 1920, desktopHeight = 1080, desktopRefresh = 60;

        static int s_Width = desktopWidth, s_Height = desktopHeight, s_Refresh = desktopRefresh;
        static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        public static Resolution[] resolutions
        {
            get
            {
                int n = modes.GetLength(0);
                Resolution[] list = new Resolution[n];
                for (int i = 0; i < n; i++) list[i] = new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = desktopRefresh };
                return list;
            }
        }

        // The desktop's mode while windowed, the game's own mode while full screen.
        public static Resolution currentResolution
        {
            get
            {
                if (fullScreen) return new Resolution { width = s_Width, height = s_Height, refreshRate = s_Refresh };
                return new Resolution { width = desktopWidth, height = desktopHeight, refreshRate = desktopRefresh };
            }
        }

        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
            set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            if (width <= 0 || height <= 0) return;
            // Takes effect at once here; in Unity the switch happens when the current frame ends,
            // so width and height change only then.
            s_Width = width;
            s_Height = height;
            s_Refresh = preferredRefreshRate > 0 ? preferredRefreshRate : desktopRefresh;
            s_Mode = fullscreenMode;
            // As Unity's player does, the mode is kept in the prefs for the next start.
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", fullscreenMode == FullScreenMode.Windowed ? 0 : 1);
        }
    }

    public sealed class Cursor
    {
        static bool s_Visible = true;
        static CursorLockMode s_LockState = CursorLockMode.None;

        public static bool visible { get { return s_Visible; } set { s_Visible = value; } }
        public static CursorLockMode lockState { get { return s_LockState; } set { s_LockState = value; } }
    }
}
