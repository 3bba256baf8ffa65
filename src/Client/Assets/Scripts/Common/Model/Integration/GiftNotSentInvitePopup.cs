/*
 * Clicking the invite button asks the integration service to invite friends, then calls Close.
 */
using UnityEngine;

public class GiftNotSentInvitePopup : IngamePopup
{
    public UIButton inviteButton;

    protected override void ManualStart()
    {
        UIEventListener.Get(inviteButton.gameObject).onClick = delegate
        {
            Session.IntegrationService.InviteFriends();
            Close();
        };
    }
}
