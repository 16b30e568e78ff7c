// Stand-in for Unity's engine (UnityEngine), not Unity: input (set by the caller playing the user),
// screen, time, application and level loading, debug output, render settings and resources.
// Nothing reaches a real device or browser.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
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
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, LeftCommand = 310, RightCommand = 309,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly HashSet<string> down = new HashSet<string>();
        static readonly HashSet<string> up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly bool[] mouse = new bool[7];
        static readonly bool[] mouseDown = new bool[7];
        static readonly bool[] mouseUp = new bool[7];
        public static Vector3 mousePosition = Vector3.zero;

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); axes.Clear();
            for (int i = 0; i < 7; i++) { mouse[i] = false; mouseDown[i] = false; mouseUp[i] = false; }
            mousePosition = Vector3.zero;
        }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 7; i++) { mouseDown[i] = false; mouseUp[i] = false; }
        }

        /// <summary>Unity's name of a key ("a", "space", "left shift", "up", "[0]", ...).</summary>
        public static string KeyName(KeyCode k)
        {
            int v = (int)k;
            if (k >= KeyCode.A && k <= KeyCode.Z) return ((char)v).ToString();
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return ((char)v).ToString();
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return "[" + (v - 256) + "]";
            if (k >= KeyCode.F1 && k <= KeyCode.F12) return "f" + (v - 281);
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6) return "mouse " + (v - 323);
            switch (k)
            {
                case KeyCode.Space: return "space";
                case KeyCode.Return: return "return";
                case KeyCode.Escape: return "escape";
                case KeyCode.Tab: return "tab";
                case KeyCode.Backspace: return "backspace";
                case KeyCode.Delete: return "delete";
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.RightArrow: return "right";
                case KeyCode.LeftShift: return "left shift";
                case KeyCode.RightShift: return "right shift";
                case KeyCode.LeftControl: return "left ctrl";
                case KeyCode.RightControl: return "right ctrl";
                case KeyCode.LeftAlt: return "left alt";
                case KeyCode.RightAlt: return "right alt";
                case KeyCode.KeypadEnter: return "enter";
                case KeyCode.Insert: return "insert";
                case KeyCode.Home: return "home";
                case KeyCode.End: return "end";
                case KeyCode.PageUp: return "page up";
                case KeyCode.PageDown: return "page down";
                case KeyCode.Minus: return "-";
                case KeyCode.Equals: return "=";
                case KeyCode.Comma: return ",";
                case KeyCode.Period: return ".";
                case KeyCode.Slash: return "/";
            }
            return k.ToString().ToLowerInvariant();
        }
        static string Norm(string name) { return (name ?? "").Trim().ToLowerInvariant(); }

        public static void SetKey(KeyCode key, bool isDown) { SetKey(KeyName(key), isDown); }
        public static void SetKey(string name, bool isDown)
        {
            string n = Norm(name);
            bool was = held.Contains(n);
            if (isDown && !was) { held.Add(n); down.Add(n); }
            if (!isDown && was) { held.Remove(n); up.Add(n); }
        }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static void SetMouseButton(int button, bool isDown)
        {
            if (button < 0 || button >= mouse.Length) return;
            if (isDown && !mouse[button]) mouseDown[button] = true;
            if (!isDown && mouse[button]) mouseUp[button] = true;
            mouse[button] = isDown;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(KeyName(key)); }
        public static bool GetKey(string name) { return held.Contains(Norm(name)); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(KeyName(key)); }
        public static bool GetKeyDown(string name) { return down.Contains(Norm(name)); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(KeyName(key)); }
        public static bool GetKeyUp(string name) { return up.Contains(Norm(name)); }
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        public static bool GetMouseButton(int b) { return b >= 0 && b < mouse.Length && mouse[b]; }
        public static bool GetMouseButtonDown(int b) { return b >= 0 && b < mouse.Length && mouseDown[b]; }
        public static bool GetMouseButtonUp(int b) { return b >= 0 && b < mouse.Length && mouseUp[b]; }
        public static bool anyKey
        {
            get { if (held.Count > 0) return true; foreach (bool m in mouse) if (m) return true; return false; }
        }
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
        public static bool lockCursor;
        public static bool showCursor = true;
        internal static void Reset() { width = 1024; height = 768; lockCursor = false; showCursor = true; }
    }

    public static class Time
    {
        public static float time { get { return (float)World.time; } }
        public static float deltaTime { get { return World.deltaTime; } }
        public static float fixedDeltaTime { get { return World.fixedStep; } }
        public static int frameCount { get { return World.frameCount; } }
    }

    public static class Application
    {
        public static bool isPlaying = true;
        public static bool isEditor { get { return false; } }
        public static int loadedLevel { get { return World.loadedLevel; } }
        public static string loadedLevelName { get { return World.loadedLevelName; } }
        public static void LoadLevel(int index) { World.LoadLevel(index); }
        public static void LoadLevel(string name) { World.LoadLevel(name); }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void ExternalEval(string script) { Console.WriteLine("ExternalEval: " + script); }
    }

    /// <summary>A line drawn by Debug.DrawLine/DrawRay in the current frame.</summary>
    public struct DebugLine
    {
        public Vector3 start, end;
        public Color color;
        public float duration;
        public override string ToString() { return start + " -> " + end + " " + color; }
    }

    public static class Debug
    {
        /// <summary>Lines drawn in the current (or last) frame.</summary>
        public static List<DebugLine> lines = new List<DebugLine>();
        static string Text(object m)
        {
            if (m == null) return "Null";
            if (m is IFormattable) return ((IFormattable)m).ToString(null, CultureInfo.InvariantCulture);
            return m.ToString();
        }
        public static void Log(object message) { Console.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.WriteLine(Text(message)); }
        public static void LogError(object message)
        {
            string t = Text(message);
            Host.errors.Add(t);
            Console.WriteLine("Error: " + t);
        }
        public static void DrawLine(Vector3 start, Vector3 end) { DrawLine(start, end, Color.white, 0f); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { DrawLine(start, end, color, 0f); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
            lines.Add(new DebugLine { start = start, end = end, color = color, duration = duration });
        }
    }

    public static class RenderSettings
    {
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogEndDistance = 300f;
        internal static void Reset() { fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogEndDistance = 300f; }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Object o;
            return World.assets.TryGetValue(path, out o) && o ? o : null;
        }
    }
}
