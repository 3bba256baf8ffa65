/*
 * Popup for sending a life gift to one friend. SetFriendInfo stores the friend, starts loading the
 * photo and shows the name, and the send button builds a friend list and calls SendGifts.
 * SendGifts sends the request only when the login data allows gifts now and picks the confirmation
 * popup by list size; otherwise it shows GiftSentPopup without sending.
 */
using UnityEngine;
using System.Collections.Generic;

public class SendGiftPopup : IngamePopup {

    public UISprite Loading;
    public UITexture PhotoTexture;
    public UILabel FriendNameLabel;
    public UIButton SendGiftButton;

    private FriendInfo friendInfo;
    private List<FriendInfo> checkedFriends;

    protected override void ManualStart() {
        UIEventListener.Get(SendGiftButton.gameObject).onClick = a =>
        {
            // The list is rebuilt on each click and holds only this popup's friend.
            checkedFriends = new List<FriendInfo>();
            checkedFriends.Add(friendInfo);
            SendGifts();
        };
    }

    private void SendGifts() {
        if (Session.IntegrationService.LoginData.CanGiftsBeSentNow) {
            if (checkedFriends.Count > 0) {
                if (checkedFriends.Count == 1) {
                    GuiBase.ShowDefaultIngamePopup(Close, typeof(GiftSentPopup));
                } else
                {
                    GuiBase.ShowDefaultIngamePopup(Close, typeof(MultipleGiftSentPopup));
                }
                Session.IntegrationService.GiveGiftRequest(checkedFriends, GiftType.LIFE);

            }
            else {
                GuiBase.ShowDefaultIngamePopup(Close, typeof(PickAFriendPopup));
            }
        } else {
            GuiBase.ShowDefaultIngamePopup(Close, typeof(GiftSentPopup));
        }
        
	}

	public void SetFriendInfo(FriendInfo newFriendInfo) {
        friendInfo = newFriendInfo;
        friendInfo.GetPhoto(Loading.gameObject, PhotoTexture);

        // First and last name are joined by a line break, and Trim drops that break when the last
        // name is empty.
        FriendNameLabel.text = (friendInfo.name + "\n" + friendInfo.lastName).Trim();
    }
}
