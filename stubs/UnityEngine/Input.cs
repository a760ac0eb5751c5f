// Stand-in for the Unity engine, written from the game's calls: the legacy Input class, set from
// outside (host, tests) between frames. A change shows as *Down/*Up during the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // Each control: held now, and the presses/releases seen since the last frame started.
        sealed class Control { public bool held, pressed, released, down, up; }

        static readonly Dictionary<string, Control> controls = new Dictionary<string, Control>();
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        static Control Get(string key)
        {
            if (!controls.TryGetValue(key, out Control c)) controls[key] = c = new Control();
            return c;
        }

        static void Set(string key, bool down)
        {
            Control c = Get(key);
            if (c.held == down) return;
            c.held = down;
            if (down) c.pressed = true; else c.released = true;
        }

        // ---- stand-in setters ----
        public static void SetMousePosition(Vector3 screen) { mousePosition = screen; }
        public static void SetMouseButton(int button, bool down) { Set("mouse " + button, down); }
        public static void SetButton(string name, bool down) { Set("button " + name, down); }
        public static void SetKey(KeyCode key, bool down) { Set("key " + key, down); }
        public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }

        internal static void Latch()
        {
            foreach (Control c in controls.Values)
            {
                c.down = c.pressed; c.up = c.released;
                c.pressed = c.released = false;
            }
        }

        internal static void Reset()
        {
            controls.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
        }

        static bool Held(string key) { return controls.TryGetValue(key, out Control c) && c.held; }
        static bool Down(string key) { return controls.TryGetValue(key, out Control c) && c.down; }
        static bool Up(string key) { return controls.TryGetValue(key, out Control c) && c.up; }

        // "LeftMouse" (the game's button for the pointer) also follows mouse button 0.
        static string Alias(string button) { return button == "LeftMouse" ? "mouse 0" : null; }

        public static bool GetMouseButton(int button) { return Held("mouse " + button); }
        public static bool GetMouseButtonDown(int button) { return Down("mouse " + button); }
        public static bool GetMouseButtonUp(int button) { return Up("mouse " + button); }

        /// <summary>
        /// A button name that was never set reads as not pressed in this stub, whereas Unity throws
        /// an ArgumentException for a button name that is not set up in its Input Manager.
        /// </summary>
        public static bool GetButton(string name) { return Held("button " + name) || Alias(name) != null && Held(Alias(name)); }
        public static bool GetButtonDown(string name) { return Down("button " + name) || Alias(name) != null && Down(Alias(name)); }
        public static bool GetButtonUp(string name) { return Up("button " + name) || Alias(name) != null && Up(Alias(name)); }

        public static bool GetKey(KeyCode key) { return Held("key " + key); }
        public static bool GetKeyDown(KeyCode key) { return Down("key " + key); }
        public static bool GetKeyUp(KeyCode key) { return Up("key " + key); }
        public static bool GetKey(string name) { return GetKey(KeyOf(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyOf(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyOf(name)); }

        static KeyCode KeyOf(string name)
        {
            string n = name.Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            // An unknown key name becomes KeyCode.None here, so the string overloads of GetKey,
            // GetKeyDown and GetKeyUp just return false; Unity instead throws an ArgumentException
            // for a key name it does not know.
            return Enum.TryParse(n, true, out KeyCode k) ? k : KeyCode.None;
        }

        public static bool anyKey
        {
            get { foreach (Control c in controls.Values) if (c.held) return true; return false; }
        }
        public static bool anyKeyDown
        {
            get { foreach (Control c in controls.Values) if (c.down) return true; return false; }
        }

        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
