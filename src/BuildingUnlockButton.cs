/*
 * Shows one building's unlock/upgrade tile in a grid. SetBuildingRole resolves the building kind
 * from the player's race and calls GetNewState. GetNewState reloads level data through SetConfigs,
 * picks an UnlockButtonState and hands it to SetState, which redraws every part of the tile. The
 * redraw runs again after the building popup opened by Activate closes. Awake must run before
 * SetState, because it caches the child labels that SetState writes to. FindButton finds a live
 * tile by building kind.
 */
using System;
using UnityEngine;

public class BuildingUnlockButton : DefaultUnlockButton
{
	internal BuildingKind buildingKind;

	private BuildingRole buildingRole;

	internal BuildingConfig buildingConfig;

	private UILabel labelWood;

	private UILabel labelCrystal;

	private UILabel labelHealth;

	private UILabel labelTime;

	private UILabel descrBottom;

	private Transform otherPrice;

	private BuildingLevelConfig buildingLevelConfig;

	private BuildingLevelConfig buildingCurrentLevelConfig;

	/// <summary>
	/// Entry point for a tile. The kind depends on both the session player's race and the role, so
	/// the same role can map to a different building for each race. GetNewState runs at once, so
	/// the tile is fully drawn when this returns.
	/// </summary>
	public void SetBuildingRole(BuildingRole role)
	{
		initialized = true;
		this.buildingRole = role;
		this.buildingKind = BuildingsSetup.GetBuildingKind(Session.sessionPlayer.Race, this.buildingRole);
		this.buttonName.text = Localization.Localize(this.buildingKind.ToString());
		this.GetNewState();
	}

	/// <summary>
	/// Refreshes the cached level numbers and configs from the session player and the building
	/// setup. It must run before any state decision, since GetNewState compares these fields.
	/// </summary>
	private void SetConfigs()
	{
		base.transform.name = this.buildingKind.ToString();
		this.maxLevel = BuildingsSetup.GetMaxLevel(this.buildingKind);
		this.currentLevel = Session.sessionPlayer.GetBuildingUnlockedLevel(this.buildingKind);
		this.currentHeroLevel = Session.sessionPlayer.CurrentHeroLevel;
		this.nextLevel = Session.sessionPlayer.GetNextUpgradeLevel(this.buildingKind);
		// When nextLevel is above maxLevel, neither buildingLevelConfig nor upgradeCost is
		// reassigned here.
		if (this.nextLevel <= this.maxLevel)
		{
			this.buildingLevelConfig = BuildingsSetup.GetBuildingLevelConfig(this.buildingKind, this.nextLevel);
			this.upgradeCost = (int)this.buildingLevelConfig.ResearchUnlockCost;
		}
		// Level 0 means not unlocked yet, so there is no current-level config to load.
		if (this.currentLevel > 0)
		{
			this.buildingCurrentLevelConfig = BuildingsSetup.GetBuildingLevelConfig(this.buildingKind, this.currentLevel);
		}
		this.buildingConfig = BuildingsSetup.GetBuildingConfig(this.buildingKind);
	}

	/// <summary>
	/// Lays tiles out in two columns: i % 2 picks the column and i / 2 the row. For example, i = 0
	/// gives (-255, 150), i = 1 gives (238, 150), and i = 3 gives (238, -88).
	/// </summary>
	public void SetPositionIndex(int i)
	{
		base.transform.localPosition = new Vector3((float)(493 * (i % 2) - 255), (float)(-238 * (i / 2) + 150), -30f);
	}

	private void Awake()
	{
		// Base setup runs first. The named children must exist under this object, because each
		// lookup result is dereferenced straight away.
		this.ManualStart();
		this.otherPrice = base.transform.FindChild("OtherIcons");
		this.labelWood = this.otherPrice.FindChild("LabelWood").GetComponent<UILabel>();
		this.labelCrystal = this.otherPrice.FindChild("LabelCrystal").GetComponent<UILabel>();
		this.labelHealth = this.otherPrice.FindChild("LabelHealth").GetComponent<UILabel>();
		this.labelTime = this.otherPrice.FindChild("LabelTime").GetComponent<UILabel>();
		this.descrBottom = base.transform.FindChild("DescrBottom").GetComponent<UILabel>();
	}

