/*
 * Announces a received gift. SetGift fills the sender text and the icon, and the OK button
 * refreshes the resource listeners before closing.
 */
using UnityEngine;

public class ReceivedGiftPopup : IngamePopup
{
    public UILabel Header;
    public UILabel Descr;
    public UISprite GiftIcon;
    public UIButton okButton;

    internal void SetGift(GiftResponse giftResponse)
    {
        Header.text = Localization.Localize("GiftReceived");
        if (giftResponse != null)
        {
            Descr.text = string.Format(Localization.Localize("GiftReceivedDescr"), giftResponse.sender);
            // LIFE uses the sprite "life"; every other gift type uses its enum name as the sprite
            // name.
            GiftIcon.spriteName = giftResponse.type == GiftType.LIFE ? "life" : giftResponse.type.ToString();
        }
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go)
        {
            GuiBase.UpdateResourceListeners();
            Close();
        };
        onEscButton = okButton.gameObject;
    }
}
