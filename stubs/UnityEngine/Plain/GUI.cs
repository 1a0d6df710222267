// Stand-in for Unity's immediate-mode GUI types (GUI, GUIStyle, GUIStyleState, GUISkin, GUIContent, GUIText, Event; engine stand-in): keeps values, draws nothing, no button is ever clicked.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public class GUIContent
    {
        public static GUIContent none = new GUIContent("");
        public string text = "";
        public Texture image;
        public string tooltip = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { if (src != null) { text = src.text; image = src.image; tooltip = src.tooltip; } }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
        public GUIStyleState Copy() { GUIStyleState s = new GUIStyleState(); s.background = background; s.textColor = textColor; return s; }
    }

    public class GUIStyle
    {
        public static GUIStyle none { get { return new GUIStyle(); } }
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize;
        public FontStyle fontStyle = FontStyle.Normal;
        public bool wordWrap;
        public bool richText = true;
        public TextClipping clipping = TextClipping.Overflow;
        public ImagePosition imagePosition = ImagePosition.ImageLeft;
        public Vector2 contentOffset;
        public float fixedWidth, fixedHeight;
        public bool stretchWidth = true, stretchHeight;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; richText = other.richText;
            clipping = other.clipping; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }

        public float lineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.2f; } }
        // Rough text metrics: each character half the font size wide.
        public Vector2 CalcSize(GUIContent content)
        {
            float fs = fontSize > 0 ? fontSize : 12;
            string t = content != null && content.text != null ? content.text : "";
            // Unity measures the real font. Here, with fontSize 0 the size falls back to 12, so
            // "Hello" gives 5 × 12 × 0.5 = 30 wide by 12 × 1.2 = 14.4 high.
            return new Vector2(fixedWidth > 0 ? fixedWidth : t.Length * fs * 0.5f, fixedHeight > 0 ? fixedHeight : lineHeight);
        }
        /// <summary>
        /// width is ignored, so word wrap never adds lines to the height, unlike Unity.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) { return CalcSize(content).y; }
    }

    public class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle textArea = new GUIStyle { name = "textarea", wordWrap = true };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle window = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalSlider = new GUIStyle { name = "verticalslider" };
        public GUIStyle verticalSliderThumb = new GUIStyle { name = "verticalsliderthumb" };
        public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUISkin() { name = ""; label.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f); button.normal.textColor = label.normal.textColor; }

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new GUIStyle[] { box, label, button, textField, textArea, toggle, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb, scrollView })
                if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        public GUIStyle GetStyle(string styleName) { GUIStyle s = FindStyle(styleName); return s ?? new GUIStyle(); }
    }

    public static class GUI
    {
        private static GUISkin s_Skin;
        private static GUISkin s_DefaultSkin;
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static int depth;
        public static bool enabled = true;
        public static bool changed;
        public static string tooltip = "";
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static GUISkin skin
        {
            get { if (s_Skin != null) return s_Skin; if (s_DefaultSkin == null) s_DefaultSkin = new GUISkin(); return s_DefaultSkin; }
            set { s_Skin = value; }
        }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, Texture image, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, Texture image) { }
        public static void Box(Rect position, GUIContent content) { }
        /// <summary>
        /// Always false, because no input reaches this stub. Unity returns true on the frame the
        /// button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return false; }
        public static bool RepeatButton(Rect position, string text) { return false; }
        /// <summary>
        /// Returns value unchanged, where Unity flips it when the toggle is clicked.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
        /// <summary>
        /// Returns text unchanged, since no typing is handled.
        /// </summary>
        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, GUIStyle style) { return text; }
        public static string TextArea(Rect position, string text) { return text; }
        public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
        /// <summary>
        /// Returns value unchanged, since no dragging is handled.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return value; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        public static void BeginGroup(Rect position) { }
        public static void BeginGroup(Rect position, GUIStyle style) { }
        public static void EndGroup() { }
        /// <summary>
        /// Returns scrollPosition unchanged, so the view never scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
        public static void EndScrollView() { }
        /// <summary>
        /// Focus is not tracked in this stub, so GetNameOfFocusedControl always gives an empty
        /// string.
        /// </summary>
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
        public static string GetNameOfFocusedControl() { return ""; }
    }

    public class Event
    {
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
        public Vector2 delta;
        public KeyCode keyCode;
        public char character;
        public int button;
        public int clickCount;
        public bool shift, control, alt, command;
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }
        public void Use() { type = EventType.Used; }

        private static readonly Event s_Current = new Event();
        // The GUI event of this frame: the mouse from Input, in GUI coordinates (y down).
        public static Event current
        {
            // Every read returns the same shared Event, with only mousePosition refreshed. type
            // starts as Repaint and, once Use() is called, stays Used, whereas Unity hands out a
            // new event for each GUI event.
            get
            {
                Vector3 m = Input.mousePosition;
                s_Current.mousePosition = new Vector2(m.x, Screen.height - m.y);
                return s_Current;
            }
            // Assignments are ignored here, unlike Unity, where setting current replaces the
            // event.
            set { }
        }
    }

    public class GUIElement : Behaviour
    {
        /// <summary>
        /// This and the overload below always give false, and GetScreenRect always gives an empty
        /// rect, where Unity tests against the element's area on screen.
        /// </summary>
        public bool HitTest(Vector3 screenPosition) { return false; }
        public bool HitTest(Vector3 screenPosition, Camera camera) { return false; }
        public Rect GetScreenRect() { return new Rect(0, 0, 0, 0); }
    }

    public class GUIText : GUIElement
    {
        private Material m_Material;
        public string text = "";
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment = TextAlignment.Left;
        public Vector2 pixelOffset;
        public float lineSpacing = 1f;
        public float tabSize = 4f;
        public int fontSize;
        public FontStyle fontStyle = FontStyle.Normal;
        public bool richText = true;
        public Color color = Color.white;
        public Material material
        {
            get { if (m_Material == null) m_Material = new Material(Shader.Find("GUI/Text Shader")); return m_Material; }
            set { m_Material = value; }
        }
    }
}
