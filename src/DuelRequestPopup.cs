/*
 * Shows an incoming duel request with the challenger's photo and name. Either answer goes through
 * the integration service and then closes the popup.
 */
using UnityEngine;

// classes: FriendInfo, IngamePopup, MonsterKind, Session, UILabel, UITexture
public class DuelRequestPopup : IngamePopup
{
    public UISprite Loading;
    public UITexture PhotoTexture;
    public UILabel FriendNameLabel;
    public UIButton AcceptDuelButton;
    public UIButton DeclineDuelButton;

    private FriendInfo friendInfo;


    protected override void ManualStart()
    {
        UIEventListener.Get(DeclineDuelButton.gameObject).onClick = a =>
        {
            Session.IntegrationService.DuelDenyRequest();
            Close();
        };
        UIEventListener.Get(AcceptDuelButton.gameObject).onClick = a =>
         {
             Session.IntegrationService.AcceptDuelRequest();
             Close();
         };
    }

    public void SetFriendInfo(FriendInfo newFriendInfo)
    {
        friendInfo = newFriendInfo;
        friendInfo.GetPhoto(Loading.gameObject, PhotoTexture, MonsterKind.None, 100, 100);
        // The name and last name go on two lines; Trim drops the line break when the last name is
        // empty.
        FriendNameLabel.text = (friendInfo.name + "\n" + friendInfo.lastName).Trim();
    }

    public void SetFriendUid(string uid)
    {
        // The uid is resolved through the integration service and then shown the way SetFriendInfo
        // shows it.
        FriendInfo friendInfo = Session.IntegrationService.GetFriendInfo(uid);
        SetFriendInfo(friendInfo);
    }
}
