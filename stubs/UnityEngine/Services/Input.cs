// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode (engine stand-in): input state that the host sets through the StandInSet* methods.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keys, buttons and mouse buttons are controls created on first use, and the host sets whether
    /// each is held. Down and up queries read an edge tied to Time.frameCount. Axes return stored
    /// values, and touches are copied both when set and when read.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, LeftCommand = 310, RightCommand = 309,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public sealed class Input
    {
        // A held control with the frame its last change was set in; an edge (down/up) shows in the first frame that
        // asks for it after the change, and no later than one frame after the one it was set in.
        class Control
        {
            public bool held;
            public bool pressed;
            public int changedAt = int.MinValue;
            public int seenAt = int.MinValue;

            public void Set(bool down)
            {
                if (down == held) return;
                held = down; pressed = down; changedAt = Time.frameCount; seenAt = int.MinValue;
            }

            public bool Edge(bool wantDown)
            {
                if (changedAt == int.MinValue || pressed != wantDown) return false;
                int now = Time.frameCount;
                if (seenAt == int.MinValue)
                {
                    if (now > changedAt + 1) return false;
                    seenAt = now;
                }
                return seenAt == now;
            }
        }

        static readonly Dictionary<KeyCode, Control> s_Keys = new Dictionary<KeyCode, Control>();
        static readonly Dictionary<string, Control> s_Buttons = new Dictionary<string, Control>(StringComparer.Ordinal);
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>(StringComparer.Ordinal);
        static readonly Dictionary<int, Control> s_Mouse = new Dictionary<int, Control>();
        static Dictionary<string, KeyCode> s_KeyNames;
        static Touch[] s_Touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector3 acceleration { get; private set; }
        public static bool multiTouchEnabled { get; set; }
        public static string inputString { get; private set; } = "";
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        public static bool GetKey(KeyCode key) { return Find(s_Keys, key).held; }
        public static bool GetKeyDown(KeyCode key) { return Find(s_Keys, key).Edge(true); }
        public static bool GetKeyUp(KeyCode key) { return Find(s_Keys, key).Edge(false); }
        /// <summary>
        /// An unknown key name maps to KeyCode.None and gives false in this stub, while Unity
        /// throws an ArgumentException.
        /// </summary>
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        /// <summary>
        /// A button name that was never set gives false in this stub, while Unity throws an
        /// ArgumentException for a button that is not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) { return Find(s_Buttons, buttonName).held; }
        public static bool GetButtonDown(string buttonName) { return Find(s_Buttons, buttonName).Edge(true); }
        public static bool GetButtonUp(string buttonName) { return Find(s_Buttons, buttonName).Edge(false); }

        /// <summary>
        /// An axis that was never set gives 0 in this stub, while Unity throws an ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
        /// <summary>
        /// Gives the same stored value as GetAxis, while Unity's GetAxis applies smoothing to
        /// keyboard and joystick input and GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static bool GetMouseButton(int button) { return Find(s_Mouse, button).held; }
        public static bool GetMouseButtonDown(int button) { return Find(s_Mouse, button).Edge(true); }
        public static bool GetMouseButtonUp(int button) { return Find(s_Mouse, button).Edge(false); }

        public static bool anyKey
        {
            get
            {
                foreach (var c in s_Keys.Values) if (c.held) return true;
                foreach (var c in s_Buttons.Values) if (c.held) return true;
                foreach (var c in s_Mouse.Values) if (c.held) return true;
                return false;
            }
        }
        public static bool anyKeyDown
        {
            get
            {
                foreach (var c in s_Keys.Values) if (c.Edge(true)) return true;
                foreach (var c in s_Mouse.Values) if (c.Edge(true)) return true;
                return false;
            }
        }

        public static void ResetInputAxes()
        {
            s_Axes.Clear();
            foreach (var c in s_Keys.Values) c.Set(false);
            foreach (var c in s_Buttons.Values) c.Set(false);
            foreach (var c in s_Mouse.Values) c.Set(false);
        }

        // Host-side setters.
        public static void StandInSetKey(KeyCode key, bool down) { Find(s_Keys, key).Set(down); }
        public static void StandInSetKey(string name, bool down) { StandInSetKey(KeyFromName(name), down); }
        public static void StandInSetButton(string buttonName, bool down) { Find(s_Buttons, buttonName).Set(down); }
        public static void StandInSetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        public static void StandInSetMouseButton(int button, bool down) { Find(s_Mouse, button).Set(down); }
        public static void StandInSetMousePosition(Vector3 position) { mousePosition = position; }
        public static void StandInSetAcceleration(Vector3 value) { acceleration = value; }
        public static void StandInSetTouches(Touch[] value) { s_Touches = value == null ? new Touch[0] : (Touch[])value.Clone(); }
        public static void StandInSetInputString(string value) { inputString = value ?? ""; }
        public static void StandInReset()
        {
            s_Keys.Clear(); s_Buttons.Clear(); s_Axes.Clear(); s_Mouse.Clear(); s_Touches = new Touch[0];
            mousePosition = Vector3.zero; acceleration = Vector3.zero; inputString = "";
        }

        static Control Find<K>(Dictionary<K, Control> table, K key)
        {
            Control c;
            if (!table.TryGetValue(key, out c)) { c = new Control(); table[key] = c; }
            return c;
        }

        // Unity's key names: "a", "1", "[1]", "up", "left shift", "space", "tab", ",", ...; enum names are accepted too.
        static KeyCode KeyFromName(string name)
        {
            if (s_KeyNames == null)
            {
                var names = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                {
                    names[k.ToString()] = k;
                    int v = (int)k;
                    if (v > 32 && v < 127) names[((char)v).ToString()] = k;
                    else if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) names["[" + (v - (int)KeyCode.Keypad0) + "]"] = k;
                }
                string[] extra = { "backspace", "Backspace", "return", "Return", "enter", "KeypadEnter", "escape", "Escape", "space", "Space",
                    "up", "UpArrow", "down", "DownArrow", "left", "LeftArrow", "right", "RightArrow", "page up", "PageUp", "page down", "PageDown",
                    "left shift", "LeftShift", "right shift", "RightShift", "left ctrl", "LeftControl", "right ctrl", "RightControl",
                    "left alt", "LeftAlt", "right alt", "RightAlt", "left cmd", "LeftCommand", "right cmd", "RightCommand",
                    "caps lock", "CapsLock", "numlock", "Numlock", "scroll lock", "ScrollLock", "[.]", "KeypadPeriod", "[/]", "KeypadDivide",
                    "[*]", "KeypadMultiply", "[-]", "KeypadMinus", "[+]", "KeypadPlus",
                    "mouse 0", "Mouse0", "mouse 1", "Mouse1", "mouse 2", "Mouse2" };
                for (int i = 0; i < extra.Length; i += 2) names[extra[i]] = (KeyCode)Enum.Parse(typeof(KeyCode), extra[i + 1]);
                s_KeyNames = names;
            }
            KeyCode key;
            return name != null && s_KeyNames.TryGetValue(name, out key) ? key : KeyCode.None;
        }
    }
}
