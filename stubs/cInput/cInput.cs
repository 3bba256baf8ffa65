// Stand-in for the cInput/cGUI key-binding asset: named actions bound to KeyCodes (with optional modifier keys), answered through UnityEngine.Input, rebindable from a plain menu.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
    internal sealed class Binding
    {
        public readonly KeyCode[] keys = new KeyCode[2];
        public readonly KeyCode[] modifiers = new KeyCode[2];
    }

    private const string PrefsPrefix = "cInput.";
    internal static readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
    internal static readonly List<string> actions = new List<string>();
    private static readonly List<KeyCode> modifierKeys = new List<KeyCode>();
    private static readonly HashSet<string> reportedUnknown = new HashSet<string>();
    private static GameObject driver;

    // Set while the menu waits for the key to bind to (action, slot 0 = primary or 1 = secondary).
    internal static string scanAction;
    internal static int scanSlot;
    internal static bool scanning => scanAction != null;

    public static void Init()
    {
        if (driver != null) return;
        driver = new GameObject("cInput");
        driver.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(driver);
        driver.AddComponent<cInputDriver>();
    }

    public static void SetKey(string action, string primary) => SetKey(action, primary, "None", "None", "None");

    public static void SetKey(string action, string primary, string secondary) => SetKey(action, primary, secondary, "None", "None");

    // Defaults from the game; a binding the player changed in the menu (kept in PlayerPrefs) wins over them.
    public static void SetKey(string action, string primary, string secondary, string primaryModifier, string secondaryModifier)
    {
        if (!bindings.TryGetValue(action, out Binding b))
        {
            b = new Binding();
            bindings[action] = b;
            actions.Add(action);
        }
        string[] names = { primary, secondary, primaryModifier, secondaryModifier };
        string saved = PlayerPrefs.GetString(PrefsPrefix + action, "");
        if (saved.Split('|').Length == 4) names = saved.Split('|');
        b.keys[0] = Parse(names[0]);
        b.keys[1] = Parse(names[1]);
        b.modifiers[0] = Parse(names[2]);
        b.modifiers[1] = Parse(names[3]);
    }

    public static void AddModifier(KeyCode key)
    {
        if (!modifierKeys.Contains(key)) modifierKeys.Add(key);
    }

    public static bool GetKey(string action) => Fires(action, Input.GetKey);

    public static bool GetKeyDown(string action) => Fires(action, Input.GetKeyDown);

    public static bool GetKeyUp(string action) => Fires(action, Input.GetKeyUp);

    // The primary input's name, e.g. "Alpha1" or "Joystick1Button6 + Joystick1Button0".
    public static string GetText(string action)
    {
        Binding b = Find(action);
        return b == null ? string.Empty : Text(b, 0);
    }

    internal static string Text(Binding b, int slot)
    {
        if (b.keys[slot] == KeyCode.None) return "None";
        return b.modifiers[slot] == KeyCode.None ? b.keys[slot].ToString() : b.modifiers[slot] + " + " + b.keys[slot];
    }

    // A binding with a modifier needs it held; one without fires only while no registered modifier is held.
    private static bool Fires(string action, Func<KeyCode, bool> test)
    {
        Binding b = Find(action);
        if (b == null || scanning) return false;
        for (int slot = 0; slot < 2; slot++)
        {
            KeyCode key = b.keys[slot], modifier = b.modifiers[slot];
            if (key == KeyCode.None || !test(key)) continue;
            if (modifier != KeyCode.None ? Input.GetKey(modifier) : !AnyModifierHeld(key)) return true;
        }
        return false;
    }

    private static bool AnyModifierHeld(KeyCode except)
    {
        foreach (KeyCode m in modifierKeys)
            if (m != except && Input.GetKey(m)) return true;
        return false;
    }

    private static Binding Find(string action)
    {
        if (action != null && bindings.TryGetValue(action, out Binding b)) return b;
        if (reportedUnknown.Add(action ?? "")) Debug.LogWarning("cInput: no input named '" + action + "' has been set");
        return null;
    }

    private static KeyCode Parse(string name)
    {
        if (string.IsNullOrEmpty(name)) return KeyCode.None;
        if (Enum.TryParse(name.Trim(), true, out KeyCode key)) return key;
        Debug.LogError("cInput: '" + name + "' is not a key name");
        return KeyCode.None;
    }

    // Called each frame by the hidden driver: binds the first key pressed while scanning (Escape cancels), or closes the menu on Escape.
    internal static void Tick()
    {
        if (!scanning)
        {
            if (cGUI.showingInputGUI && Input.GetKeyDown(KeyCode.Escape)) cGUI.showingInputGUI = false;
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape)) { scanAction = null; return; }
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            if (key == KeyCode.None || modifierKeys.Contains(key) || !Input.GetKeyDown(key)) continue;
            KeyCode held = KeyCode.None;
            foreach (KeyCode m in modifierKeys)
                if (Input.GetKey(m)) { held = m; break; }
            Binding b = bindings[scanAction];
            b.keys[scanSlot] = key;
            b.modifiers[scanSlot] = held;
            PlayerPrefs.SetString(PrefsPrefix + scanAction, b.keys[0] + "|" + b.keys[1] + "|" + b.modifiers[0] + "|" + b.modifiers[1]);
            PlayerPrefs.Save();
            scanAction = null;
            return;
        }
    }
}

public static class cGUI
{
    public static GUISkin cSkin;
    public static bool showingInputGUI;

    // Shows or hides the menu, which the hidden driver draws (made again if a new world has lost it, as cInput inits on use).
    public static void ToggleGUI()
    {
        cInput.Init();
        showingInputGUI = !showingInputGUI;
        if (!showingInputGUI) cInput.scanAction = null;
    }

    // The plain binding menu: one row per action, a button per slot to rebind it, and a Close button.
    internal static void Draw()
    {
        if (!showingInputGUI) return;
        if (cSkin != null) GUI.skin = cSkin;
        GUILayout.BeginVertical();
        foreach (string action in cInput.actions)
        {
            cInput.Binding b = cInput.bindings[action];
            GUILayout.BeginHorizontal();
            GUILayout.Label(action);
            for (int slot = 0; slot < 2; slot++)
            {
                bool waiting = cInput.scanAction == action && cInput.scanSlot == slot;
                if (GUILayout.Button(waiting ? "..." : cInput.Text(b, slot)) && !cInput.scanning)
                {
                    cInput.scanAction = action;
                    cInput.scanSlot = slot;
                }
            }
            GUILayout.EndHorizontal();
        }
        if (GUILayout.Button("Close")) ToggleGUI();
        GUILayout.EndVertical();
    }
}

internal sealed class cInputDriver : MonoBehaviour
{
    private void Update() => cInput.Tick();

    private void OnGUI() => cGUI.Draw();
}
