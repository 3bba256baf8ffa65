/*
 * Shows the localized "PaymentError" text on awake; its OK button, also the Esc button, closes the
 * popup.
 */
using UnityEngine;

public class PaymentErrorPopup : IngamePopup
{
    public UILabel Descr;
    public UIButton okButton;

    protected override void ManualAwake()
    {
        Descr.text = Localization.Localize("PaymentError");
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = okButton.gameObject;
    }
}
