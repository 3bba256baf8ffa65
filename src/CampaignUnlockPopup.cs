/*
 * Popup telling the player how to unlock a campaign: with rubies, with a VIP purchase, or by
 * inviting friends. SetCampaign picks the campaign artwork and fills the ruby, friends and VIP
 * texts from the integration service. The ruby and friend requirements shown always come from the
 * nature campaign's config. ManualStart wires the three buttons, and each one closes the popup
 * after it acts. After the payment window, UpdateRubiesAndFriends refreshes the ruby and friends
 * texts, or closes the popup if the campaign is now available.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignUnlockPopup : IngamePopup
{
	public UILabel PopupName;

	public UILabel PopupDescr;

	public UIButton RubyButton;

	public UIButton VipButton;

	public UIButton InviteFriendsButton;

	public UILabel vipButtonLabel;

	public Texture2D natureIcon;

	public Texture2D humanIcon;

	public Texture2D invadersIcon;

	public UITexture campaignIcon;

	public UITexture campaignPanel;

	public UILabel rubyPanelName;

	public UILabel rubyPanelDescr;

	public UILabel friendsPanelName;

	public UILabel friendsPanelDescr;

	public Texture2D naturePanel;

	public Texture2D humanPanel;

	public Texture2D invadersPanel;

	private Campaign currentCampaign;

	internal Dictionary<Campaign, Texture2D> campaignIcons = new Dictionary<Campaign, Texture2D>();

	internal Dictionary<Campaign, Texture2D> campaignPanels = new Dictionary<Campaign, Texture2D>();

	private void UpdateRubiesAndFriends()
	{
		// Once the campaign is available, there is nothing left to unlock, so the popup closes
		// instead of refreshing.
		if (!Session.sessionPlayer.IsCampaignAvailable(this.currentCampaign))
		{
			this.rubyPanelName.text = string.Format(Localization.Localize("rubyPanelName"), Session.IntegrationService.Get(WealthType.RUBIES), CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededRuby);
			this.rubyPanelDescr.text = string.Format(Localization.Localize("rubyPanelDescr"), CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededRuby);
			this.friendsPanelName.text = string.Format(Localization.Localize("friendsPanelName"), Session.IntegrationService.GetFriends().Count, CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededFriends);
			this.friendsPanelDescr.text = string.Format(Localization.Localize("friendsPanelDescr"), CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededFriends);
		}
		else
		{
			this.Close();
		}
	}

	/// <summary>
	/// Dictionary.Add throws on duplicate keys, so SetCampaign can run only once per popup
	/// instance. Only the human, nature and aliens campaigns have textures, so any other campaign
	/// makes the indexers below throw.
	/// </summary>
	internal void SetCampaign(Campaign campaign)
	{
		this.currentCampaign = campaign;
		this.campaignIcons.Add(Campaign.HumanCampaign, this.humanIcon);
		this.campaignIcons.Add(Campaign.NatureCampaign, this.natureIcon);
		this.campaignIcons.Add(Campaign.AliensCampaign, this.invadersIcon);
		this.campaignPanels.Add(Campaign.HumanCampaign, this.humanPanel);
		this.campaignPanels.Add(Campaign.NatureCampaign, this.naturePanel);
		this.campaignPanels.Add(Campaign.AliensCampaign, this.invadersPanel);
		this.campaignIcon.mainTexture = this.campaignIcons[campaign];
		this.campaignPanel.mainTexture = this.campaignPanels[campaign];
		// Without an integration service, only the artwork is set and the texts keep their prefab
		// values.
		if (!Session.IntegrationServiceExists())
		{
			return;
		}
		this.rubyPanelName.text = string.Format(Localization.Localize("rubyPanelName"), Session.IntegrationService.Get(WealthType.RUBIES), CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededRuby);
		this.rubyPanelDescr.text = string.Format(Localization.Localize("rubyPanelDescr"), CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededRuby);
		this.friendsPanelName.text = string.Format(Localization.Localize("friendsPanelName"), Session.IntegrationService.GetFriends().Count, CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededFriends);
		this.friendsPanelDescr.text = string.Format(Localization.Localize("friendsPanelDescr"), CampaignSetup.Campaigns[Campaign.NatureCampaign].NeededFriends);
		this.vipButtonLabel.text = string.Format(Localization.Localize("BuyVipForRuby"), Session.IntegrationService.GetItemPrice(ItemType.premium_account));
		// Only one of the two unlock routes is shown: inviting friends when the service supports
		// friends, otherwise buying rubies.
		if (Session.IntegrationService.IsFriendsSupported())
		{
			NGUITools.SetActive(this.InviteFriendsButton.gameObject, true);
			NGUITools.SetActive(this.RubyButton.gameObject, false);
		}
		else
		{
			NGUITools.SetActive(this.InviteFriendsButton.gameObject, false);
			NGUITools.SetActive(this.RubyButton.gameObject, true);
		}
	}

	protected override void ManualStart()
	{
		UIEventListener.Get(this.InviteFriendsButton.gameObject).onClick = delegate(GameObject a)
		{
			Session.IntegrationService.InviteFriends();
			this.Close();
		};
		UIEventListener.Get(this.RubyButton.gameObject).onClick = delegate(GameObject a)
		{
			// The payment window gets UpdateRubiesAndFriends as its callback, so the texts can
			// refresh after a purchase.
			GuiBase.OpenPaymentWindow(new System.Action(this.UpdateRubiesAndFriends));
			this.Close();
		};
		UIEventListener.Get(this.VipButton.gameObject).onClick = delegate(GameObject a)
		{
			Session.IntegrationService.PaymentService.Purchase(ItemType.premium_account);
			this.Close();
		};
	}
}
