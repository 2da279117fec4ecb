// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, GUIContent, Event). It is a
// plain renderer: nothing is drawn for real. On a repaint event GUI.Label keeps its text and
// GUI.DrawTextureWithTexCoords keeps its texture's name, in drawing order, in GUI.drawn, which the
// host reads and clears each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Layout, Used }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        /// <summary>One row of fontSize plus 4 units for each line of the text; no wrapping.</summary>
        public float CalcHeight(GUIContent content, float width) => ((content.text ?? "").Split('\n').Length) * (fontSize + 4f);
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { fontSize = 13 };
    }

    public static class GUI
    {
        public static readonly List<string> drawn = new List<string>();
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.Scale(new Vector3(1, 1, 1));
        public static int depth { get; set; }

        static bool Repainting => Event.current != null && Event.current.type == EventType.Repaint;
        public static void Label(Rect position, string text, GUIStyle style) { if (Repainting) drawn.Add(text); }
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { if (Repainting) drawn.Add("[" + image.name + "]"); }
    }
}
