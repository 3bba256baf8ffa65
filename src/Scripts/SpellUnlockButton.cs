/*
 * A button in the spell grid that shows one spell's unlock or upgrade state. Awake finds the small
 * description label, and SetSpellKind must then be called to store the spell and draw the button.
 * GetNewState reloads levels, cap and cost from the session player through SetConfigs, chooses an
 * UnlockButtonState and passes it to SetState, which rebuilds the visuals. Activate opens the
 * small spell popup and hands it GetNewState, so the popup can ask the button to refresh.
 * FindButton looks up the live button for a spell.
 */
using System;
using System.Text;
using UnityEngine;

public class SpellUnlockButton : DefaultUnlockButton
{
	internal SpellKind spellKind;
	internal SpellConfig spellConfig;
	UILabel smallSpellDescr;

	public void SetSpellKind(SpellKind spellKind)
	{
		initialized = true;
		this.spellKind = spellKind;
		buttonName.text = Localization.Localize(spellKind.ToString());
		transform.name = spellKind.ToString();
		GetNewState();
	}

	private void SetConfigs()
	{
		// A spell that is missing from HeroSpellLevel counts as level 0.
		currentLevel = Session.sessionPlayer.HeroSpellLevel.ContainsKey(spellKind) ? Session.sessionPlayer.HeroSpellLevel[spellKind].GetValue() : 0;
		currentHeroLevel = Session.sessionPlayer.CurrentHeroLevel;
		nextLevel = Session.sessionPlayer.GetNextUpgradeLevel(spellKind);
		maxLevel = SpellsSetup.GetMaxLevel(spellKind);
		// Endless mode lifts the cap to Int32.MaxValue; SetState checks for that value and shows
		// the level without a maximum.
		if (Session.sessionPlayer.IsEndlessUnlocked())
			maxLevel = Int32.MaxValue;
		spellConfig = SpellsSetup.GetSpellConfig(spellKind);

		// upgradeCost is -1 once the next level would pass the cap.
		if(nextLevel <= maxLevel)
			upgradeCost = Session.sessionPlayer.GetNextSpellUpgradeCost(spellKind, 0);
		else
			upgradeCost = -1;
	}

	public void SetPositionIndex(int i)
	{
		// Two columns 481 apart, with rows 148 apart starting at y 155. For example, i 0 gives
		// (-235, 155), i 1 gives (246, 155), i 2 gives (-235, 7), and i 6 gives (0, -289), because
		// i/6 reaches 1 there and the -235 offset drops out.
		transform.localPosition = new Vector3(481 * (i % 2) - 235 * (1 - (i / 6)), -148 * (i / 2) + 155, -30);
	}

	//MonoBehaviour:
	void Awake()
	{
		// The button needs a child named SpellDescr with a UILabel, because SetState writes to it
		// on every refresh.
		ManualStart();
		smallSpellDescr = transform.FindChild("SpellDescr").GetComponent<UILabel>();
	}

	//DefaultUnlockButton:
	override protected internal void GetNewState()
	{
		SetConfigs();
		UnlockButtonState state;
		// Checks run in this order: cap, current level below cap, requirements, enough gold,
		// already unlocked. The first check that fails decides the state.
		if (maxLevel > 0)
		{
			if (currentLevel < maxLevel)
			{
				if(spellConfig.Reqs.Fits(Session.sessionPlayer))
				{
					if(Session.sessionPlayer.EnoughGold(upgradeCost))
					{
						if(Session.sessionPlayer.IsUnlocked(spellKind))
							state = UnlockButtonState.Upgrade;
						else
							state = UnlockButtonState.Unlock;
					}
					else
					{
						if(Session.sessionPlayer.IsUnlocked(spellKind))
							state = UnlockButtonState.UpgradeNoMoney;
						else
							state = UnlockButtonState.UnlockNoMoney;
					}
				}
				else
				{
					// LockedReqs means some requirements are met; LockedReqsAll means none are.
					if(spellConfig.Reqs.FitsAtLeastOne(Session.sessionPlayer))
						state = UnlockButtonState.LockedReqs;
					else
						state = UnlockButtonState.LockedReqsAll;
				}
			}
			else
			{
				state = UnlockButtonState.MaxLevel;
				// MaxLevel is chosen, but a level above the cap throws instead of being drawn.
				if(maxLevel < currentLevel)
					throw new Exception("Spell already [ff0000]GREATER than max level: " + currentLevel + "/" + maxLevel + "[-]\n");
			}
		}
		else
		{
			throw new Exception("Alarmo!!! maxlevel for " + spellKind + "==0! Pipec!");
		}
		
		SetState(state);
	}

