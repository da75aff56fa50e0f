// Stand-in for the Unity engine's Input, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // No device is attached: every key, button and axis reads as idle until the host or a test sets it
    // (SetKey, SetButton, SetAxis, SetMousePosition). A press or release is seen as "Down"/"Up" during the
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
        static Dictionary<string, KeyCode> keyNames;

        static int Frame { get { return Time.frameCount; } }

        static State KeyState(KeyCode key)
        {
            State s;
            if (!keys.TryGetValue(key, out s)) { s = new State(); keys[key] = s; }
            return s;
        }
        static State ButtonState(string name)
        {
            State s;
            if (!buttons.TryGetValue(name ?? "", out s)) { s = new State(); buttons[name ?? ""] = s; }
            return s;
        }

        // Host/test side.
        public static void SetKey(KeyCode key, bool pressed) { lock (gate) KeyState(key).Set(pressed); }
        public static void SetButton(string buttonName, bool pressed) { lock (gate) ButtonState(buttonName).Set(pressed); }
        public static void SetAxis(string axisName, float value) { lock (gate) axes[axisName ?? ""] = value; }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void ResetAll()
        {
            lock (gate) { keys.Clear(); buttons.Clear(); axes.Clear(); }
            mousePosition = Vector3.zero;
            inputString = "";
        }

        // Game side.
        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) { lock (gate) return keys.TryGetValue(key, out State s) && s.held; }
        public static bool GetKeyDown(KeyCode key) { lock (gate) return KeyState(key).Down(Frame); }
        public static bool GetKeyUp(KeyCode key) { lock (gate) return KeyState(key).Up(Frame); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }
        static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.");
            return KeyCode.Mouse0 + button;
        }

        public static bool GetButton(string buttonName) { lock (gate) return buttons.TryGetValue(buttonName ?? "", out State s) && s.held; }
        public static bool GetButtonDown(string buttonName) { lock (gate) return ButtonState(buttonName).Down(Frame); }
        public static bool GetButtonUp(string buttonName) { lock (gate) return ButtonState(buttonName).Up(Frame); }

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


        // Unity's key names, e.g. "a", "1", "[1]", "left shift", "space", "f1", "mouse 0", "joystick 1 button 0".
        static KeyCode KeyFromName(string name)
        {
            lock (gate)
            {
                if (keyNames == null) keyNames = BuildKeyNames();
                KeyCode k;
                if (name != null && keyNames.TryGetValue(name.ToLowerInvariant(), out k)) return k;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        static Dictionary<string, KeyCode> BuildKeyNames()
        {
            var d = new Dictionary<string, KeyCode>();
            for (int i = 0; i < 26; i++) d[((char)('a' + i)).ToString()] = KeyCode.A + i;
            for (int i = 0; i < 10; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d["[" + i + "]"] = KeyCode.Keypad0 + i; }
            for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + (i - 1);
            for (int i = 0; i <= 6; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
            for (int b = 0; b < 20; b++)
            {
                d["joystick button " + b] = KeyCode.JoystickButton0 + b;
                for (int j = 1; j <= 8; j++) d["joystick " + j + " button " + b] = KeyCode.JoystickButton0 + 20 * j + b;
            }
            string[] names = { "backspace", "tab", "clear", "return", "pause", "escape", "space", "delete", "enter", "up", "down", "right", "left",
                "insert", "home", "end", "page up", "page down", "numlock", "caps lock", "scroll lock", "right shift", "left shift",
                "right ctrl", "left ctrl", "right alt", "left alt", "right cmd", "left cmd", "left super", "right super", "alt gr",
                "help", "print screen", "sys req", "break", "menu",
                "[.]", "[/]", "[*]", "[-]", "[+]", "equals",
                "!", "\"", "#", "$", "%", "&", "'", "(", ")", "*", "+", ",", "-", ".", "/", ":", ";", "<", "=", ">", "?", "@",
                "[", "\\", "]", "^", "_", "`", "{", "|", "}", "~" };
            KeyCode[] codes = { KeyCode.Backspace, KeyCode.Tab, KeyCode.Clear, KeyCode.Return, KeyCode.Pause, KeyCode.Escape, KeyCode.Space, KeyCode.Delete, KeyCode.KeypadEnter,
                KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow,
                KeyCode.Insert, KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown, KeyCode.Numlock, KeyCode.CapsLock, KeyCode.ScrollLock, KeyCode.RightShift, KeyCode.LeftShift,
                KeyCode.RightControl, KeyCode.LeftControl, KeyCode.RightAlt, KeyCode.LeftAlt, KeyCode.RightCommand, KeyCode.LeftCommand, KeyCode.LeftWindows, KeyCode.RightWindows, KeyCode.AltGr,
                KeyCode.Help, KeyCode.Print, KeyCode.SysReq, KeyCode.Break, KeyCode.Menu,
                KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEquals,
                KeyCode.Exclaim, KeyCode.DoubleQuote, KeyCode.Hash, KeyCode.Dollar, KeyCode.Percent, KeyCode.Ampersand, KeyCode.Quote, KeyCode.LeftParen, KeyCode.RightParen,
                KeyCode.Asterisk, KeyCode.Plus, KeyCode.Comma, KeyCode.Minus, KeyCode.Period, KeyCode.Slash, KeyCode.Colon, KeyCode.Semicolon, KeyCode.Less, KeyCode.Equals,
                KeyCode.Greater, KeyCode.Question, KeyCode.At, KeyCode.LeftBracket, KeyCode.Backslash, KeyCode.RightBracket, KeyCode.Caret, KeyCode.Underscore, KeyCode.BackQuote,
                KeyCode.LeftCurlyBracket, KeyCode.Pipe, KeyCode.RightCurlyBracket, KeyCode.Tilde };
            for (int i = 0; i < names.Length; i++) d[names[i]] = codes[i];
            return d;
        }
    }
}
