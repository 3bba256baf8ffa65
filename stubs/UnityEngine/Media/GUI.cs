// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIText, GUIUtility): nothing is shown or clicked.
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
    }

    public static class GUI
    {
        static GUISkin current;

        public static GUISkin skin
        {
            get => IsNull(current) ? (current = new GUISkin { name = "GameSkin" }) : current;
            set => current = value;
        }
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        static bool IsNull(Object o) => Object.IsNull(o);

        // Nothing is drawn, so no button is ever pressed.
        public static bool Button(Rect position, Texture image, GUIStyle style) => false;
    }

    // Nothing is drawn or typed: controls hand back the value they were given, buttons are never pressed.
    public static class GUILayout
    {
        public static void Label(string text) { }
        public static bool Button(string text) => false;
        public static string TextField(string text) => text;
        public static string TextArea(string text) => text;
        public static string PasswordField(string password, char maskChar) => password;
        public static bool Toggle(bool value, string text) => value;
        public static int SelectionGrid(int selected, string[] texts, int xCount) => selected;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
    }
}
