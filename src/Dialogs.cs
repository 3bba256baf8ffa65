/*
 * Keeps a scene-wide registry of open dialogs, reached through the static singleton set in Awake.
 * Show runs a coroutine that waits each frame for the dialog's Result and then closes it.
 * MakeSimple builds a cloud dialog or a cinematic dialog, depending on whether cinematic mode is
 * on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// classes: DialogCloud, DialogCloudCinematic, SimpleDialog, The
public class Dialogs : MonoBehaviour
{
    public static Dialogs singleton
    {
        get;
        private set;
    }

    public SimpleDialog simpleDialog;
    internal List<Dialog> dialogs = new List<Dialog>();
    internal HashSet<string> ClosedSessions = new HashSet<string>();
    public bool Showed;


    void Awake()
    {
        singleton = this;
    }

    protected IEnumerator ShowCoroutine(Dialog dialog)
    {
        singleton.Showed = true;
        while (!dialog.Result.HasValue)
        {
            yield return null;
        }
        dialog.Close();
        singleton.Showed = false;
    }

    public YieldInstruction Show(Dialog dialog)
    {
        return StartCoroutine(ShowCoroutine(dialog));
    }    

    public bool IsAny()
    {
        return singleton.Showed;
    }

    public static SimpleDialog MakeSimple(DialogConfig config)
    {
        if (!The.gameLogic.gui.cinematic.cinematicEnabled)
        {
            var dialogCloud = Instantiate(Resources.Load("DialogCloud/DialogCloud", typeof(Transform))) as Transform;
            var dialog = dialogCloud.GetComponent<DialogCloud>();
            return dialog.Configure(config);
        }
        else
        {
            DialogCloudCinematic dialogCloudPanel = The.gameLogic.gui.cinematic.GetDialogPanel();
            return dialogCloudPanel.Configure(config);
        }
    }

    public static void SkipCurrentSession()
    {
        // Cancel only sets Result and records sessions, so the list is not changed during the
        // loop. Closing happens when a Show coroutine sees the Result.
        foreach (var dialog in singleton.dialogs)
        {
            dialog.Cancel();
        }
    }
}
