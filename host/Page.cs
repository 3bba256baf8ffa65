// The web page's part, as a web player's page plays it: the page URL's uid= and data= (Application.srcValue, which
// AbstractWebPlatform.ParseParams reads) come from the game arguments, and the page's JavaScript (a partner's callback,
// SyncFriends, GameStolen ...) calls SendMessage on a game object: --send OBJECT METHOD VALUE. Nothing here answers the
// game's Application.ExternalEval/ExternalCall; they stay printed.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Page
{
    public static void SetSource(string[] args)
    {
        var query = args.Where(a => a.StartsWith("uid=", StringComparison.Ordinal) || a.StartsWith("data=", StringComparison.Ordinal)).ToArray();
        if (query.Length > 0) Application.srcValue = "SteamDefense.unity3d?" + string.Join("&", query);
    }

    public static void Send(string target, string method, string value)
    {
        var go = GameObject.Find(target);
        if (go == null) { Console.WriteLine("[host] no object " + target + " for the page's " + method); return; }
        Console.WriteLine("[host] page sends " + target + " " + method + " " + value);
        go.SendMessage(method, value);
        PlayerLoop.RunFrames(1);
    }
}

public static partial class Ui
{
    // --until TEXT N: runs frames until a clickable object or text list that --list shows holds TEXT, or its text if TEXT
    // is a localization key (at most N frames), each frame taking its
    // time (Pace), so that two hosts against one server stand-in keep step while one waits for the other. What came is printed,
    // and one frame more runs, in which it starts (Unity starts it before the next frame's input reaches it).
    public static bool Until(string text, int frames)
    {
        pacing = true;
        try
        {
            for (int i = 0; i < frames; i++)
            {
                var shown = Shown(text);
                var pattern = shown == null ? null : new Regex(string.Join(".*", Regex.Split(shown, @"\{\d+[^}]*\}").Select(Regex.Escape)), RegexOptions.IgnoreCase);
                var seen = Clickables().Concat(TextLists()).FirstOrDefault(c => c.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || pattern != null && pattern.IsMatch(c));
                if (seen != null) { Console.WriteLine("[host] until " + text + ": " + seen); PlayerLoop.RunFrames(1); return true; }
                PlayerLoop.RunFrames(1);
                TakeTime();
            }
        }
        finally { pacing = false; }
        Console.WriteLine("[host] no " + text + " after " + frames + " frames");
        return false;
    }

    // The text of a localization key in the game's language (a template's {0} ... stand for anything), or null.
    static string Shown(string key)
    {
        if (UnityEngine.Object.FindObjectOfType(typeof(Localization)) == null) return null; // asking would make NGUI's plain one
        string text = Localization.Localize(key);
        return text == key ? null : text;
    }

    // A frame of --until, and every frame while the game is connected to another (Network), takes its time (a fixed
    // step), so that two games keep step.
    static bool pacing;
    static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    static double due;
    public static void Pace()
    {
        if (!pacing && Network.peerType != NetworkPeerType.Disconnected) TakeTime();
    }
    static void TakeTime()
    {
        double now = clock.Elapsed.TotalSeconds;
        if (now < due) System.Threading.Thread.Sleep((int)((due - now) * 1000));
        due = Math.Max(now, due) + Time.fixedDeltaTime;
    }
}
