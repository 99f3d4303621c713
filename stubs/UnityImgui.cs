// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUILayoutUtility, Event): this
// plug-in's OnGui draws nothing, so these only let its legacy window code compile and run without
// drawing. Buttons and toggles report no click; fields hand back what they were given.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public sealed class Event
    {
        public static Event current { get; set; } = new Event { type = EventType.Layout };
        public EventType type;
        public Vector2 mousePosition;
        public Vector2 delta;
        public int button;
        /// <summary>
        /// Resets the type to Layout; Unity's Use sets it to EventType.Used.
        /// </summary>
        public void Use() => type = EventType.Layout;
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void Box(Rect position, string text) { }
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption("width", w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption("height", h);
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Always false here, whereas Unity returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// At the origin here; Unity places the rectangle in the layout.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0f, 0f, width, height);
    }
}
