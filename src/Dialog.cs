/*
 * Base behaviour for modal dialogs. Enter and the back action turn into a Result, and closing
 * removes the dialog from the shared list in Dialogs.singleton. OnCreate must run first to set
 * Active and register the dialog. Result stays null while the dialog is open.
 */
using System;
using UnityEngine;

// classes: DialogConfig, Dialogs, Utils
public abstract class Dialog : MonoBehaviour
{
    internal Action onDestroy;
    public DialogConfig config;
    public DialogButton? Result;
    protected bool Active;

    protected void Update()
    {
        if (config.DefaultAccept != DialogButton.None)
        {
            if (Utils.GetKeyDown(KeyCode.Return)
                || Utils.GetKeyDown(KeyCode.KeypadEnter))
            {
                Result = config.DefaultAccept;
            }
        }
        if (Utils.Back())
        {
            this.Cancel();
        }
    }
    public virtual void Cancel()
    {
        Result = config.DefaultCancel;
        if (config.Session != null)
        {
            Dialogs.singleton.ClosedSessions.Add(config.Session);
            config.WasSkipped = true;
        }
    }

    protected abstract void OnClose();

    internal bool destroy = true;

    public void OnCreate()
    {
        Active = true;
        // True when Buttons is zero or a single flag: 4 & 3 == 0, but 6 & 5 == 4, so only
        // one-button dialogs use that button as both accept and cancel.
        if ((config.Buttons & (config.Buttons - 1)) == 0)
        {
            // MessageBox(x) -> MessageBox(x, x)
            config.DefaultAccept = config.Buttons;
            config.DefaultCancel = config.Buttons;
        }
        Dialogs.singleton.dialogs.Add(this);
    }

    public void Close()
    {
        if (!Result.HasValue)
        {
            Result = DialogButton.Close;
        }
        // Active makes the close work run once, in this order: list removal, optional Destroy,
        // then the onDestroy callback.
        if (Active)
        {
            Active = false;
            OnClose();
            Dialogs.singleton.dialogs.Remove(this);
            if (destroy)
            {
                Destroy(gameObject);
            }
            if (onDestroy != null)
            {
                onDestroy();
            }
        }
    }
}
