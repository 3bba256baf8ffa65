/*
 * Compact friend tile showing a photo, name, online marker, rating and a lives or gift indicator.
 * SetFriendInfo fills in the basics and hides rating and lives until GetAdditionalData calls back
 * into UpdateAdditionalData. Passing null substitutes a placeholder named after the localized
 * fallback monster kind.
 */
using System;
using UnityEngine;

public class FriendSmallButton : MonoBehaviour
{
	private FriendInfo friendInfo;
	public UILabel RatingLabel;
	public UILabel LivesLabel;
	public GameObject RatingPanel;
	public GameObject onlineObject;
	public UILabel FriendFullNameLabel;
	public UISprite Loading;
	public UITexture PhotoTexture;

	internal void SetFriendInfo(FriendInfo newFriendInfo, MonsterKind fallBackFace = MonsterKind.None)
	{
		if (newFriendInfo != null)
		{
			this.friendInfo = newFriendInfo as FriendInfo;
			this.friendInfo.GetPhoto(this.Loading.gameObject, this.PhotoTexture, fallBackFace);
			if (this.onlineObject != null)
			{
				NGUITools.SetActive(this.onlineObject, newFriendInfo.online);
			}
			this.FriendFullNameLabel.text = (this.friendInfo.name + "\n" + this.friendInfo.lastName).Trim();
			NGUITools.SetActive(this.RatingPanel, false);
			NGUITools.SetActive(this.LivesLabel.gameObject, false);

			this.friendInfo.GetAdditionalData(this.UpdateAdditionalData);
		}
		else
		{
			SetFriendInfo(fallBackFace);
		}
	}

	/// <summary>
	/// The placeholder is never null, so this re-enters the first overload exactly once.
	/// </summary>
	internal void SetFriendInfo(MonsterKind fallBackFace = MonsterKind.None)
	{
		FriendInfo info = new FriendInfo()
		{
			name = Localization.Localize(fallBackFace.ToString()),
			lastName = string.Empty,
			photo = string.Empty,
			uid = string.Empty
		};

		SetFriendInfo(info, fallBackFace);
	}

    /// <summary>
    /// The rating panel appears only for a rating above 0; a null response leaves it hidden.
    /// </summary>
    void UpdateAdditionalData(FriendInfoResponse friendInfoResponse)
	{
		if (friendInfoResponse != null)
		{
			if (friendInfoResponse.rating > 0)
			{
				NGUITools.SetActive(this.RatingPanel, true);
				RatingLabel.text = friendInfoResponse.rating.ToString();
				RatingLabel.GetComponent<LabelSizeListener>().SetSize();
			}
			else
			{
				NGUITools.SetActive(this.RatingPanel, false);
			}

			if (this.onlineObject != null)
			{
				NGUITools.SetActive(this.onlineObject, friendInfoResponse.online);
			}

			// Reference comparison with the logged-in player's info. For other players the label
			// shows a gift tag only when they are below max lives and gifts can be sent now; for
			// the player it shows VIP or their current lives.
			if (!object.ReferenceEquals(Session.IntegrationService.GetMyInfo(), this.friendInfo))
			{
				if (friendInfoResponse.livesAmount < RubySetup.MaxLives && Session.IntegrationService.LoginData.CanGiftsBeSentNow)
				{
					this.LivesLabel.text = "[gift]";
					NGUITools.SetActive(this.LivesLabel.gameObject, true);
				}
				else
				{
					this.LivesLabel.text = string.Empty;
				}
			}
			else
			{
				if (Session.IntegrationService.IsPremiumAccount())
				{
					this.LivesLabel.text = "[vip]";
				}
				else
				{
					this.LivesLabel.text = "[life] " + Session.IntegrationService.Get(WealthType.LIVES);
				}
				NGUITools.SetActive(this.LivesLabel.gameObject, true);
			}
		}
		else
		{
			NGUITools.SetActive(this.RatingPanel, false);
		}
	}
}
