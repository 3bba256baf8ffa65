/*
 * A popup shown while a duel request to a friend is pending. It shows the friend's photo and name,
 * and its cancel button sends a duel cancel request and closes.
 */
using System;
using UnityEngine;

public class WaitingDuelPopup : IngamePopup {

	public UISprite Loading;

	public UITexture PhotoTexture;
	public UILabel FriendNameLabel;
	public UIButton CancelDuelButton;

	FriendInfo friendInfo;

	protected override void ManualStart() {
		UIEventListener.Get(CancelDuelButton.gameObject).onClick = delegate(GameObject go) {
			Debug.Log("Cancel!?");

			Session.IntegrationService.DuelCancelRequest();
			Close();
		};
	}

	public void SetFriendInfo(FriendInfo newFriendInfo) {
		friendInfo = newFriendInfo;

		// Asks the friend info to load its photo into PhotoTexture at 100 by 100, passing the
		// loading sprite's object along.
		friendInfo.GetPhoto(Loading.gameObject, PhotoTexture, MonsterKind.None, 100, 100);

		// Puts the first and last name on two lines. Trim drops the leftover line break when one
		// of them is empty, so "Ann" plus "" becomes "Ann".
		FriendNameLabel.text = (friendInfo.name + "\n" + friendInfo.lastName).Trim();
	}

	/// <summary>
	/// Looks up the friend by uid through the integration service and then shows them as in
	/// SetFriendInfo.
	/// </summary>
	public void SetFriendUid(string uid) {
		FriendInfo info = Session.IntegrationService.GetFriendInfo(uid);
		SetFriendInfo(info);

    }
}
