// Stand-in for the Unity engine's Input, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // No device is attached: every key, button and axis reads as idle until the host or a test sets it
    // (SetKey, SetAxis). A press or release is seen as "Down"/"Up" during the
    // first frame (Time.frameCount) in which a script asks about it, and not in later frames.
    public sealed class Input
    {
        sealed class State
        {
            public bool held;
            public bool pendingDown, pendingUp;
            public int downFrame = int.MinValue, upFrame = int.MinValue;

            public void Set(bool pressed)
            {
                if (pressed == held) return;
                held = pressed;
                if (pressed) pendingDown = true; else pendingUp = true;
            }
            public bool Down(int frame)
            {
                if (pendingDown) { pendingDown = false; downFrame = frame; }
                return downFrame == frame;
            }
            public bool Up(int frame)
            {
                if (pendingUp) { pendingUp = false; upFrame = frame; }
                return upFrame == frame;
            }
        }

        static readonly object gate = new object();
        static readonly Dictionary<KeyCode, State> keys = new Dictionary<KeyCode, State>();
        static readonly Dictionary<string, State> buttons = new Dictionary<string, State>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static int Frame { get { return Time.frameCount; } }

        static State KeyState(KeyCode key)
        {
            State s;
            if (!keys.TryGetValue(key, out s)) { s = new State(); keys[key] = s; }
            return s;
        }

        // Host/test side.
        public static void SetKey(KeyCode key, bool pressed) { lock (gate) KeyState(key).Set(pressed); }
        public static void SetAxis(string axisName, float value) { lock (gate) axes[axisName ?? ""] = value; }
        public static void ResetAll()
        {
            lock (gate) { keys.Clear(); buttons.Clear(); axes.Clear(); }
            mousePosition = Vector3.zero;
        }

        // Game side.
        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) { lock (gate) return keys.TryGetValue(key, out State s) && s.held; }
        public static bool GetKeyDown(KeyCode key) { lock (gate) return KeyState(key).Down(Frame); }
        public static bool GetKeyUp(KeyCode key) { lock (gate) return KeyState(key).Up(Frame); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }
        static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.");
            return KeyCode.Mouse0 + button;
        }

        public static float GetAxis(string axisName) { lock (gate) return axes.TryGetValue(axisName ?? "", out float v) ? v : 0f; }
        // No smoothing here, so the raw value is the value set.
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }


        public static bool anyKeyDown
        {
            get
            {
                lock (gate)
                {
                    int f = Frame;
                    bool any = false;
                    foreach (var s in keys.Values) if (s.Down(f)) any = true;
                    foreach (var s in buttons.Values) if (s.Down(f)) any = true;
                    return any;
                }
            }
        }
    }
}
