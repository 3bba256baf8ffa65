// Stand-in for the Unity engine: input state (Input, Touch, TouchPhase) that the host or a test sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        static readonly HashSet<string> buttonsHeld = new HashSet<string>();
        static readonly HashSet<string> buttonsPressed = new HashSet<string>();
        static readonly HashSet<string> buttonsReleased = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];
        static Vector3 mouse;
        static string typed = "";

        static Input()
        {
            PlayerLoop.AfterFrame += EndFrame;
        }

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => mouse;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static int touchCount => touchList.Length;
        public static bool anyKey => held.Count > 0 || buttonsHeld.Count > 0;
        public static bool anyKeyDown => pressed.Count > 0 || buttonsPressed.Count > 0;
        // The characters typed in this frame ("\n" for Return, "\b" for Backspace, as Unity gives them).
        public static string inputString => typed;

        public static void Type(string text) => typed += text;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && !held.Contains(key))
                typed += key == KeyCode.Return || key == KeyCode.KeypadEnter ? "\n" : key == KeyCode.Backspace ? "\b" : "";
            Change(held, pressed, released, key, down);
        }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector3 position) => mouse = position;
        public static void SetButton(string name, bool down) => Change(buttonsHeld, buttonsPressed, buttonsReleased, name, down);
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetTouches(params Touch[] newTouches) => touchList = newTouches == null ? new Touch[0] : (Touch[])newTouches.Clone();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);
        public static bool GetKey(string name) => held.Contains(KeyFromName(name));
        public static bool GetKeyDown(string name) => pressed.Contains(KeyFromName(name));
        public static bool GetKeyUp(string name) => released.Contains(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// A button name that was never set gives false here, while Unity throws an
        /// ArgumentException for a button that is not set up.
        /// </summary>
        public static bool GetButton(string name) => buttonsHeld.Contains(name);
        public static bool GetButtonDown(string name) => buttonsPressed.Contains(name);
        public static bool GetButtonUp(string name) => buttonsReleased.Contains(name);
        /// <summary>
        /// An axis name that was never set gives 0 here, while Unity throws an ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Length) throw new ArgumentException("Index out of bounds.");
            return touchList[index];
        }

        static void Change<T>(HashSet<T> down, HashSet<T> pressedSet, HashSet<T> releasedSet, T item, bool isDown)
        {
            if (isDown && down.Add(item)) pressedSet.Add(item);
            else if (!isDown && down.Remove(item)) releasedSet.Add(item);
        }

        // Unity key names: "a", "1", "space", "left shift", "[1]", "enter", "up", "f1", "mouse 0".
        static KeyCode KeyFromName(string name)
        {
            string n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
                case "esc": return KeyCode.Escape;
            }
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int b)) return KeyCode.Mouse0 + b;
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // After each frame: the typed characters and the "Down"/"Up" edges expire, finished touches go away, the rest become stationary.
        static void EndFrame()
        {
            typed = "";
            pressed.Clear();
            released.Clear();
            buttonsPressed.Clear();
            buttonsReleased.Clear();
            var kept = new List<Touch>();
            foreach (Touch t in touchList)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                Touch next = t;
                next.phase = TouchPhase.Stationary;
                next.deltaPosition = new Vector2(0f, 0f);
                kept.Add(next);
            }
            touchList = kept.ToArray();
        }
    }
}
