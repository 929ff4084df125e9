// A stand-in for the Unity engine's immediate-mode interface (UnityEngine.dll cannot be had here): labels and
// textures recorded on each Repaint for the host to print, controls laid down an area and clipped to it, buttons that
// answer a click, and a scroll view turned by the mouse wheel.
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }

    public class Event
    {
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
        public EventType type { get; internal set; }
        public int button { get; internal set; }
        public Vector2 mousePosition { get; internal set; }
        public Vector2 delta { get; internal set; }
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

        // Measured plainly: 0.55 of the font's size a character (rich text's tags take no room), 1.2 of it high.
        public Vector2 CalcSize(GUIContent content)
            => new Vector2(0.55f * Size * (richText ? Regex.Replace(content.text ?? "", "<[^>]*>", "") : content.text ?? "").Length, 1.2f * Size);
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

    // Controls laid down their area, a line 20 pixels high (a wrapped label as high as its lines), groups across; what
    // falls outside the area, or the scroll view's part of it, is neither drawn nor clicked.
    public static class GUILayout
    {
        static Rect area, clip;
        static float x, y, rowHigh;
        static bool across;
        // The scroll view: the area it was begun in and the place there, what it shows, and its scroll after a turn
        // of the wheel, taken up when it is next begun.
        static Rect outer, view;
        static float outerY;
        static Vector2? turned;

        internal static void Reset()
        {
            area = clip = new Rect(0, 0, Screen.width, Screen.height);
            x = y = rowHigh = 0;
            across = false;
        }

        public static void BeginArea(Rect where) { Reset(); area = clip = where; }
        public static void EndArea() => Reset();

        // The rest of the area shows the controls laid in it, moved up by the scroll.
        public static Vector2 BeginScrollView(Vector2 scroll, params GUILayoutOption[] options)
        {
            if (turned.HasValue) scroll = turned.Value;
            turned = null;
            outer = area;
            outerY = y;
            view = clip = new Rect(area.x, area.y + y, area.width, area.height - y);
            area = new Rect(view.x, view.y - scroll.y, view.width, view.height);
            y = 0;
            return scroll;
        }

        // The wheel over the view scrolls it 20 pixels a notch, no further than what was laid in it.
        public static void EndScrollView()
        {
            var e = Event.current;
            if (e.type == EventType.ScrollWheel && view.Contains(e.mousePosition))
            {
                turned = new Vector2(0, Mathf.Clamp(view.y - area.y + 20 * e.delta.y, 0, Mathf.Max(0, y - view.height)));
                e.Use();
            }
            area = clip = outer;
            y = outerY + view.height;
        }

        static bool Seen(Rect r) => r.xMax > clip.xMin && r.xMin < clip.xMax && r.yMax > clip.yMin && r.yMin < clip.yMax;

        // The lines a wrapped label takes at a width, its words measured plainly.
        static int Lines(string text, GUIStyle style, float wide)
        {
            if (!style.wordWrap) return text.Count(c => c == '\n') + 1;
            float space = style.CalcSize(new GUIContent(" ")).x;
            int lines = 0;
            foreach (var paragraph in text.Split('\n'))
            {
                float along = 0;
                lines++;
                foreach (var word in paragraph.Split(' '))
                {
                    float w = style.CalcSize(new GUIContent(word)).x;
                    if (along > 0 && along + w > wide + 0.01f) { lines++; along = 0; }
                    along += w + space;
                }
            }
            return lines;
        }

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
            var where = Next(wide, 20 * Lines(text, style, wide));
            if (Seen(where)) GUI.Label(where, content, style);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            var where = Next(Wide(options) ?? GUI.skin.label.CalcSize(new GUIContent(text)).x + 12, 20);
            var e = Event.current;
            if (!Seen(where)) return false;
            if (e.type == EventType.Repaint)
                Loop.Shown.Add(new Drawn { Text = text, Where = where, Colour = GUI.color, Size = 13, Button = true, Greyed = !GUI.enabled });
            if (e.type != EventType.MouseDown || !GUI.enabled || !where.Contains(e.mousePosition) || !clip.Contains(e.mousePosition)) return false;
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
