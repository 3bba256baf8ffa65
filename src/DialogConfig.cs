/*
 * Holds the options for one dialog, set by four constructors. The two button constructors pause by
 * default; the speaker and icon-only constructors do not. Field initializers run first, so
 * constructors that skip DefaultCancel or ShutIfTap leave Close and true.
 */
using UnityEngine;

// classes: Monster
public class DialogConfig
{
    public DialogConfig(string text, DialogButton buttons = DialogButton.None,
        DialogButton defaultAccept = DialogButton.None, DialogButton defaultCancel = DialogButton.Close,
        float timeout = 10f, Texture2D icon = null, string session = null, bool pause = true)
    {
        Text = text;
        Buttons = buttons;
        DefaultAccept = defaultAccept;
        DefaultCancel = defaultCancel;
        Timeout = timeout;
        Icon = icon;
        Session = session;
        Pause = pause;
    }

    public DialogConfig(Monster speaker, string text, float timeout = 10f, Texture2D icon = null, string session = null, bool pause = false, bool shutIfTap = true)
    {
        Speaker = speaker;
        Text = text;
        Timeout = timeout;
        // An explicit icon wins. Otherwise the speaker's prefab face is used, or null when there
        // is no speaker. The test uses Unity object truthiness, so a destroyed texture counts as
        // missing.
        Icon = icon ? icon : (speaker != null ? speaker.InternalPrefabConfig.Face : null);
        Session = session;
        Pause = pause;
        ShutIfTap = shutIfTap;
    }
    public DialogConfig(Texture2D icon, string text, float timeout = 10, string session = null, bool pause = false)
    {
        Text = text;
        Timeout = timeout;
        Icon = icon;
        Session = session;
        Pause = pause;
    }
    public DialogConfig(Texture2D icon, string text, DialogButton buttons = DialogButton.None,
        DialogButton defaultAccept = DialogButton.None, DialogButton defaultCancel = DialogButton.Close,
        float timeout = 10, string session = null, bool pause = true)
    {
        Text = text;
        Buttons = buttons;
        DefaultAccept = defaultAccept;
        DefaultCancel = defaultCancel;
        Timeout = timeout;
        Icon = icon;
        Session = session;
        Pause = pause;
    }

    public bool Pause = true;

    public Monster Speaker;
    public string Text;
    public DialogButton DefaultCancel = DialogButton.Close;

    public DialogButton Buttons;
    public DialogButton DefaultAccept;
    public float Timeout;

    /// <summary>
    /// Cancelling a dialog with a non-null Session adds the Session to
    /// Dialogs.singleton.ClosedSessions and sets WasSkipped.
    /// </summary>
    public string Session;

    public Texture2D Icon;

    public bool WasSkipped;

    public bool ShutIfTap = true;
}
