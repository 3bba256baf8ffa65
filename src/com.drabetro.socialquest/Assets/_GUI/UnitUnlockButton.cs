/*
 * A shop button for one monster kind that shows whether it can be unlocked or upgraded, at what
 * cost, or why not. SetMonsterKind binds the kind and calls GetNewState. GetNewState reloads
 * level, max level and cost from the session player, picks a state, and has SetState lay out the
 * widgets. Clicking opens the unit popup, which calls GetNewState back to refresh the button.
 */
using System;
using UnityEngine;

public class UnitUnlockButton : DefaultUnlockButton
{
	internal MonsterKind monsterKind;
	internal MonsterConfig monsterConfig;

	public void SetMonsterKind(MonsterKind kind)
	{
		initialized = true;
		monsterKind = kind;
		buttonName.text = Localization.Localize(kind.ToString());
		transform.name = kind.ToString();
		GetNewState();
	}

	private void SetConfigs()
	{
		// A kind missing from the player's levels counts as level 0.
		currentLevel = Session.sessionPlayer.MonsterLevel.ContainsKey(monsterKind) ? Session.sessionPlayer.MonsterLevel[monsterKind].GetValue() : 0;
		currentHeroLevel = Session.sessionPlayer.CurrentHeroLevel;
		nextLevel = Session.sessionPlayer.GetNextUpgradeLevel(monsterKind);
		maxLevel = MonstersSetup.GetMaxLevel(monsterKind);
		// With endless mode unlocked the level has no cap, and SetState then shows the level
		// without a maximum.
		if (Session.sessionPlayer.IsEndlessUnlocked())
			maxLevel = Int32.MaxValue;
		monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, true);

