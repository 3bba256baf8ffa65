/*
 * Shows the localized "PopupBlocked" text and marks itself persistent on awake; the OK button,
 * also the Esc button, closes it.
 */
using UnityEngine;

public class PopupBlockedPopup : IngamePopup
{
    public UILabel Descr;
    public UIButton okButton;

    protected override void ManualAwake()
    {
        persistent = true;
        Descr.text = Localization.Localize("PopupBlocked");
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = okButton.gameObject;
    }
}
