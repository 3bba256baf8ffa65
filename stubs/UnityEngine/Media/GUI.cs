// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIText, GUIUtility). Nothing is
// drawn: the controls that OnGUI makes in a frame are kept (GUI.Controls), and a press the host or a test asks for
// (GUI.Press) reaches the same control when it is made in the next frame; the focused text field takes Input.inputString.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }
        public string name { get; set; } = "";
    }

    public class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
        public GUISkin() { }

        // A style of that name, made (blank) the first time it is asked for.
        public GUIStyle GetStyle(string styleName)
        {
            string key = styleName ?? "";
            if (!styles.TryGetValue(key, out GUIStyle s)) styles[key] = s = new GUIStyle { name = key };
            return s;
        }
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        // The text field that typing goes to (its control id), set by clicking it.
        public static int keyboardControl { get; set; }
    }

    // A control made in a frame: its kind ("label", "button", "toggle", "grid", "text field"), its text (a field's value,
    // a grid's selected entry, a toggle's caption), a grid's entries, the labels of its row (its horizontal group), whether
    // it is on (a toggle) or focused (a text field).
    public sealed class GUIControl
    {
        public string kind;
        public string text;
        public string[] entries = new string[0];
        public List<string> row;
        public int id;
        public bool enabled;
        public bool active;
    }

    public static class GUI
    {
        static GUISkin current;
        static List<GUIControl> made = new List<GUIControl>();
        static readonly Stack<List<string>> rows = new Stack<List<string>>();
        static int lastId;
        static GUIControl pending;
        static int pendingEntry;

        public static GUISkin skin
        {
            get => IsNull(current) ? (current = new GUISkin { name = "GameSkin" }) : current;
            set => current = value;
        }
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // The controls made in the last frame's OnGUI calls.
        public static IList<GUIControl> Controls { get; private set; } = new List<GUIControl>();

        static bool IsNull(Object o) => Object.IsNull(o);

        // Presses a control of the last frame (a grid's entry, a text field to focus it) when it is made again in the next frame.
        public static void Press(GUIControl control, int entry)
        {
            pending = control;
            pendingEntry = entry;
        }

        internal static void BeginFrame()
        {
            made = new List<GUIControl>();
            rows.Clear();
            lastId = 0;
            enabled = true;
            matrix = Matrix4x4.identity;
        }

        internal static void EndFrame()
        {
            Controls = made;
            pending = null;
        }

        internal static GUIControl Make(string kind, string text, bool isLabel = false)
        {
            var c = new GUIControl { kind = kind, text = text ?? "", row = rows.Count > 0 ? rows.Peek() : new List<string>(), id = isLabel ? 0 : ++lastId, enabled = enabled };
            made.Add(c);
            if (isLabel && rows.Count > 0) rows.Peek().Add(c.text);
            return c;
        }

        // Whether the control just made is the one pressed (a click elsewhere takes the keyboard focus off a text field).
        internal static bool Pressed(GUIControl c)
        {
            if (pending == null || pending.id != c.id || pending.kind != c.kind || !c.enabled) return false;
            if (pending.text != c.text && c.kind != "grid" || string.Join("|", pending.entries) != string.Join("|", c.entries)) return false;
            pending = null;
            GUIUtility.keyboardControl = c.kind == "text field" ? c.id : 0;
            return true;
        }

        internal static int PressedEntry => pendingEntry;

        internal static void BeginRow() => rows.Push(new List<string>());

        internal static void EndRow()
        {
            if (rows.Count > 0) rows.Pop();
        }

        public static bool Button(Rect position, Texture image, GUIStyle style) => Pressed(Make("button", image == null ? "" : image.name));
    }

    public static class GUILayout
    {
        public static void Label(string text) => GUI.Make("label", text, true);
        public static bool Button(string text) => GUI.Pressed(GUI.Make("button", text));
        public static string TextField(string text) => Field(text, false, '\0');
        public static string TextArea(string text) => Field(text, true, '\0');
        public static string PasswordField(string password, char maskChar) => Field(password, false, maskChar);

        public static bool Toggle(bool value, string text)
        {
            var c = GUI.Make("toggle", text);
            c.active = value;
            if (GUI.Pressed(c)) c.active = !value;
            return c.active;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount)
        {
            texts = texts ?? new string[0];
            var c = GUI.Make("grid", selected >= 0 && selected < texts.Length ? texts[selected] : "");
            c.entries = texts;
            int entry = GUI.PressedEntry;
            return GUI.Pressed(c) && entry >= 0 && entry < texts.Length ? entry : selected;
        }

        // A text field: clicking it focuses it; while focused it takes the characters typed in the frame ("\b" deletes one,
        // a new line only goes into a text area). A password field lists its value masked.
        static string Field(string text, bool multiline, char mask)
        {
            text = text ?? "";
            var c = GUI.Make("text field", mask == '\0' ? text : new string(mask, text.Length));
            GUI.Pressed(c);
            if (GUIUtility.keyboardControl == c.id && c.enabled)
                foreach (char ch in Input.inputString)
                    if (ch == '\b') text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                    else if ((ch != '\n' && ch != '\r') || multiline) text += ch;
            c.text = mask == '\0' ? text : new string(mask, text.Length);
            c.active = GUIUtility.keyboardControl == c.id;
            return text;
        }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal() => GUI.BeginRow();
        public static void EndHorizontal() => GUI.EndRow();
        public static void BeginVertical() { }
        public static void EndVertical() { }
    }
}