	/// <summary>
	/// Picks the state in this order: max level first, then requirements, then gold, then whether
	/// the building is unlocked. For example, an unlocked level 2 of 5 building whose requirements
	/// all fit but whose gold is short becomes UpgradeNoMoney.
	/// </summary>
	protected internal override void GetNewState()
	{
		this.SetConfigs();
		UnlockButtonState state;
		if (this.maxLevel > 0)
		{
			if (this.currentLevel < this.maxLevel)
			{
				// If every requirement fits, gold decides the state. If only some fit, the state
				// is LockedReqs. If none fit, it is LockedReqsAll, which hides most of the tile.
				if (this.buildingConfig.Reqs.Fits(Session.sessionPlayer))
				{
					if (Session.sessionPlayer.EnoughGold(this.upgradeCost))
					{
						state = ((!Session.sessionPlayer.IsUnlocked(this.buildingKind)) ? UnlockButtonState.Unlock : UnlockButtonState.Upgrade);
					}
					else if (Session.sessionPlayer.IsUnlocked(this.buildingKind))
					{
						state = UnlockButtonState.UpgradeNoMoney;
					}
					else
					{
						state = UnlockButtonState.UnlockNoMoney;
					}
				}
				else if (this.buildingConfig.Reqs.FitsAtLeastOne(Session.sessionPlayer))
				{
					state = UnlockButtonState.LockedReqs;
				}
				else
				{
					state = UnlockButtonState.LockedReqsAll;
				}
			}
			else
			{
				state = UnlockButtonState.MaxLevel;
				// Reaching this branch means currentLevel >= maxLevel. A level strictly above the
				// maximum throws instead of showing MaxLevel.
				if (this.maxLevel < this.currentLevel)
				{
					throw new Exception("Building already [ff0000]GREATER than max level: " + this.currentLevel + "/" + this.maxLevel + "[-]\n");
				}
			}
		}
		else
		{
            // A building with a maximum level of zero or less is treated as a setup error and
            // throws.
            throw new System.Exception("Alarmo!!! maxlevel for " + this.buildingKind.ToString() + "==0! Pipec!");
		}
		this.SetState(state);
	}

