// A stand-in for the Unity engine's immediate-mode interface (UnityEngine.dll cannot be had here): labels and
// textures recorded on each Repaint for the host to print, controls laid down an area, buttons that answer a click.
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, Repaint = 7, Layout = 8, Used = 12 }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }

    public class Event
    {
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
        public EventType type { get; internal set; }
        public int button { get; internal set; }
        public Vector2 mousePosition { get; internal set; }
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap, richText;
        public RectOffset padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0);
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; richText = other.richText;
            padding = other.padding; margin = other.margin; clipping = other.clipping;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        internal int Size => fontSize > 0 ? fontSize : 13;

        // Measured plainly: 0.55 of the font's size a character, 1.2 of it high.
        public Vector2 CalcSize(GUIContent content) => new Vector2(0.55f * Size * (content.text ?? "").Length, 1.2f * Size);
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUIUtility
    {
        public static int keyboardControl => 0;
    }

    public static class GUI
    {
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect where, GUIContent content, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint)
                Loop.Shown.Add(new Drawn { Text = content.text, Where = where, Colour = color, Size = style.Size });
        }

        public static void DrawTexture(Rect where, Texture texture)
        {
            if (Event.current.type == EventType.Repaint)
                Loop.Shown.Add(new Drawn { Texture = texture, Where = where, Colour = color });
        }
    }

    public class GUILayoutOption
    {
        internal float width;
    }

    // Controls laid down their area, a line 20 pixels high, groups across.
    public static class GUILayout
    {
        static Rect area;
        static float x, y, rowHigh;
        static bool across;

        internal static void Reset()
        {
            area = new Rect(0, 0, Screen.width, Screen.height);
            x = y = rowHigh = 0;
            across = false;
        }

        public static void BeginArea(Rect where) { Reset(); area = where; }
        public static void EndArea() => Reset();

        static Rect Next(float wide, float high)
        {
            if (across)
            {
                var r = new Rect(area.x + x, area.y + y, wide, high);
                x += wide + 4;
                rowHigh = Mathf.Max(rowHigh, high);
                return r;
            }
            var down = new Rect(area.x, area.y + y, wide, high);
            y += high + 2;
            return down;
        }

        static float? Wide(GUILayoutOption[] options) => options.Length > 0 ? options.Last().width : (float?)null;

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            float wide = Wide(options) ?? (across ? style.CalcSize(content).x : area.width);
            GUI.Label(Next(wide, 20 * (text.Count(c => c == '\n') + 1)), content, style);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            var where = Next(Wide(options) ?? GUI.skin.label.CalcSize(new GUIContent(text)).x + 12, 20);
            var e = Event.current;
            if (e.type == EventType.Repaint)
                Loop.Shown.Add(new Drawn { Text = text, Where = where, Colour = GUI.color, Size = 13, Button = true, Greyed = !GUI.enabled });
            if (e.type != EventType.MouseDown || !GUI.enabled || !where.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        public static void Space(float pixels)
        {
            if (across) x += pixels;
            else y += pixels;
        }

        public static void FlexibleSpace() { }
        public static void BeginHorizontal() { across = true; x = rowHigh = 0; }
        public static void EndHorizontal() { across = false; y += rowHigh + 2; x = 0; }
        public static GUILayoutOption Width(float width) => new GUILayoutOption { width = width };
    }
}