	private void SetState(UnlockButtonState newUnlockButtonState)
	{
		unlockButtonState = newUnlockButtonState;
		// The icon is reset on every call because LockedReqs replaces it with an unknown-unit
		// sprite.
		icon.spriteName = Utils.GetSpriteName(spellKind, level: 0);

		bool enableUpgradeArrow = false;
		bool enableLevelLabel = false;

		// Everything down to the switch restores the default look, so the switch only has to
		// change what differs and no state keeps the previous state's visuals.
		labelGold.color = NGUIText.ParseColor("F7C41A");
		HeaderBg.color = NGUIText.ParseColor("00E4FF");

		ButtonBackground.spriteName = "unlock-small-panel";

		if (maxLevel == Int32.MaxValue) // Endless
			level.text = currentLevel.ToString();
		else
			level.text = currentLevel + "/" + maxLevel;

		StringBuilder descr = new StringBuilder(256);
		// Only the cast cost goes into the description; the localized format receives a newline
		// and the cost as its arguments.
		if(!spellConfig.CastCost.IsEmpty())
			descr.Append(String.Format(Localization.Localize("CastCost"), "\n", spellConfig.CastCost));
		smallSpellDescr.text = descr.ToString();
		NGUITools.SetActive(smallSpellDescr.gameObject, true);

		labelGold.text = "[gold] " + upgradeCost;
		goldBuyLabel.text = "[gold] " + upgradeCost;
		reqsDescr.text = string.Empty;
		// The UIButtonScale component is required here. It stays disabled unless the state is one
		// of the unlock or upgrade states.
		var enableDraggablePanel = transform.GetComponent<UIButtonScale>();
		enableDraggablePanel.enabled = false;
		price.localPosition = new Vector2(15f, 0f);
		price.localScale = new Vector2(1f, 1f);
		NGUITools.SetActive(price.gameObject, true);
		NGUITools.SetActive(PriceBuy.gameObject, false);
		NGUITools.SetActive(frame.gameObject, true);
		NGUITools.SetActive(frameBg.gameObject, true);
		NGUITools.SetActive(HeaderBg.gameObject, true);
		NGUITools.SetActive(buttonName.gameObject, true);
		NGUITools.SetActive(icon.gameObject, true);

		transform.collider.enabled = true;
		// LockedReqsAll skips this re-enable; its case disables the whole button unless cheats are
		// on.
		if (unlockButtonState != UnlockButtonState.LockedReqsAll)
			Utils.SetEnabled(transform, true);

		switch (unlockButtonState)
		{
			case UnlockButtonState.LockedReqsAll:
				ButtonBackground.spriteName = "unlock-small-panel-locked";
				if (!GlobalSetup.Cheats)
					Utils.SetEnabled(transform, false);

				NGUITools.SetActive(price.gameObject, false);
				NGUITools.SetActive(smallSpellDescr.gameObject, false);
				NGUITools.SetActive(frame.gameObject, false);
				NGUITools.SetActive(frameBg.gameObject, false);
				NGUITools.SetActive(HeaderBg.gameObject, false);
				NGUITools.SetActive(buttonName.gameObject, false);
				NGUITools.SetActive(icon.gameObject, false);
				break;

			case UnlockButtonState.LockedReqs:
				HeaderBg.color = new Color(1f, 0f, 0f, 0.6f);
				icon.spriteName = "unknown-unit";
				reqsDescr.text = string.Format(Localization.Localize("Requirements"), spellConfig.Reqs.ToString(Session.sessionPlayer));
				price.localPosition = new Vector2(-150f, -43f);
				price.localScale = new Vector2(0.5f, 0.5f);
				NGUITools.SetActive(smallSpellDescr.gameObject, false);
				break;

			case UnlockButtonState.UnlockNoMoney:
				enableDraggablePanel.enabled = true;
				upgradeArrow.spriteName = "unlock-green";
				enableUpgradeArrow = true;
				NGUITools.SetActive(price.gameObject, false);
				NGUITools.SetActive(smallSpellDescr.gameObject, false);
				NGUITools.SetActive(PriceBuy.gameObject, true);
				break;

			case UnlockButtonState.Unlock:
				enableDraggablePanel.enabled = true;
				upgradeArrow.spriteName = "unlock-green";
				enableUpgradeArrow = true;
				NGUITools.SetActive(price.gameObject, false);
				NGUITools.SetActive(smallSpellDescr.gameObject, false);
				NGUITools.SetActive(PriceBuy.gameObject, true);
				break;

			case UnlockButtonState.UpgradeNoMoney:
				enableLevelLabel = true;
				enableDraggablePanel.enabled = true;
				upgradeArrow.spriteName = "upgrade-green";
				enableUpgradeArrow = true;
				break;

			case UnlockButtonState.Upgrade:
				enableLevelLabel = true;
				enableUpgradeArrow = true;
				upgradeArrow.spriteName = "upgrade-green";
				enableDraggablePanel.enabled = true;
				break;

			case UnlockButtonState.MaxLevel:
				HeaderBg.color = NGUIText.ParseColor("FFBD44");
				reqsDescr.text = String.Format(Localization.Localize("SpellAlreadyMaxLevel"), maxLevel);
				level.color = new Color(1f, 1f, 0f);
				enableLevelLabel = true;
				NGUITools.SetActive(price.gameObject, false);
				break;
		}

		// The arrow and level label are shown only when the chosen case asked for them.
		NGUITools.SetActive(upgradeArrow.gameObject, enableUpgradeArrow);
		NGUITools.SetActive(levelObject, enableLevelLabel);
	}

	protected override void Activate(GameObject go)
	{
		// GetNewState is passed as a callback so the popup can make the button recompute its state
		// after it acts.
		GuiBase.ShowSmallSpellPopup(spellKind, Session.sessionPlayer, GetNewState);
	}
	//end DefaultUnlockButton


	public static SpellUnlockButton FindButton(SpellKind spellKind1)
	{
		// Scans every loaded SpellUnlockButton and returns the first one for the spell, or null
		// when none matches.
		foreach (SpellUnlockButton b in GameObject.FindObjectsOfType(typeof(SpellUnlockButton)))
			if (b.spellKind == spellKind1)
				return b;
		return null;
	}
}