	/// <summary>
	/// First resets every visual element to the default look, then lets the switch override it for
	/// the chosen state. Without this reset, changes from an earlier state, such as the red header
	/// or the shrunken price, would stay on a reused tile.
	/// </summary>
	private void SetState(UnlockButtonState newUnlockButtonState)
	{
		this.unlockButtonState = newUnlockButtonState;
		this.icon.spriteName = Utils.GetSpriteName(this.buildingKind, "icon90");
		bool showArrow = false;
		bool showLevel = false;
		this.labelGold.color = NGUIText.ParseColor("F7C41A", 0);
		this.HeaderBg.color = NGUIText.ParseColor("00E4FF", 0);
		this.ButtonBackground.spriteName = "unlock-big-panel";
		// With maxLevel equal to int.MaxValue only the current level is shown, for example "3".
		// Otherwise both numbers are shown, for example "3/5".
		if (this.maxLevel == 2147483647)
		{
			this.level.text = this.currentLevel.ToString();
		}
		else
		{
			this.level.text = this.currentLevel + "/" + this.maxLevel;
		}
		// The stats panel prefers the config of the level already owned. It falls back to the next
		// level's config when nothing is owned yet.
		if (this.buildingCurrentLevelConfig != null)
		{
			UILabel labelWood = this.labelWood;
			int woodCost = this.buildingCurrentLevelConfig.UpgradeIngameCost[ResourceType.Wood];
			labelWood.text = woodCost.ToString();
			UILabel labelCrystal = this.labelCrystal;
			int crystalCost = (int)this.buildingCurrentLevelConfig.UpgradeIngameCost[ResourceType.Crystal];
			labelCrystal.text = crystalCost.ToString();
			UILabel labelHealth = this.labelHealth;
			float maxHp = (float)this.buildingCurrentLevelConfig.UnitLevelConfig.MaxHP;
			labelHealth.text = maxHp.ToString();
			UILabel labelTime = this.labelTime;
			float upgradeTime = this.buildingCurrentLevelConfig.UpgradeTime;
			labelTime.text = upgradeTime.ToString();
		}
		else if (this.buildingLevelConfig != null)
		{
			UILabel labelWood2 = this.labelWood;
			int woodCost2 = this.buildingLevelConfig.UpgradeIngameCost[ResourceType.Wood];
			labelWood2.text = woodCost2.ToString();
			UILabel labelCrystal2 = this.labelCrystal;
			int crystalCost2 = (int)this.buildingLevelConfig.UpgradeIngameCost[ResourceType.Crystal];
			labelCrystal2.text = crystalCost2.ToString();
			UILabel labelHealth2 = this.labelHealth;
			float maxHp2 = (float)this.buildingLevelConfig.UnitLevelConfig.MaxHP;
			labelHealth2.text = maxHp2.ToString();
			UILabel labelTime2 = this.labelTime;
			float upgradeTime2 = this.buildingLevelConfig.UpgradeTime;
			labelTime2.text = upgradeTime2.ToString();
		}
		this.labelGold.text = "[gold] " + this.upgradeCost;
		this.goldBuyLabel.text = "[gold] " + this.upgradeCost;
		this.reqsDescr.text = string.Empty;
		UIButtonScale buttonScale = base.transform.GetComponent<UIButtonScale>();
		buttonScale.enabled = false;
		this.price.localPosition = new Vector2(15f, 0f);
		this.price.localScale = new Vector2(1f, 1f);
		NGUITools.SetActive(this.price.gameObject, true);
		NGUITools.SetActive(this.otherPrice.gameObject, true);
		NGUITools.SetActive(this.PriceBuy.gameObject, false);
		NGUITools.SetActive(this.frame.gameObject, true);
		NGUITools.SetActive(this.frameBg.gameObject, true);
		NGUITools.SetActive(this.HeaderBg.gameObject, true);
		NGUITools.SetActive(this.buttonName.gameObject, true);
		NGUITools.SetActive(this.icon.gameObject, true);
		// The collider is turned back on before the switch. Only LockedReqsAll disables the tile
		// again, and even then not when cheats are on.
		base.transform.collider.enabled = true;
		if (this.unlockButtonState != UnlockButtonState.LockedReqsAll)
		{
			Utils.SetEnabled(base.transform, true);
		}
		switch (this.unlockButtonState)
		{
		// Both unlock states swap the regular price and the resource stats for the purchase price
		// block.
		case UnlockButtonState.Unlock:
			buttonScale.enabled = true;
			this.upgradeArrow.spriteName = "unlock-green";
			showArrow = true;
			NGUITools.SetActive(this.price.gameObject, false);
			NGUITools.SetActive(this.otherPrice.gameObject, false);
			NGUITools.SetActive(this.PriceBuy.gameObject, true);
			break;
		case UnlockButtonState.UpgradeNoMoney:
			showLevel = true;
			buttonScale.enabled = true;
			this.upgradeArrow.spriteName = "upgrade-green";
			showArrow = true;
			break;
		case UnlockButtonState.Upgrade:
			showLevel = true;
			showArrow = true;
			this.upgradeArrow.spriteName = "upgrade-green";
			buttonScale.enabled = true;
			break;
		case UnlockButtonState.UnlockNoMoney:
			buttonScale.enabled = true;
			this.upgradeArrow.spriteName = "unlock-green";
			showArrow = true;
			NGUITools.SetActive(this.price.gameObject, false);
			NGUITools.SetActive(this.otherPrice.gameObject, false);
			NGUITools.SetActive(this.PriceBuy.gameObject, true);
			break;
		// Shows the requirement text, replaces the icon with the unknown-unit sprite, and moves
		// the gold price into a half-size corner spot.
		case UnlockButtonState.LockedReqs:
			this.HeaderBg.color = new Color(1f, 0f, 0f, 0.6f);
			this.icon.spriteName = "unknown-unit";
			this.reqsDescr.text = string.Format(Localization.Localize("Requirements"), this.buildingConfig.Reqs.ToString(Session.sessionPlayer));
			this.price.localPosition = new Vector2(-150f, -43f);
			this.price.localScale = new Vector2(0.5f, 0.5f);
			NGUITools.SetActive(this.otherPrice.gameObject, false);
			break;
		case UnlockButtonState.MaxLevel:
			this.HeaderBg.color = NGUIText.ParseColor("FFBD44", 0);
			this.reqsDescr.text = string.Format(Localization.Localize("BuildingAlreadyMaxLevel"), this.maxLevel);
			this.level.color = new Color(1f, 1f, 0f);
			showLevel = true;
			NGUITools.SetActive(this.price.gameObject, false);
			break;
		case UnlockButtonState.LockedReqsAll:
			this.ButtonBackground.spriteName = "unlock-small-panel-locked";
			if (!GlobalSetup.Cheats)
			{
				Utils.SetEnabled(base.transform, false);
			}
			NGUITools.SetActive(this.price.gameObject, false);
			NGUITools.SetActive(this.otherPrice.gameObject, false);
			NGUITools.SetActive(this.frame.gameObject, false);
			NGUITools.SetActive(this.frameBg.gameObject, false);
			NGUITools.SetActive(this.HeaderBg.gameObject, false);
			NGUITools.SetActive(this.buttonName.gameObject, false);
			NGUITools.SetActive(this.icon.gameObject, false);
			break;
		}
		string text = string.Empty;
		// Builds the bottom text from the localized short description, then adds one line per
		// resource the building produces. The production rate comes from the owned level when
		// there is one, otherwise from the next level.
		text = Localization.Localize(this.buildingKind + "DescriptionSmall") + "\n";
		if (this.buildingCurrentLevelConfig != null)
		{
			if (this.buildingCurrentLevelConfig.ResourceGenerationSpeed != null)
			{
				if (this.buildingCurrentLevelConfig.ResourceGenerationSpeed.ContainsKey(ResourceType.Wood))
				{
					string text2 = text;
					text = string.Concat(new object[]
					{
						text2,
						"[wood]  [fe8b11]+",
						this.buildingCurrentLevelConfig.ResourceGenerationSpeed[ResourceType.Wood],
						"/",
						Localization.Localize("min"),
						"[-]\n"
					});
				}
				if (this.buildingCurrentLevelConfig.ResourceGenerationSpeed.ContainsKey(ResourceType.Crystal))
				{
					string text2 = text;
					text = string.Concat(new object[]
					{
						text2,
						"[crystal]  [fe8b11]+",
						this.buildingCurrentLevelConfig.ResourceGenerationSpeed[ResourceType.Crystal],
						"/",
						Localization.Localize("min"),
						"[-]\n"
					});
				}
			}
		}
		else if (this.buildingLevelConfig != null && this.buildingLevelConfig.ResourceGenerationSpeed != null)
		{
			if (this.buildingLevelConfig.ResourceGenerationSpeed.ContainsKey(ResourceType.Wood))
			{
				string text2 = text;
				text = string.Concat(new object[]
				{
					text2,
					"[wood] [fe8b11]+",
					this.buildingLevelConfig.ResourceGenerationSpeed[ResourceType.Wood],
					"/",
					Localization.Localize("min"),
					"[-]\n"
				});
			}
			if (this.buildingLevelConfig.ResourceGenerationSpeed.ContainsKey(ResourceType.Crystal))
			{
				string text2 = text;
				text = string.Concat(new object[]
				{
					text2,
					"[crystal] [fe8b11]+",
					this.buildingLevelConfig.ResourceGenerationSpeed[ResourceType.Crystal],
					"/",
					Localization.Localize("min"),
					"[-]\n"
				});
			}
		}
		// Trim drops the trailing newline left by the last appended line.
		this.descrBottom.text = text.Trim();
		NGUITools.SetActive(this.upgradeArrow.gameObject, showArrow);
		NGUITools.SetActive(this.levelObject, showLevel);
	}

	/// <summary>
	/// Opens the building popup and passes GetNewState as the callback, so the tile redraws after
	/// the player acts there.
	/// </summary>
	protected override void Activate(GameObject go)
	{
		GuiBase.ShowSmallBuildingPopup(this.buildingKind, Session.sessionPlayer, this.GetNewState);
	}

	/// <summary>
	/// Scans the BuildingUnlockButton objects returned by FindObjectsOfType and returns the first
	/// one with a matching kind, or null if none matches.
	/// </summary>
	public static BuildingUnlockButton FindButton(BuildingKind buildingKind1)
	{
		UnityEngine.Object[] array = UnityEngine.Object.FindObjectsOfType(typeof(BuildingUnlockButton));
		for (int i = 0; i < array.Length; i++)
		{
			BuildingUnlockButton result = (BuildingUnlockButton)array[i];
			if (result.buildingKind == buildingKind1)
			{
				return result;
			}
		}
		return null;
	}
}
