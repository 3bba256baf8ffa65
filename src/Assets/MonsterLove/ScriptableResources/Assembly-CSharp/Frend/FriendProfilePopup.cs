/*
 * Popup showing one friend's photo, name and a plain-text dump of their known data, with buttons
 * that open a duel or gift popup for that friend. ManualStart wires the buttons to read the
 * friendInfo stored by SetFriendInfo, so SetFriendInfo must run before they are clicked. The stats
 * text is written once immediately and again when the additional-data callback arrives.
 */
using System.Text;
using UnityEngine;

public class FriendProfilePopup : IngamePopup
{
	public UISprite Loading;
	public UITexture PhotoTexture;
	public UILabel FriendNameLabel;
	public UILabel StatsLabel;
	public UIButton SendGiftButton;
	public UIButton DuelButton;

	FriendInfo friendInfo;

	protected override void ManualStart()
	{ 
		UIEventListener.Get(this.DuelButton.gameObject).onClick = delegate
		{
			GuiBase.CreateDuelPopup(this.friendInfo);
		};

		UIEventListener.Get(this.SendGiftButton.gameObject).onClick = delegate
		{
			GuiBase.SendGiftPopup(null, this.friendInfo);
		};
	}

	public void SetFriendInfo(FriendInfo newFriendInfo)
	{
		friendInfo = newFriendInfo as FriendInfo;
		friendInfo.GetPhoto(this.Loading.gameObject, this.PhotoTexture);
		// Trim removes the trailing newline when the last name is empty.
		this.FriendNameLabel.text = (friendInfo.name + "\n" + friendInfo.lastName).Trim();
		SetText(null);

		friendInfo.GetAdditionalData(SetText);
	}

	/// <summary>
	/// Ignores its argument and reads friendInfo.friendInfoResponse instead, so the first call
	/// shows response fields only if friendInfo already holds one.
	/// </summary>
	void SetText(FriendInfoResponse obj)
	{
		StringBuilder sb = new StringBuilder(256);
		sb.AppendLine(friendInfo.name);
		sb.AppendLine(friendInfo.lastName);
		sb.AppendLine(friendInfo.uid);
		if (friendInfo.campaigns != null)
		{
			foreach (var item in friendInfo.campaigns)
			{
				sb.AppendLine(item.Key + "=>" + item.Value);
			}
		}
		FriendInfoResponse response = friendInfo.friendInfoResponse;
		if (response != null)
		{
			sb.AppendLine(response.livesAmount.ToString());
			sb.AppendLine(response.lastName);
			sb.AppendLine(response.name);
			sb.AppendLine(response.rating.ToString());
		}

		this.StatsLabel.text = sb.ToString();
	}
}
