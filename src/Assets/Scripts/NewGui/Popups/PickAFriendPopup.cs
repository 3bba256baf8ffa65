/*
 * Shows the localized "PickAFriend" text on awake; its OK button, also the Esc button, closes the
 * popup.
 */
using UnityEngine;

public class PickAFriendPopup : IngamePopup
{
    public UILabel Descr;
    public UIButton okButton;

    protected override void ManualAwake()
    {
        Descr.text = Localization.Localize("PickAFriend");
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = okButton.gameObject;
    }
}
