/*
 * Shows a unit's stats together with an unlock or upgrade offer, and lets the player pay in gold
 * or rubies. SetMonsterKind stores the kind and calls UpdatePopupContents. That runs
 * GetButtonState, where SetConfigs loads the current, next and max level, the configs and the gold
 * cost, and then a state is chosen from the level, requirements, gold and unlock status. It then
 * builds a current-versus-next comparison text and sets the header, button labels, colors and
 * click handlers. BuyForGold and BuyForRubies recompute the state, try UpgradeMonster, save and
 * refresh. They then show a share popup on a first unlock, or otherwise update dependent items.
 * localPlayer and the level, cost and state fields are inherited and shared by all these calls.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class SmallUnitPopup : DefaultSmallPopup
{
    //LeftCornerInfo
    public GameObject leftCornerObject;
    public UITexture leftCornerTexture;
    public VersusImages leftCornerImages;
    
    
    private MonsterKind monsterKind;
    private MonsterConfig monsterConfig;
    /// <summary>
    /// Config of the next level, or of the max level once the next level is past it. The comparison
    /// text reads its stats.
    /// </summary>
    private MonsterLevelConfig monsterLevelConfig;
    /// <summary>
    /// Config of the owned level, loaded only when the unit is owned.
    /// </summary>
    private MonsterLevelConfig monsterCurrentLevelConfig;

    internal void SetMonsterKind(MonsterKind kind)
    {
        monsterKind = kind;
        leftCornerImages.SetSingleTexture(leftCornerTexture, monsterKind, leftCornerObject);
        UpdatePopupContents();
    }


    /// <summary>
    /// Checks run in this order: max level, requirements, gold, then whether the unit is already
    /// unlocked. For example, an owned unit at level 3 of 5 with requirements met but too little
    /// gold ends as UpgradeNoMoney.
    /// </summary>
    private void GetButtonState()
    {
        SetConfigs();
        if (maxLevel > 0)
        {
            if (currentLevel < maxLevel)
            {
                if (monsterConfig.Reqs.Fits(localPlayer))
                {
                    if (localPlayer.EnoughGold(upgradeCost))
                    {
                        if (localPlayer.IsUnlocked(monsterKind)) unlockButtonState = UnlockButtonState.Upgrade;
                        else unlockButtonState = UnlockButtonState.Unlock;
                    }
                    else
                    {
                        if (localPlayer.IsUnlocked(monsterKind)) unlockButtonState = UnlockButtonState.UpgradeNoMoney;
                        else unlockButtonState = UnlockButtonState.UnlockNoMoney;
                    }
                }
                else
                {
                    // Partly met requirements give LockedReqs; none met gives LockedReqsAll.
                    if (monsterConfig.Reqs.FitsAtLeastOne(localPlayer)) unlockButtonState = UnlockButtonState.LockedReqs;
                    else unlockButtonState = UnlockButtonState.LockedReqsAll;
                }
            }
            else
            {
                unlockButtonState = UnlockButtonState.MaxLevel;
                // Reaching the max level is normal, but being above it throws.
                if (maxLevel < currentLevel) throw new Exception("Unit already [ff0000]GREATER than max level: " + currentLevel + "/" + maxLevel + "[-]\n");
            }
        }
        else
        {
            // A max level of zero throws, so no content is built for such a kind.
            throw new Exception("Alarmo!!! maxlevel for " + monsterKind + "==0! Pipec!");
        }
    }

    private void SetConfigs()
    {
        currentHeroLevel = localPlayer.CurrentHeroLevel;
        // The level is re-read from the player on every call, so a level gained by a purchase is
        // picked up on the next refresh.
        currentLevel = localPlayer.MonsterLevel.ContainsKey(monsterKind) ? localPlayer.MonsterLevel[monsterKind].GetValue() : 0;

        nextLevel = localPlayer.GetNextUpgradeLevel(monsterKind);
        maxLevel = MonstersSetup.GetMaxLevel(monsterKind);
        // Endless mode raises the cap to int.MaxValue, so the MaxLevel state cannot be reached and
        // the headers use the endless wording.
        if (localPlayer.IsEndlessUnlocked()) maxLevel = int.MaxValue;

        monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, true);
        if (currentLevel > 0) monsterCurrentLevelConfig = MonstersSetup.GetMonsterLevelConfig(monsterKind, currentLevel);
        // Once the next level is past the cap, the max level's config is shown and the cost is set
        // to -1.
        if (nextLevel <= maxLevel)
        {
            monsterLevelConfig = MonstersSetup.GetMonsterLevelConfig(monsterKind, nextLevel);

            upgradeCost = localPlayer.GetNextMonsterUpgradeCost(monsterKind, nextLevel);
        }
        else
        {
            monsterLevelConfig = MonstersSetup.GetMonsterLevelConfig(monsterKind, maxLevel);
            upgradeCost = -1;
        }
    }

 
    private void UpdatePopupContents()
    {
        GetButtonState();

        SetPopupDescription();

        if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
        {
            Utils.SetEnabled(HeaderIconObject.transform, true);
            UIEventListener.Get(HeaderIconObject.gameObject).onClick = delegate (GameObject a) {
                if (currentLevel > 1) Session.IntegrationService.ShareUpgrade(monsterKind, currentLevel);
                else Session.IntegrationService.ShareUnlock(monsterKind);
            };
        }
        else Utils.SetEnabled(HeaderIconObject.transform, false);
        // The ruby price is converted from the gold cost worked out in SetConfigs.
        int goldCostInRuby = IntegrationService.GetGoldCostInRubies(upgradeCost);
        string contentsHeader = Localization.Localize(monsterKind.ToString());
        string buttonTextSidebar = string.Format(Localization.Localize("Upgrade"), upgradeCost);
        string buttonTextRubies = string.Format(Localization.Localize("UpgradeForRuby"), goldCostInRuby);
        SmallPopupButton.ButtonType buttonType = SmallPopupButton.ButtonType.Red;
        // Three switches run in turn. The first picks the button color and the max-level header.
        // The second replaces the header for upgrades. The third swaps the labels and header for
        // unlocks. Any state not listed in the first switch keeps Red.
        switch (unlockButtonState)
        {
            case UnlockButtonState.LockedReqsAll:
                buttonType = SmallPopupButton.ButtonType.Removed;
                break;
            case UnlockButtonState.LockedReqs:
                buttonType = SmallPopupButton.ButtonType.Red;
                break;
            case UnlockButtonState.Unlock:
                buttonType = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.Upgrade:
                buttonType = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.MaxLevel:
                buttonType = SmallPopupButton.ButtonType.Removed;
                contentsHeader = string.Format(Localization.Localize("UnitMaxLevel"), Localization.Localize(monsterKind.ToString()), maxLevel);
                break;
            case UnlockButtonState.UpgradeNoMoney:
                buttonType = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.UnlockNoMoney:
                buttonType = SmallPopupButton.ButtonType.Green;
                break;
        }
        switch (unlockButtonState)
        {
            case UnlockButtonState.Upgrade:
            case UnlockButtonState.UpgradeNoMoney:
                // A finite cap shows current, next and max level; in endless mode the max is left
                // out.
                if (maxLevel < int.MaxValue) contentsHeader = string.Format(Localization.Localize("UpgradeUnit"), Localization.Localize(monsterKind.ToString()), currentLevel, nextLevel, maxLevel);
                else contentsHeader = string.Format(Localization.Localize("UpgradeUnitEndless"), Localization.Localize(monsterKind.ToString()), currentLevel, nextLevel);
                break;
        }
        switch (unlockButtonState)
        {
            case UnlockButtonState.Unlock:
            case UnlockButtonState.UnlockNoMoney:
                buttonTextSidebar = string.Format(Localization.Localize("Unlock"), upgradeCost);
                buttonTextRubies = string.Format(Localization.Localize("UnlockForRuby"), goldCostInRuby);
                contentsHeader = string.Format(Localization.Localize("UnlockingUnit"), Localization.Localize(monsterKind.ToString()));
                break;
        }
        // Assigning with = replaces any earlier handler, so refreshing does not stack clicks.
        UIEventListener.Get(buttonUpgradeRuby).onClick = BuyForRubies;
        UIEventListener.Get(buttonUpgrade).onClick = BuyForGold;

        // The label and background are found by child name, so each button needs children named
        // ButtonLabel and ButtonBg.
        var upgradeRubyLabel = buttonUpgradeRuby.transform.FindChild("ButtonLabel").GetComponent<UILabel>();
        upgradeRubyLabel.text = string.Format(buttonTextRubies, goldCostInRuby);
        var upgradeRubyColor = buttonUpgradeRuby.transform.FindChild("ButtonBg").GetComponent<UISprite>();
        SmallPopupButton.SetButtonColor(buttonType, upgradeRubyLabel, upgradeRubyColor, buttonUpgradeRuby.transform);

        var buyLabel = buttonUpgrade.transform.FindChild("ButtonLabel").GetComponent<UILabel>();
        buyLabel.text = buttonTextSidebar;
        var buyColor = buttonUpgrade.transform.FindChild("ButtonBg").GetComponent<UISprite>();
        SmallPopupButton.SetButtonColor(buttonType, buyLabel, buyColor, buttonUpgrade.transform);

        // The two column texts are the monster config's popup text and the comparison text built
        // just before.
        SetContents(contentsHeader, Utils.GetSpriteName(monsterKind, "icon90"), Localization.Localize(monsterKind.ToString()), Localization.Localize(monsterKind.ToString() + "Descr"), new string[] { monsterConfig.ToPopup(localPlayer), popupDescr });
    }
	
    /// <summary>
    /// The state is recomputed first, because gold or level may have changed since the popup was
    /// drawn.
    /// </summary>
    private void BuyForGold(GameObject go)
    {
        GetButtonState();
        bool noMoney = false;
        switch(unlockButtonState)
        {
            case UnlockButtonState.UpgradeNoMoney:
            case UnlockButtonState.UnlockNoMoney:
                noMoney = true;
                break;
        }
        if (noMoney)
        {
            // Too little gold opens the gold payment window. Its callbacks either refresh this
            // popup or retry this purchase with the same button.
            GuiBase.OpenGoldPaymentWindow(upgradeCost, "YouNeedMoreGoldDescr2", UpdatePopupContents, () => { BuyForGold(go); });
        }
        else
        {
            // Gold purchases pass 0 here, where BuyForRubies passes the ruby price.
            if (localPlayer.UpgradeMonster(monsterKind, 0))
            {
                Session.SaveToServer(false, true, false);
                RunSuccessParticles(buttonUpgrade);
                
                // Refresh before reading currentLevel, since SetConfigs re-reads it. A level of 1
                // then means the unit was just unlocked.
                UpdatePopupContents();
                if (currentLevel == 1)
                    ShowSharePopup();
                else
                    DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(monsterKind), currentLevel);
            }
            else
            {
                // A failed upgrade opens a nested small popup with the unit icon and a localized
                // message.
                SmallPopup.CallSmallPopup(transform, Localization.Localize("CannotUpgrade"), Utils.GetSpriteName(monsterKind, "icon90"), string.Empty, string.Format(Localization.Localize("CannotUpgradeUnit"), Localization.Localize(monsterKind.ToString())), null, null, false);
            }
        }
    }
	
	/// <summary>
	/// Unlike BuyForGold, there is no gold-state check here. Any failure of UpgradeMonster opens
	/// the ruby payment window, with UpdatePopupContents as its callback.
	/// </summary>
	private void BuyForRubies(GameObject go)
	{
		GetButtonState();
        int goldCostInRuby = IntegrationService.GetGoldCostInRubies(upgradeCost);

		if (localPlayer.UpgradeMonster(monsterKind, goldCostInRuby))
		{
			Session.SaveToServer(false, true, false);
			RunSuccessParticles(buttonUpgradeRuby);
			
			UpdatePopupContents();
			if (currentLevel == 1)
				ShowSharePopup();
			else
				DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(monsterKind), currentLevel);
		}
		else
		{
			GuiBase.OpenPaymentWindow(UpdatePopupContents);
		}
	}

    /// <summary>
    /// Builds stat lines that show the current value next to the next-level value and the
    /// difference. For example, 10 now and 12 next prints the stat line followed by " [right] 12
    /// (+2)".
    /// </summary>
    private void SetPopupDescription()
    {
        var popup = new StringBuilder(1024);

        List<KeyValuePair<string, string>> monsterList = null;
        if(monsterCurrentLevelConfig != null)
        {
            monsterList = monsterCurrentLevelConfig.UnitLevelConfig.ToPopupList();
        }
        var monsterNewListArray = monsterLevelConfig.UnitLevelConfig.ToPopupList();
        // The row count comes from the current list when the unit is owned, otherwise from the
        // next-level list. Rows in the two lists are matched by index.
        for(int i = 0, n = monsterList != null ? monsterList.Count : monsterNewListArray.Count; i < n ; i++) 
        {
            if(monsterList != null && monsterNewListArray != null && monsterList[i].Value != monsterNewListArray[i].Value)
            {
                string difText;
                // Values are parsed as floats only to pick the sign. The difference itself is
                // printed as an absolute value after the − or + sign.
                if(float.Parse(monsterList[i].Value) > float.Parse(monsterNewListArray[i].Value))
                {
                    difText = " [right] {0} (-{1})";
                }
                else
                {
                    difText = " [right] {0} (+{1})";
                }
                popup.AppendFormat (monsterList[i].Key, monsterList[i].Value);
                popup.AppendFormat (difText, monsterNewListArray[i].Value, Math.Abs(float.Parse(monsterNewListArray[i].Value) - float.Parse(monsterList[i].Value)));
            }
            else
            {
                // When the values are equal, or the unit is not owned, a single value is printed
                // from whichever list exists.
                var pairArr = monsterList != null ? monsterList : monsterNewListArray;
                popup.AppendFormat (pairArr[i].Key, pairArr[i].Value);
            }
            popup.AppendLine();
        }
        popup.AppendLine();
        
        foreach (var spell in monsterConfig.SpellConfig)
        {
            
            SpellKind spellKind = spell.SpellKind;
            SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spellKind, true);
            Spell spellMono = prefab.GetComponent<Spell>();

            SpellLevelConfig levelSpellConfig = null;
            // Spell values are built for the current level when the unit is owned.
            if (currentLevel > 0) {
                levelSpellConfig = spell.MakeLevel(currentLevel, currentHeroLevel);
            }

            SpellLevelConfig nextSpellConfig = null;
            // Next-level spell values are built only while the next level is within the cap.
            if (nextLevel <= maxLevel)
            {
                nextSpellConfig = spell.MakeLevel(nextLevel, currentHeroLevel);
            }
            List<KeyValuePair<string, string>> spell_part = null;
            List<KeyValuePair<string, string>> newSpell_part = null;

            if (levelSpellConfig != null)
            {
                spell_part = spellMono.ToPopup(levelSpellConfig, spellKind);
            }
            if(nextSpellConfig != null)
            {
                newSpell_part = spellMono.ToPopup(nextSpellConfig, spellKind);
            }
            // The row count follows the current spell list when there is one, otherwise the
            // next-level list.
            int arraySize = spell_part != null ? spell_part.Count : newSpell_part.Count;
            if (arraySize == 0)
            {
                continue;
            }

            popup.Append ("[ffff00]").Append(Localization.Localize (spellKind.ToString ())).Append ("[-]\n");
            for (int i = 0; i < arraySize; ++i)
            {
                if(spell_part == null)
                {
                    var pair_ = newSpell_part[i];
                    popup.AppendLine(string.Format(pair_.Key, pair_.Value));
                }
                else if(newSpell_part == null)
                {
                    var pair = spell_part[i];
                    popup.Append (string.Format (pair.Key, pair.Value)).AppendLine ();
                }
                else
                {
                    var pair = spell_part[i];
                    var pair_new = newSpell_part[i];
                    string nextSpellText = string.Empty;
                    float spell1, spell2;

                    // Numeric values show the difference rounded to 3 decimals; for example, 1.5
                    // to 2.25 gives (+0.75). A negative difference carries its own minus sign, and
                    // zero adds nothing. Non-numeric values show the new value only when it
                    // changed.
                    if (float.TryParse(pair.Value, out spell1) && float.TryParse(pair_new.Value, out spell2))
                    {
                        float dif = (float)Math.Round((Decimal)(spell2 - spell1), 3);
                        if(dif > 0) nextSpellText = " [right] [ffff00]" + pair_new.Value + "[-] [008800](+" + dif + ")[-]";
                        else if(dif < 0) nextSpellText = " [right] [ffff00]" + pair_new.Value + "[-] [008800](" + dif + ")[-]";
                    }
                    else if (pair.Value != pair_new.Value)
                        nextSpellText = " [right] [ffff00]" + pair_new.Value + "[-]";
                    popup.Append (string.Format (pair.Key, pair.Value)).Append (nextSpellText).Append ("\n");
                }
            }
            popup.AppendLine();
        }
        popupDescr = popup.ToString ();
    }

    /// <summary>
    /// Spawns an ArtifactPopup under the center panel, using the upgrade texts for levels above 1
    /// and the unlock texts otherwise. Dependencies are updated when it closes, which is why the
    /// buy methods skip that step when they show this popup.
    /// </summary>
    private void ShowSharePopup()
    {
        var popup = NGUITools.AddChild(GuiBase.PanelCenter, ingamePopupPrefab.gameObject).GetComponent<ArtifactPopup>();
        popup.StartAnimation();
        popup.SetUnit(monsterKind, currentLevel);
        if(currentLevel > 1) popup.SetText(ArtifactPopup.PopupType.MonsterUpgrade, Localization.Localize("UnitUpgradeDone"), string.Format(Localization.Localize("UnitUpgradeDoneDescr")), "sharpen-blue", false, false);
        else popup.SetText(ArtifactPopup.PopupType.MonsterUnlock, Localization.Localize("UnitUnlockDone"), string.Format(Localization.Localize("UnitUnlockDoneDescr")), "sharpen-orange", false, false);
        popup.onClose = () => {DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(monsterKind), currentLevel);};
    }
    
}
