/*
 * Runs the campaign selection screen. ManualAwake ties the three scene slots to campaigns. Each
 * public entry point then calls ShowCampaignsAndSetCallback with a different click action: create
 * a new profile, start singleplayer, or reset a campaign. That method reads the saved player to
 * show stars, completed marks and "coming soon" marks, and to decide which slots are enabled and
 * clickable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CampaignSelectionScreen : IngamePopup
{
	internal MainMenu mainMenu;

	public GameObject campaign1;

	public GameObject campaign2;

	public GameObject campaign3;

	private Dictionary<Campaign, GameObject> Campaigns;

	/// <summary>
	/// Texture regions, in normalized UV coordinates, that EnableCampaign applies to each slot.
	/// They split the top half of the texture into thirds, from left to right. The demo campaign
	/// uses the same region as the aliens campaign.
	/// </summary>
	private Dictionary<Campaign, Rect> CampaignsRect = new Dictionary<Campaign, Rect>
	{
        {
            Campaign.HumanCampaign,
            new Rect(0f, 0.5f, 0.333f, 0.5f)
        },
        {
            Campaign.NatureCampaign,
            new Rect(0.333f, 0.5f, 0.333f, 0.5f)
        },
        {
            Campaign.AliensCampaign,
            new Rect(0.667f, 0.5f, 0.333f, 0.5f)
        },
        {
            Campaign.DemoCampaign,
            new Rect(0.667f, 0.5f, 0.333f, 0.5f)
        }
	};

	protected override void ManualStart()
	{
		// Closing the screen goes back to the main menu state.
		this.onClose = new Action(this.GoToMain);
	}

	protected override void ManualAwake()
	{
		// The third slot holds the demo campaign when demo is allowed, and the aliens campaign
		// otherwise. Any lookups for the campaign not mapped here are skipped by the ContainsKey
		// guards below.
		if (GlobalSetup.AllowedCampaigns.Contains(Campaign.DemoCampaign))
		{
            this.Campaigns = new Dictionary<Campaign, GameObject>
			{
                {
                    Campaign.HumanCampaign,
                    this.campaign1
                },
                {
                    Campaign.NatureCampaign,
                    this.campaign2
                },
                {
                    Campaign.DemoCampaign,
                    this.campaign3
                }
			};
		}
		else
		{
            this.Campaigns = new Dictionary<Campaign, GameObject>
			{
                {
                    Campaign.HumanCampaign,
                    this.campaign1
                },
                {
                    Campaign.NatureCampaign,
                    this.campaign2
                },
                {
                    Campaign.AliensCampaign,
                    this.campaign3
                }
			};
		}
		using (Dictionary<Campaign, GameObject>.Enumerator enumerator = this.Campaigns.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Campaign, GameObject> current = enumerator.Current;
				// Each slot's caption uses the campaign enum name as its localization key.
				current.Value.transform.FindChild("Texture").FindChild("Label").GetComponent<UILocalize>().key = current.Key.ToString();
			}
		}
	}

	private void GoToMain()
	{
		if (this.mainMenu != null)
		{
			this.mainMenu.SetState(MainMenu.MainMenuState.Main);
		}
	}

	/// <summary>
	/// Builds a new campaign profile and makes it both the session save and the current player
	/// before setting it up. It then saves, so the new profile is stored before the upgrade screen
	/// or next level loads.
	/// </summary>
	private void CreateProfileWithCampaign(Campaign campaign)
	{
		JsonHelper.ClearHacking();
		Session.GameType = GameType.Campaign;
		SessionPlayer sessionPlayer = SessionPlayer.CreateDefaultSave(campaign);
		Session.Save = (Session.sessionPlayer = sessionPlayer);
		sessionPlayer.SetupForCampaign(campaign);
		sessionPlayer.DifficultyLevel = DifficultyLevel.Insane;
		sessionPlayer.ApplyGoldBonus();
		Session.SoftSave();
		sessionPlayer.LoadUpgradeScreenOrNextLevel();
	}

	private void SetCampaignButtonCallback(Campaign campaign, Action<Campaign> action)
	{
		if (this.Campaigns.ContainsKey(campaign))
		{
			// The lambda captures the campaign, so each slot passes its own campaign to the shared
			// action. Assigning onClick replaces any earlier handler.
			UIEventListener.Get(this.Campaigns[campaign]).onClick = delegate(GameObject a)
			{
				action(campaign);
			};
		}
	}

	private void SetCompletedCampaign(Campaign campaign)
	{
		if (this.Campaigns.ContainsKey(campaign))
		{
			Transform transform = this.Campaigns[campaign].transform.FindChild("Texture").FindChild("Completed");
			NGUITools.SetActive(transform.gameObject, true);
		}
	}

	private void SetComingSoon(Campaign campaign)
	{
		if (this.Campaigns.ContainsKey(campaign))
		{
			Transform transform = this.Campaigns[campaign].transform.FindChild("Texture").FindChild("ComingSoon");
			// Not every slot has a ComingSoon child, so a missing one is skipped.
			if (transform != null)
			{
				NGUITools.SetActive(transform.gameObject, true);
			}
		}
	}

	public void CreateProfileAndSelectCampaign()
	{
		this.ShowCampaignsAndSetCallback(new Action<Campaign>(this.CreateProfileWithCampaign));
	}

	public void StartSingleplayer()
	{
		this.ShowCampaignsAndSetCallback(new Action<Campaign>(Session.StartSingleplayerWithCampaign));
	}

	private void EnableCampaign(Campaign c1)
	{
		if (this.Campaigns.ContainsKey(c1))
		{
			this.Campaigns[c1].collider.enabled = true;
			NGUITools.SetActive(this.Campaigns[c1].transform.FindChild("Texture").FindChild("Button").gameObject, true);
			// Turning the image button off and on again re-runs its enable handling after the
			// collider and button child have been turned on.
			this.Campaigns[c1].transform.GetComponent<UIImageButton>().enabled = false;
			this.Campaigns[c1].transform.GetComponent<UIImageButton>().enabled = true;
			this.Campaigns[c1].transform.FindChild("Texture").GetComponent<UITexture>().uvRect = this.CampaignsRect[c1];
		}
	}

	public void ResetCampaign()
	{
		// Loads the save again when clicked. If there is no save, the click does nothing.
		this.ShowCampaignsAndSetCallback(delegate(Campaign newCampaign)
		{
			SessionPlayer sessionPlayer = Session.LoadSave();
			if (sessionPlayer != null)
			{
				Session.GameType = GameType.Campaign;
				sessionPlayer.ResetCampaign(newCampaign);
				sessionPlayer.ChangeCampaign(newCampaign);
				Session.SoftSave();
				Session.sessionPlayer = sessionPlayer;
				Session.sessionPlayer.LoadUpgradeScreenOrNextLevel();
			}
		});
	}

	private void ShowCampaignsAndSetCallback(Action<Campaign> callback)
	{
		// Without a save, no stars or completed marks are shown. Only campaigns unlocked by
		// default become clickable.
		SessionPlayer sessionPlayer = Session.LoadSave();
		if (sessionPlayer != null)
		{
			using (Dictionary<Campaign, GameObject>.Enumerator enumerator = this.Campaigns.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<Campaign, GameObject> current = enumerator.Current;
					if (sessionPlayer.IsCampaignCompleted(current.Key) || sessionPlayer.IsCampaignUnlocked(current.Key))
					{
						Transform transform = current.Value.transform.FindChild("Texture").FindChild("Stars");
						NGUITools.SetActive(transform.gameObject, true);
						UILabel component = transform.GetComponent<UILabel>();
						component.text = sessionPlayer.GetTotalStarsEarnedAndBought(current.Key) + " / " + sessionPlayer.GetTotalStars(current.Key) + " [star]";
					}
				}
			}
		}
		using (IEnumerator<CampaignConfig> enumerator2 = CampaignSetup.Campaigns.Values.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				CampaignConfig current2 = enumerator2.Current;
				Campaign campaign = current2.Campaign;
				if (this.Campaigns.ContainsKey(campaign))
				{
					// Slots for campaigns that are not allowed are hidden, but they are still
					// processed by the checks below.
					NGUITools.SetActive(this.Campaigns[campaign], GlobalSetup.AllowedCampaigns.Contains(campaign));
					if (current2.ComingSoon)
					{
						this.SetComingSoon(campaign);
					}
				}
				// A campaign is clickable if the save unlocks it or its config unlocks it by
				// default. Slots that fail this check keep whatever state and handler they already
				// had.
				if ((sessionPlayer != null && sessionPlayer.IsCampaignUnlocked(current2.Campaign)) || current2.IsUnlockedByDefault())
				{
					this.EnableCampaign(campaign);
					this.SetCampaignButtonCallback(campaign, callback);
				}
				if (sessionPlayer != null && sessionPlayer.IsCampaignCompleted(current2.Campaign))
				{
					this.SetCompletedCampaign(campaign);
				}
			}
		}
	}
}
