// Stand-in for Unity's engine (UnityEngine), not Unity: immediate-mode GUI that draws nothing. Each
// text or texture name given to Label, Button or DrawTexture is kept as a screen line of the
// OnGUI pass (Host.screenLines); a Button answers true for a pending Host.Click of its text or a
// mouse-down inside its rect.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public TextAnchor alignment;
        public int fontSize;
        public bool wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            alignment = other.alignment; fontSize = other.fontSize; wordWrap = other.wordWrap;
        }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { textColor = s.textColor, background = s.background }; }
        public override string ToString() { return name; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box = Named("box"), label = Named("label"), textField = Named("textfield"), textArea = Named("textarea"),
            button = Named("button"), toggle = Named("toggle"), window = Named("window"),
            horizontalSlider = Named("horizontalslider"), horizontalSliderThumb = Named("horizontalsliderthumb"),
            verticalSlider = Named("verticalslider"), verticalSliderThumb = Named("verticalsliderthumb"),
            horizontalScrollbar = Named("horizontalscrollbar"), verticalScrollbar = Named("verticalscrollbar"), scrollView = Named("scrollview");
        public GUIStyle[] customStyles = new GUIStyle[0];
        static GUIStyle Named(string n) { return new GUIStyle { name = n }; }

        IEnumerable<GUIStyle> BuiltIn()
        {
            return new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb,
                verticalSlider, verticalSliderThumb, horizontalScrollbar, verticalScrollbar, scrollView };
        }
        public GUIStyle FindStyle(string styleName)
        {
            if (customStyles != null)
                foreach (GUIStyle s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in BuiltIn()) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        /// <summary>The named style; a plain one is added to customStyles when the skin lacks it.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = FindStyle(styleName);
            if (s != null) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            s = new GUIStyle { name = styleName };
            List<GUIStyle> l = new List<GUIStyle>(customStyles ?? new GUIStyle[0]);
            l.Add(s);
            customStyles = l.ToArray();
            return s;
        }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUIUtility
    {
        /// <summary>Non-zero while the mouse button that went down on a GUI button is held.</summary>
        public static int hotControl;
    }

    public static class GUI
    {
        internal static readonly List<string> pendingClicks = new List<string>();
        static GUISkin defaultSkin = new GUISkin { name = "default" };
        static GUISkin current;
        /// <summary>
        /// Color and depth are stored but change nothing here; enabled set to false makes every
        /// button answer false, as disabled controls do in Unity.
        /// </summary>
        public static Color color = Color.white;
        public static bool enabled = true;
        public static int depth;

        public static GUISkin skin
        {
            get { return current ?? defaultSkin; }
            set { current = value; }
        }

        internal static void Reset()
        {
            pendingClicks.Clear(); defaultSkin = new GUISkin { name = "default" }; current = null;
            color = Color.white; enabled = true; depth = 0;
            GUIUtility.hotControl = 0;
        }
        internal static void BeginPass()
        {
            Host.screenLines = new List<string>();
            Host.textureRects = new List<Rect>();
            GUILayout.ResetAreas();
            if (!Input.GetMouseButton(0)) GUIUtility.hotControl = 0;
            current = null;
        }
        internal static void BeginScript() { current = null; GUILayout.ResetAreas(); }
        internal static void EndPass() { }
        static Vector2 MouseGui() { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }

        internal static void Record(string text)
        {
            if (!string.IsNullOrEmpty(text)) Host.screenLines.Add(text);
        }
        internal static void Record(Texture t) { if (t != null) Record(t.name); }
        internal static bool Clicked(string text, Rect? rect)
        {
            if (!enabled) return false;
            if (text != null)
            {
                int i = pendingClicks.IndexOf(text);
                if (i >= 0) { pendingClicks.RemoveAt(i); return true; }
            }
            if (rect.HasValue && Input.GetMouseButtonDown(0))
            {
                Rect r = rect.Value;
                // Unlike Unity, whose GUI.Button reports a click when the mouse button is released
                // over it, this one answers on the mouse-down frame and sets hotControl to a fixed
                // 1 rather than to the button's control id.
                if (r.Contains(MouseGui())) { GUIUtility.hotControl = 1; return true; }
            }
            return false;
        }

        public static void Label(Rect r, string text) { Record(text); }
        public static void Label(Rect r, string text, GUIStyle style) { Record(text); }
        public static void Label(Rect r, Texture image) { Record(image); }
        public static bool Button(Rect r, string text) { Record(text); return Clicked(text, r); }
        public static void DrawTexture(Rect r, Texture image) { Record(image); Host.textureRects.Add(r); }
    }

    public static class GUILayout
    {
        static int areas;
        internal static void ResetAreas() { areas = 0; }
        public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); }
        /// <summary>
        /// With no rect, a layout button can be pressed only through Host.Click; mouse clicks never
        /// reach it, unlike Unity, which lays the button out and hit-tests it.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] o) { GUI.Record(text); return GUI.Clicked(text, null); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); return GUI.Clicked(text, null); }

        /// <summary>
        /// Areas are only counted and no layout positions are computed, so options such as Width
        /// have no effect.
        /// </summary>
        public static void BeginArea(Rect r) { areas++; }
        public static void EndArea() { if (areas > 0) areas--; }
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
    }
}
