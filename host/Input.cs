// The player's inputs beyond a plain click: key chords (LeftControl+LeftShift+LeftAlt+F2), typing, the engine's mouse
// messages on a clicked collider, and the OnGUI controls (buttons, grid entries, toggles, text fields) that a click reaches.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Ui
{
    // Something a click reaches: its name, its text and what is seen around it (computed only when asked), and the click.
    sealed class Target
    {
        readonly Lazy<string> label, looks;
        public readonly string Name;
        public readonly Action Click;
        public Target(string name, Func<string> label, Func<string> looks, Action click)
        {
            Name = name;
            this.label = new Lazy<string>(label);
            this.looks = new Lazy<string>(looks);
            Click = click;
        }
        public string Label => label.Value;
        public string Looks => looks.Value;
    }

    // "LeftControl+LeftShift+LeftAlt+F2": the keys pressed together.
    public static KeyCode[] Keys(string chord) =>
        chord.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();

    // Holds keys down together for some frames, then lets them go.
    public static void Hold(KeyCode[] keys, int frames)
    {
        Console.WriteLine("[host] key " + string.Join("+", keys) + (frames > 1 ? " held for " + frames + " frames" : ""));
        foreach (var key in keys) Input.SetKey(key, true);
        PlayerLoop.RunFrames(frames);
        foreach (var key in keys) Input.SetKey(key, false);
        PlayerLoop.RunFrames(1);
    }

    // Types text in one frame: Input.inputString holds it, NGUI's selected object gets it as OnInput, the focused OnGUI text
    // field takes it. A Return is a separate --key Return.
    public static void Type(string text)
    {
        Console.WriteLine("[host] type \"" + text.Replace("\b", "\\b").Replace("\n", "\\n") + "\"");
        Input.Type(text);
        PlayerLoop.RunFrames(1);
    }

    // A click on an object: the engine's mouse messages on its collider around NGUI's press, release and click.
    static void ClickObject(GameObject go)
    {
        bool collider = go.GetComponent<Collider>() != null && go.GetComponent<Collider>().enabled;
        if (collider) go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        UICamera.Click(go);
        if (collider && go.activeInHierarchy)
        {
            go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
        }
    }

    // The OnGUI controls of the last frame, as --list shows them.
    public static IEnumerable<string> GuiControls() =>
        from c in GUI.Controls
        select c.kind + " \"" + (c.kind == "grid" ? string.Join("|", c.entries) : c.text) + "\""
            + (c.kind == "grid" ? " selected \"" + c.text + "\"" : c.kind == "toggle" ? (c.active ? " on" : " off") : c.kind == "text field" && c.active ? " focused" : "")
            + (c.kind != "label" && c.row.Count > 0 ? " in \"" + string.Join(" ", c.row) + "\"" : "") + (c.enabled ? "" : " disabled");

    // Each enabled control (each entry of a grid) by its text; a text field by the labels of its row, its value as its text.
    static IEnumerable<Target> GuiTargets() =>
        from c in GUI.Controls
        where c.kind != "label" && c.enabled
        from entry in c.kind == "grid" ? Enumerable.Range(0, c.entries.Length) : new[] { -1 }
        let row = string.Join(" ", c.row)
        let name = entry >= 0 ? c.entries[entry] : c.kind == "text field" ? row : c.text
        select new Target(name, () => entry >= 0 ? name : c.text, () => c.kind + " " + row, () => GUI.Press(c, entry));
}

public static partial class Scenes
{
    // A menu scene's parts: its Multiplayer menu switched off until the game enables it (MainMenu.MultiplayerMenu, the
    // friend list's duel), and the main menu's audio source (its OnGUI buttons click with audio.PlayOneShot).
    static void MenuParts(GameObject root)
    {
        foreach (var multiplayer in root.GetComponents<Multiplayer>()) multiplayer.enabled = false;
        if (root.GetComponent<MainMenu>() != null && root.GetComponent<AudioSource>() == null) root.AddComponent<AudioSource>();
    }
}