		// upgradeCost is -1 when the next level is past the maximum.
		if (nextLevel <= maxLevel)
			upgradeCost = Session.sessionPlayer.GetNextMonsterUpgradeCost(monsterKind, nextLevel);
		else
			upgradeCost = -1;
	}

	public void SetPositionIndex(int i)
	{
		// Lays buttons out in two columns. Index 3 goes to column 1, row 1, at x 246, y 7.
		transform.localPosition = new Vector3(481 * (i % 2) - 235, -148 * (i / 2) + 155, -30);
	}

	void Awake()
	{
		ManualStart();
	}

	override protected internal void GetNewState()
	{
		SetConfigs();
		UnlockButtonState state;
		// A max level of zero or below is thrown as an error.
		if (maxLevel <= 0)
		{
			throw new Exception("Max level for " + monsterKind + " is 0");
		}
		// Below max level there are three cases. Met requirements give Unlock or Upgrade, with or
		// without enough gold, depending on whether the kind is unlocked. Partly met gives
		// LockedReqs, and none met gives LockedReqsAll.
		if (currentLevel < maxLevel)
		{
			if (monsterConfig.Reqs.Fits(Session.sessionPlayer))
			{
				bool unlocked = Session.sessionPlayer.IsUnlocked(monsterKind);
				if (Session.sessionPlayer.EnoughGold(upgradeCost))
					state = unlocked ? UnlockButtonState.Upgrade : UnlockButtonState.Unlock;
				else
					state = unlocked ? UnlockButtonState.UpgradeNoMoney : UnlockButtonState.UnlockNoMoney;
			}
			else if (monsterConfig.Reqs.FitsAtLeastOne(Session.sessionPlayer))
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
		}

		SetState(state);
	}

	private void SetState(UnlockButtonState newUnlockButtonState)
	{
		unlockButtonState = newUnlockButtonState;
		icon.spriteName = Utils.GetSpriteName(monsterKind);

		bool enableUpgradeArrow = false;
		bool enableLevelLabel = false;

		// The shared widgets are reset to the default look first, because GetNewState runs again
		// after the popup and changes from the previous state must be undone.
		labelGold.color = NGUIText.ParseColor("F7C41A");
		HeaderBg.color = NGUIText.ParseColor("00E4FF");
		ButtonBackground.spriteName = "unlock-small-panel";

		if (maxLevel == Int32.MaxValue)
			level.text = currentLevel.ToString();
		else
			level.text = currentLevel + "/" + maxLevel;

		labelGold.text = "[gold] " + upgradeCost;
		goldBuyLabel.text = "[gold] " + upgradeCost;
		reqsDescr.text = string.Empty;
		price.localPosition = new Vector2(15f, 0f);
		price.localScale = new Vector2(1f, 1f);
		NGUITools.SetActive(price.gameObject, true);
		NGUITools.SetActive(PriceBuy.gameObject, false);
		NGUITools.SetActive(frame.gameObject, true);
		NGUITools.SetActive(frameBg.gameObject, true);
		NGUITools.SetActive(HeaderBg.gameObject, true);
		NGUITools.SetActive(buttonName.gameObject, true);
		NGUITools.SetActive(icon.gameObject, true);

		// LockedReqsAll disables the button unless cheats are on; every other state enables it
		// again.
		if (unlockButtonState != UnlockButtonState.LockedReqsAll)
			Utils.SetEnabled(transform, true);

		switch (unlockButtonState)
		{
			case UnlockButtonState.LockedReqsAll:
				ButtonBackground.spriteName = "unlock-small-panel-locked";
				if (!GlobalSetup.Cheats)
					Utils.SetEnabled(transform, false);
				NGUITools.SetActive(price.gameObject, false);
				NGUITools.SetActive(frame.gameObject, false);
				NGUITools.SetActive(frameBg.gameObject, false);
				NGUITools.SetActive(HeaderBg.gameObject, false);
				NGUITools.SetActive(buttonName.gameObject, false);
				NGUITools.SetActive(icon.gameObject, false);
				break;

			case UnlockButtonState.LockedReqs:
				HeaderBg.color = new Color(1f, 0f, 0f, 0.6f);
				icon.spriteName = "unknown-unit";
				reqsDescr.text = string.Format(Localization.Localize("Requirements"), monsterConfig.Reqs.ToString(Session.sessionPlayer));
				// In LockedReqs the price moves aside and shrinks to half size to make room for
				// the requirements text.
				price.localPosition = new Vector2(-150f, -43f);
				price.localScale = new Vector2(0.5f, 0.5f);
				break;

			case UnlockButtonState.UnlockNoMoney:
			case UnlockButtonState.Unlock:
				upgradeArrow.spriteName = "unlock-green";
				enableUpgradeArrow = true;
				NGUITools.SetActive(price.gameObject, false);
				NGUITools.SetActive(PriceBuy.gameObject, true);
				break;

			case UnlockButtonState.UpgradeNoMoney:
			case UnlockButtonState.Upgrade:
				enableLevelLabel = true;
				enableUpgradeArrow = true;
				upgradeArrow.spriteName = "upgrade-green";
				break;

			case UnlockButtonState.MaxLevel:
				HeaderBg.color = NGUIText.ParseColor("FFBD44");
				reqsDescr.text = String.Format(Localization.Localize("UnitAlreadyMaxLevel"), maxLevel);
				level.color = new Color(1f, 1f, 0f);
				enableLevelLabel = true;
				NGUITools.SetActive(price.gameObject, false);
				break;
		}

		NGUITools.SetActive(upgradeArrow.gameObject, enableUpgradeArrow);
		NGUITools.SetActive(levelObject, enableLevelLabel);
	}

	protected override void Activate(GameObject go)
	{
		GuiBase.ShowSmallUnitPopup(monsterKind, Session.sessionPlayer, GetNewState);
	}

	/// <summary>
	/// Searches all loaded buttons and returns the first with the kind, or null.
	/// </summary>
	public static UnitUnlockButton FindButton(MonsterKind kind)
	{
		foreach (UnitUnlockButton b in GameObject.FindObjectsOfType(typeof(UnitUnlockButton)))
			if (b.monsterKind == kind)
				return b;
		return null;
	}
}
