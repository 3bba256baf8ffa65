/*
 * Fills a confirmation popup's header and confirm-button text through Init and wires its confirm
 * and cancel buttons.
 */
using System;
using UnityEngine;

public class ConfirmPopup : IngamePopup
{
    public UILabel Header;
    public UILabel ButtonLabel;
    public UIButton confirmButton;
    public UIButton cancelButton;

    internal void Init(string headerText, string buttonText, Action confirmAction)
    {
        Header.text = headerText;
        ButtonLabel.text = buttonText;
        UIEventListener.Get(confirmButton.gameObject).onClick = delegate(GameObject go)
        {
            // The action is stored as onClose just before Close, so it is tied to the confirm
            // press.
            onClose = confirmAction;
            Close();
        };
        UIEventListener.Get(cancelButton.gameObject).onClick = delegate(GameObject go)
        {
            // Clears onClose, so a cancel does not hand the confirm action to Close.
            onClose = null;
            Close();
        };
        onEscButton = cancelButton.gameObject;
    }
}
