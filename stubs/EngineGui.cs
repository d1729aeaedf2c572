// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, styles, skins, events), with a record of what each repaint draws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        KeyDown = 4,
        Repaint = 7,
        Layout = 8,
        Used = 12
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }

        public Vector2 mousePosition { get; set; }

        public Vector2 delta { get; set; }

        public int button { get; set; }

        public bool shift { get; set; }

        public char character { get; set; }

        public KeyCode keyCode { get; set; }

        public void Use() => type = EventType.Used;

        internal Event Copy() => (Event)MemberwiseClone();
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight
    }

    public enum TextClipping
    {
        Overflow,
        Clip
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; }

        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        internal static readonly Regex Tags = new Regex("<[^>]*>");

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public bool stretchWidth { get; set; }
        public bool wordWrap { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            foreach (var property in typeof(GUIStyle).GetProperties().Where(p => p.CanWrite))
            {
                object value = property.GetValue(other);
                property.SetValue(this, value is GUIStyleState state ? state.Copy() : value is RectOffset offset ? offset.Copy() : value);
            }
        }

        /// <summary>
        /// A fixed advance per character at the font size, plus padding; a fixed size wins.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = Plain(content?.text);
            int size = fontSize > 0 ? fontSize : 13;
            float width = fixedWidth > 0f ? fixedWidth : text.Length * size * 0.55f + padding.horizontal;
            float height = fixedHeight > 0f ? fixedHeight : size * 1.3f + padding.vertical;
            return new Vector2(width, height);
        }

        /// <summary>
        /// Draws the background texture, tinted by GUI.color.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            // This stub draws only normal.background and ignores the hover, active, on and focus
            // flags, whereas Unity picks the style state that matches those flags and also draws
            // the style's text colour and border.
            GUI.DrawTexture(position, normal.background);
        }

        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            // This stub records only the text, with no background, and ignores the style and the
            // state flags, whereas Unity draws the style's background for the matching state as
            // well as the text.
            GUI.RecordText(position, text);
        }

        internal string Plain(string text) => text == null ? "" : richText ? Tags.Replace(text, "") : text;
    }

    public class GUIContent
    {
        public static GUIContent none = new GUIContent("");

        public string text { get; set; }

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public sealed class GUISettings
    {
        public Color cursorColor { get; set; }

        public Color selectionColor { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUISettings settings { get; set; } = new GUISettings();
        public GUIStyle window { get; set; } = new GUIStyle { padding = new RectOffset(8, 8, 20, 8) };
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle scrollView { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarUpButton { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarDownButton { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbarLeftButton { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbarRightButton { get; set; } = new GUIStyle();
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind
        {
            Width,
            Height,
            ExpandWidth,
            ExpandHeight
        }

        internal readonly Kind kind;
        internal readonly float value;

        internal GUILayoutOption(Kind kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    /// <summary>
    /// One thing a repaint drew, in screen coordinates: a text, a texture (with the GUI colour
    /// it was tinted with) or a slider. Controls' own backgrounds are not kept; textures drawn
    /// through GUI.DrawTexture, GUIStyle.Draw and a window's background are.
    /// </summary>
    public sealed class ScreenRecord
    {
        public string Kind;
        public string Text;
        public Rect Rect;
        public Color Color;
        public Texture Texture;
        public float Value;

        public override string ToString()
        {
            string what = Kind == "text" ? "\"" + Text + "\"" : Kind == "slider" ? Value.ToString("0.###")
                : (Texture.name.Length > 0 ? Texture.name : "-") + " #" + ColorUtility.ToHtmlStringRGB(Color) + ((Color32)Color).a.ToString("X2");
            return $"{Kind} {what} at {Rect.x:0},{Rect.y:0} {Rect.width:0}x{Rect.height:0}";
        }
    }

    public static class GUI
    {
        private static readonly Queue<Event> queued = new Queue<Event>();
        private static GUISkin defaultSkin;
        private static GUISkin currentSkin;
        private static List<ScreenRecord> drawing = new List<ScreenRecord>();
        private static Vector2 screenMouse;
        private static int draggingWindow = -1;
        private static int controlCount;

        // Where local coordinates start on the screen: moved by windows and scroll views.
        internal static Vector2 offset;
        internal static int windowId = -1;
        internal static Rect windowRect;

        /// <summary>
        /// What the last repaint drew, in drawing order.
        /// </summary>
        internal static IReadOnlyList<ScreenRecord> screen { get; private set; } = new List<ScreenRecord>();

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get => currentSkin ? currentSkin : currentSkin = DefaultSkin;
            set => currentSkin = value;
        }

        private static GUISkin DefaultSkin => defaultSkin ? defaultSkin : defaultSkin = new GUISkin { name = "Builtin Skin" };

        // ---- the passes of a frame ----

        internal static void Enqueue(Event e) => queued.Enqueue(e);

        internal static int QueuedCount => queued.Count;

        internal static void ResetInput()
        {
            queued.Clear();
            draggingWindow = -1;
            GUIUtility.keyboardControl = 0;
        }

        /// <summary>
        /// Layout, the queued input event if any, then Repaint; each pass calls every OnGUI.
        /// </summary>
        internal static void RunPasses(List<MonoBehaviour> behaviours)
        {
            Event input = queued.Count > 0 ? queued.Dequeue() : null;
            if (input != null)
            {
                screenMouse = input.mousePosition;
                Input.mousePosition = new Vector3(screenMouse.x, Screen.height - screenMouse.y, 0f);
            }
            var passes = new List<Event> { new Event { type = EventType.Layout, mousePosition = screenMouse } };
            if (input != null)
            {
                passes.Add(input);
            }
            passes.Add(new Event { type = EventType.Repaint, mousePosition = screenMouse });

            foreach (Event pass in passes)
            {
                drawing = new List<ScreenRecord>();
                Event.current = pass;
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (!behaviour || !behaviour.enabled)
                    {
                        continue;
                    }
                    color = Color.white;
                    currentSkin = null;
                    offset = Vector2.zero;
                    controlCount = 0;
                    GUILayout.Reset();
                    Engine.Call(behaviour, "OnGUI");
                }
                if (pass.type == EventType.Repaint)
                {
                    screen = drawing;
                }
            }
            if (input != null && input.type == EventType.MouseUp)
            {
                draggingWindow = -1;
            }
            Event.current = null;
        }

        internal static bool IsRepaint => Event.current.type == EventType.Repaint;

        internal static int NextControlId() => ++controlCount;

        internal static bool Pressed(Rect position, int button = 0)
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDown && e.button == button && position.Contains(e.mousePosition))
            {
                e.Use();
                return true;
            }
            return false;
        }

        // ---- the record ----

        internal static void RecordText(Rect position, string text)
        {
            text = text == null ? "" : GUIStyle.Tags.Replace(text, "");
            if (IsRepaint && text.Trim().Length > 0)
            {
                Record(new ScreenRecord { Kind = "text", Text = text, Rect = position });
            }
        }

        private static void Record(ScreenRecord record)
        {
            record.Rect = new Rect(record.Rect.x + offset.x, record.Rect.y + offset.y, record.Rect.width, record.Rect.height);
            record.Color = color;
            drawing.Add(record);
        }

        // ---- controls ----

        public static void Label(Rect position, string text, GUIStyle style) => RecordText(position, text);

        public static void Label(Rect position, GUIContent content, GUIStyle style) => RecordText(position, content?.text);

        public static void DrawTexture(Rect position, Texture image)
        {
            if (IsRepaint && image)
            {
                Record(new ScreenRecord { Kind = "texture", Texture = image, Rect = position });
            }
        }

        /// <summary>
        /// The texCoords argument is ignored, so the whole texture is recorded, whereas Unity draws
        /// only the part of the texture that texCoords selects.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => DrawTexture(position, image);

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) => DrawTexture(position, image);

        /// <summary>
        /// The result is true on the MouseDown inside the rect, and the event is used then, whereas
        /// Unity's GUI.Button returns true when the mouse is released over a button that was
        /// pressed.
        /// </summary>
        internal static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            NextControlId();
            RecordText(position, content?.text);
            return Pressed(position);
        }

        /// <summary>
        /// The toggle flips on MouseDown inside the rect, and its style and check graphic are not
        /// drawn, whereas Unity flips it on release and draws the style.
        /// </summary>
        internal static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            NextControlId();
            RecordText(position, content?.text);
            return Pressed(position) ? !value : value;
        }

        /// <summary>
        /// A left press inside the track sets the value from the mouse's x.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            NextControlId();
            Vector2 mouse = Event.current.mousePosition;
            // Only a press inside the track moves the value, so a later MouseDrag leaves it
            // unchanged, whereas Unity keeps following the mouse while the thumb is held. For
            // example, with a track at x 10 and width 100 and a range from 0 to 1, a press at x 35
            // gives 0.25.
            if (Pressed(position))
            {
                value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((mouse.x - position.x) / position.width);
            }
            if (IsRepaint)
            {
                Record(new ScreenRecord { Kind = "slider", Value = value, Rect = position });
            }
            return value;
        }

        /// <summary>
        /// A press inside gives it the keyboard; while it has it, typed characters are added and
        /// Backspace deletes one.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            int id = NextControlId();
            Event e = Event.current;
            text = text ?? "";
            if (Pressed(position))
            {
                GUIUtility.keyboardControl = id;
            }
            else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                // Only Backspace and printable characters are handled, and the caret is always at
                // the end, whereas Unity's text field also handles arrows, Delete, selection and
                // clipboard keys.
                if (e.keyCode == KeyCode.Backspace)
                {
                    text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                }
                else if (e.character != '\0' && !char.IsControl(e.character) && text.Length < maxLength)
                {
                    text += e.character;
                }
                e.Use();
            }
            RecordText(position, text);
            return text;
        }

        public delegate void WindowFunction(int id);

        /// <summary>
        /// Calls the function in window-local coordinates; returns the rect, moved by a drag that
        /// began in the DragWindow area.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content)
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDrag && draggingWindow == id)
            {
                clientRect.position += e.delta;
                e.Use();
            }
            Vector2 savedOffset = offset;
            int savedId = windowId;
            Vector2 shift = clientRect.position;
            windowId = id;
            windowRect = clientRect;
            offset += shift;
            e.mousePosition -= shift;
            // The window function runs at once, inside the caller's OnGUI. This differs from
            // Unity, which queues windows and draws them after the rest of the GUI, so here a
            // window's records come in call order. This stub also does not clip anything to the
            // window.
            DrawTexture(new Rect(0f, 0f, clientRect.width, clientRect.height), skin.window.normal.background);
            GUILayout.BeginWindow(skin.window);
            try
            {
                func(id);
            }
            finally
            {
                GUILayout.EndWindow();
                e.mousePosition += shift;
                offset = savedOffset;
                windowId = savedId;
            }
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
            if (Pressed(position))
            {
                draggingWindow = windowId;
            }
        }
    }

    public static class GUILayout
    {
        private sealed class Group
        {
            public bool Horizontal;
            public Vector2 Start;
            public Vector2 Origin;
            public float Cursor;
            public float Width;
            public float Height;
            public RectOffset Padding;
            public GUILayoutOption[] Options;
            public bool Scroll;

            public Vector2 Next => Horizontal ? new Vector2(Origin.x + Cursor, Origin.y) : new Vector2(Origin.x, Origin.y + Cursor);

            public Rect Place(float width, float height)
            {
                Rect rect = new Rect(Next.x, Next.y, width, height);
                Advance(Horizontal ? width : height);
                Width = Horizontal ? Width : Mathf.Max(Width, width);
                Height = Horizontal ? Mathf.Max(Height, height) : Height;
                return rect;
            }

            public void Advance(float amount)
            {
                Cursor += amount;
                if (Horizontal)
                {
                    Width = Mathf.Max(Width, Cursor);
                }
                else
                {
                    Height = Mathf.Max(Height, Cursor);
                }
            }
        }

        private static readonly Stack<Group> groups = new Stack<Group>();
        private static readonly Stack<Stack<Group>> saved = new Stack<Stack<Group>>();
        internal static Rect lastRect;

        internal static void Reset()
        {
            groups.Clear();
            saved.Clear();
            groups.Push(new Group());
        }

        internal static void BeginWindow(GUIStyle style)
        {
            saved.Push(new Stack<Group>(groups.Reverse()));
            groups.Clear();
            RectOffset padding = style.padding;
            groups.Push(new Group { Origin = new Vector2(padding.left, padding.top) });
        }

        internal static void EndWindow()
        {
            groups.Clear();
            foreach (Group group in saved.Pop().Reverse())
            {
                groups.Push(group);
            }
        }

        internal static float? Option(GUILayoutOption[] options, GUILayoutOption.Kind kind)
        {
            GUILayoutOption option = options?.LastOrDefault(o => o.kind == kind);
            return option?.value;
        }

        /// <summary>
        /// A control's size: its Width/Height option, else its style's fixed size, else the size given.
        /// </summary>
        internal static Rect Place(Vector2 size, GUIStyle style, GUILayoutOption[] options)
        {
            // Style margins are ignored here, so controls touch one another, whereas Unity's
            // layout leaves the style margins between neighbouring controls.
            float width = Option(options, GUILayoutOption.Kind.Width) ?? (style != null && style.fixedWidth > 0f ? style.fixedWidth : size.x);
            float height = Option(options, GUILayoutOption.Kind.Height) ?? (style != null && style.fixedHeight > 0f ? style.fixedHeight : size.y);
            return lastRect = groups.Peek().Place(width, height);
        }

        private static Rect Place(GUIContent content, GUIStyle style, GUILayoutOption[] options) => Place(style.CalcSize(content), style, options);

        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);

        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);

        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f);

        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1f : 0f);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIContent content = new GUIContent(text);
            GUI.Label(Place(content, style, options), content, style);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(new GUIContent(text), style, options);

        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
            => GUI.Button(Place(content, style, options), content, style);

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIContent content = new GUIContent(text);
            return GUI.Toggle(Place(content, style, options), value, content, style);
        }

        public static void Space(float pixels) => groups.Peek().Advance(pixels);

        /// <summary>
        /// Takes no room: the stand-in's layout does not stretch.
        /// </summary>
        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => Begin(true, null, options);

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => Begin(true, style, options);

        public static void EndHorizontal() => End();

        public static void BeginVertical(params GUILayoutOption[] options) => Begin(false, null, options);

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => Begin(false, style, options);

        public static void EndVertical() => End();

        /// <summary>
        /// The content starts at 0,0 of its own coordinates, and the view is as tall as the
        /// content: nothing scrolls or is clipped.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            Group parent = groups.Peek();
            Vector2 start = parent.Next;
            GUI.offset += start;
            Event.current.mousePosition -= start;
            groups.Push(new Group { Start = start, Padding = new RectOffset(), Options = options, Scroll = true });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            Group group = groups.Peek();
            GUI.offset -= group.Start;
            Event.current.mousePosition += group.Start;
            End();
        }

        private static void Begin(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            Vector2 start = groups.Peek().Next;
            RectOffset padding = style?.padding ?? new RectOffset();
            groups.Push(new Group
            {
                Horizontal = horizontal,
                Start = start,
                Origin = start + new Vector2(padding.left, padding.top),
                Padding = padding,
                Options = options
            });
        }

        private static void End()
        {
            Group group = groups.Pop();
            float width = Option(group.Options, GUILayoutOption.Kind.Width) ?? group.Width + group.Padding.horizontal;
            float height = Option(group.Options, GUILayoutOption.Kind.Height) ?? group.Height + group.Padding.vertical;
            lastRect = groups.Peek().Place(width, height);
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
            => GUILayout.Place(new Vector2(width, height), null, options);

        /// <summary>
        /// The style argument is ignored because null is passed on, so the style's fixed size and
        /// margins have no effect here, whereas Unity sizes the rect with the given style.
        /// </summary>
        public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options)
            => GUILayout.Place(new Vector2(width, height), null, options);

        public static Rect GetLastRect() => GUILayout.lastRect;
    }
}
