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
        /// <summary>
        /// Only these keys exist in this stub, while Unity's KeyCode has many more; these few carry
        /// the same numbers as in Unity.
        /// </summary>
        None = 0, Space = 32, C = 99, Q = 113, R = 114, W = 119, Z = 122, RightShift = 303, LeftShift = 304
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

        /// <summary>Unity's name of a key ("z", "space", "left shift", ...).</summary>
        public static string KeyName(KeyCode k)
        {
            switch (k)
            {
                case KeyCode.LeftShift: return "left shift";
                case KeyCode.RightShift: return "right shift";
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
        public static bool GetKeyDown(string name) { return down.Contains(Norm(name)); }
        public static bool GetKeyUp(string name) { return up.Contains(Norm(name)); }
        /// <summary>
        /// An axis that was never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis not set up in its input manager.
        /// </summary>
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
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
    }

    public static class Application
    {
        public static bool isPlaying = true;
        /// <summary>
        /// This is always false here, so code guarded by it always takes the player's path.
        /// </summary>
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
        /// <summary>
        /// The duration is ignored: the line is only stored and nothing is drawn, and Host.Frame
        /// clears the list at the start of each frame, while Unity shows the line for duration
        /// seconds.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
            lines.Add(new DebugLine { start = start, end = end, color = color });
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
