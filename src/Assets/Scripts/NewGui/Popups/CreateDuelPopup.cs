/*
 * Shows a duel notice for a friend. SetFriendInfo stores the friend and fills the labels;
 * StartDuel, called separately, creates the duel for the stored uid.
 */
using UnityEngine;

public class CreateDuelPopup : IngamePopup
{
    public UILabel Header;
    public UILabel FriendName;
    public UIButton okButton;

    private FriendInfo friendInfo;

    internal void SetFriendInfo(FriendInfo info)
    {
        friendInfo = info;
        FriendName.text = info != null ? (info.name + " " + info.lastName).Trim() : string.Empty;
        Header.text = Localization.Localize("DuelCreated");
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = okButton.gameObject;
    }

    internal void StartDuel()
    {
        // Does nothing before SetFriendInfo has given a friend, or when no integration service
        // exists.
        if (friendInfo != null && Session.IntegrationServiceExists())
        {
            Session.IntegrationService.CreateDuel(friendInfo.uid);
        }
    }
}
