// Stand-in for Unity's engine (UnityEngine), not Unity: immediate-mode GUI that draws nothing. Each
// text or texture name given to Label, Button, Box or DrawTexture is kept as a screen line of the
// OnGUI pass (Host.screenLines); a Button answers true for a pending Host.Click of its text or a
// mouse-down inside its rect.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
    public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public static GUIContent none { get { return new GUIContent(""); } }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(),
            onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public Font font;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public float fixedWidth, fixedHeight;
        public ImagePosition imagePosition;
        public Vector2 contentOffset;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset(), overflow = new RectOffset();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive); onFocused = Copy(other.onFocused);
            alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font;
            wordWrap = other.wordWrap; richText = other.richText; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
        }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { textColor = s.textColor, background = s.background }; }
        public static GUIStyle none { get { return new GUIStyle(); } }
        public Vector2 CalcSize(GUIContent c) { return new Vector2((c.text ?? "").Length * 8f, 20f); }
        public float CalcHeight(GUIContent c, float width) { return 20f; }
        public override string ToString() { return name; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font;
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
        internal string kind; internal float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUIUtility
    {
        public static int hotControl;
        public static int keyboardControl;
        public static Vector2 GUIToScreenPoint(Vector2 p) { return p; }
        public static Vector2 ScreenToGUIPoint(Vector2 p) { return p; }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    public class Event
    {
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
        public KeyCode keyCode;
        public int button;
        public static Event current { get { return cur; } }
        internal static Event cur = new Event();
        public void Use() { type = EventType.Used; }
    }

    public static class GUI
    {
        internal static readonly List<string> pendingClicks = new List<string>();
        static GUISkin defaultSkin = new GUISkin { name = "default" };
        static GUISkin current;
        static readonly List<Rect> groups = new List<Rect>();
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true, changed;
        public static int depth;
        public static string tooltip = "";
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static GUISkin skin
        {
            get { return current ?? defaultSkin; }
            set { current = value; }
        }

        internal static void Reset()
        {
            pendingClicks.Clear(); defaultSkin = new GUISkin { name = "default" }; current = null;
            color = Color.white; backgroundColor = Color.white; contentColor = Color.white; enabled = true; depth = 0; groups.Clear();
            GUIUtility.hotControl = 0; matrix = Matrix4x4.identity;
        }
        internal static void BeginPass()
        {
            Host.screenLines = new List<string>();
            groups.Clear(); GUILayout.ResetAreas();
            if (!Input.GetMouseButton(0)) GUIUtility.hotControl = 0;
            current = null;
            Event.cur = new Event { type = Input.GetMouseButtonDown(0) ? EventType.MouseDown : EventType.Repaint, mousePosition = MouseGui() };
        }
        internal static void BeginScript() { current = null; groups.Clear(); GUILayout.ResetAreas(); }
        internal static void EndPass() { }
        static Vector2 MouseGui() { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }

        internal static void Record(string text)
        {
            if (!string.IsNullOrEmpty(text)) Host.screenLines.Add(text);
        }
        internal static void Record(Texture t) { if (t != null) Record(t.name); }
        internal static void Record(GUIContent c) { if (c == null) return; if (!string.IsNullOrEmpty(c.text)) Record(c.text); else Record(c.image); }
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
                foreach (Rect g in groups) { r.x += g.x; r.y += g.y; }
                if (r.Contains(MouseGui())) { GUIUtility.hotControl = 1; return true; }
            }
            return false;
        }

        public static void Label(Rect r, string text) { Record(text); }
        public static void Label(Rect r, string text, GUIStyle style) { Record(text); }
        public static void Label(Rect r, Texture image) { Record(image); }
        public static void Label(Rect r, Texture image, GUIStyle style) { Record(image); }
        public static void Label(Rect r, GUIContent content) { Record(content); }
        public static void Label(Rect r, GUIContent content, GUIStyle style) { Record(content); }
        public static void Box(Rect r, string text) { Record(text); }
        public static void Box(Rect r, string text, GUIStyle style) { Record(text); }
        public static void Box(Rect r, Texture image) { Record(image); }
        public static void Box(Rect r, Texture image, GUIStyle style) { Record(image); }
        public static void Box(Rect r, GUIContent content) { Record(content); }
        public static void Box(Rect r, GUIContent content, GUIStyle style) { Record(content); }
        public static bool Button(Rect r, string text) { Record(text); return Clicked(text, r); }
        public static bool Button(Rect r, string text, GUIStyle style) { Record(text); return Clicked(text, r); }
        public static bool Button(Rect r, Texture image) { Record(image); return Clicked(image != null ? image.name : null, r); }
        public static bool Button(Rect r, Texture image, GUIStyle style) { Record(image); return Clicked(image != null ? image.name : null, r); }
        public static bool Button(Rect r, GUIContent content) { Record(content); return Clicked(content != null ? content.text : null, r); }
        public static bool Button(Rect r, GUIContent content, GUIStyle style) { Record(content); return Clicked(content != null ? content.text : null, r); }
        public static void DrawTexture(Rect r, Texture image) { Record(image); }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode) { Record(image); }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend) { Record(image); }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend, float imageAspect) { Record(image); }
        public static string TextField(Rect r, string text) { return text; }
        public static string TextField(Rect r, string text, GUIStyle style) { return text; }
        public static string TextField(Rect r, string text, int maxLength) { return text; }
        public static string PasswordField(Rect r, string text, char mask) { return text; }
        public static bool Toggle(Rect r, bool value, string text) { Record(text); return Clicked(text, r) ? !value : value; }
        public static float HorizontalSlider(Rect r, float value, float left, float right) { return value; }
        public static void BeginGroup(Rect r) { groups.Add(r); }
        public static void BeginGroup(Rect r, GUIStyle style) { groups.Add(r); }
        public static void EndGroup() { if (groups.Count > 0) groups.RemoveAt(groups.Count - 1); }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        static int areas;
        internal static void ResetAreas() { areas = 0; }
        public static GUILayoutOption Width(float w) { return new GUILayoutOption("width", w); }
        public static GUILayoutOption Height(float h) { return new GUILayoutOption("height", h); }
        public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption("minWidth", w); }
        public static GUILayoutOption MaxWidth(float w) { return new GUILayoutOption("maxWidth", w); }
        public static GUILayoutOption MinHeight(float h) { return new GUILayoutOption("minHeight", h); }
        public static GUILayoutOption MaxHeight(float h) { return new GUILayoutOption("maxHeight", h); }
        public static GUILayoutOption ExpandWidth(bool e) { return new GUILayoutOption("expandWidth", e ? 1 : 0); }
        public static GUILayoutOption ExpandHeight(bool e) { return new GUILayoutOption("expandHeight", e ? 1 : 0); }

        public static void Label(string text, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void Label(Texture image, params GUILayoutOption[] o) { GUI.Record(image); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(image); }
        public static void Label(GUIContent content, params GUILayoutOption[] o) { GUI.Record(content); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(content); }
        public static void Box(string text, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void Box(Texture image, params GUILayoutOption[] o) { GUI.Record(image); }
        public static bool Button(string text, params GUILayoutOption[] o) { GUI.Record(text); return GUI.Clicked(text, null); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); return GUI.Clicked(text, null); }
        public static bool Button(Texture image, params GUILayoutOption[] o) { GUI.Record(image); return GUI.Clicked(image != null ? image.name : null, null); }
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(image); return GUI.Clicked(image != null ? image.name : null, null); }
        public static bool Button(GUIContent content, params GUILayoutOption[] o) { GUI.Record(content); return GUI.Clicked(content != null ? content.text : null, null); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(content); return GUI.Clicked(content != null ? content.text : null, null); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] o) { GUI.Record(text); return GUI.Clicked(text, null) ? !value : value; }
        public static string TextField(string text, params GUILayoutOption[] o) { return text; }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] o) { return text; }
        public static string PasswordField(string text, char mask, params GUILayoutOption[] o) { return text; }
        public static float HorizontalSlider(float value, float left, float right, params GUILayoutOption[] o) { return value; }

        public static void BeginArea(Rect r) { areas++; }
        public static void BeginArea(Rect r, GUIStyle style) { areas++; }
        public static void BeginArea(Rect r, string text) { GUI.Record(text); areas++; }
        public static void BeginArea(Rect r, string text, GUIStyle style) { GUI.Record(text); areas++; }
        public static void BeginArea(Rect r, Texture image) { GUI.Record(image); areas++; }
        public static void EndArea() { if (areas > 0) areas--; }
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] o) { }
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] o) { }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.Record(text); }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 pos, params GUILayoutOption[] o) { return pos; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public static Matrix4x4 identity { get { return new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 }; } }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0, 0), y = q * new Vector3(0, s.y, 0), z = q * new Vector3(0, 0, s.z);
            return new Matrix4x4 { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z, m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1 };
        }
        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(m00 * p.x + m01 * p.y + m02 * p.z + m03, m10 * p.x + m11 * p.y + m12 * p.z + m13, m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }
        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
        }
    }
}
