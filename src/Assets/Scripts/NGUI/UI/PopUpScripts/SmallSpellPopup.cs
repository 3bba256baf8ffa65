/*
 * Shows the unlock or upgrade window for one spell: its stats at the current and next level, the
 * price in gold and rubies, a share action and two purchase buttons. SetSpellKind triggers
 * UpdatePopupContents. That method first reloads levels and configs and picks a button state in
 * GetButtonState, then builds the stats text in SetPopupDescription, and finally sets titles,
 * button styles and click handlers. The purchase handlers re-evaluate the state, upgrade the
 * spell, save to the server and refresh the window. They then either show a share popup after a
 * first unlock or update dependent buttons. Levels, costs, the state and the two buttons are
 * fields not declared here, shared by all these methods.
 */
using UnityEngine;
using System;

public class SmallSpellPopup : DefaultSmallPopup
{
    SpellKind spellKind;
    SpellConfig spellConfig;
    SpellLevelConfig spellLevelConfig;
    /// <summary>
    /// Config of the level the player already has; it is loaded only when that level is above 0.
    /// SetPopupDescription compares stats only when both this and spellLevelConfig are set.
    /// </summary>
    SpellLevelConfig spellCurrentLevelConfig;
    SpellPrefabConfig spellPrefabConfig;
    Spell spell;

    /// <summary>
    /// Entry point: everything else is recomputed from the kind, and the purchase handlers act on
    /// it.
    /// </summary>
    internal void SetSpellKind(SpellKind kind)
    {
        spellKind = kind;
        UpdatePopupContents();
    }

    /// <summary>
    /// Classifies the spell into one state. Below max level with all requirements met, it gives
    /// Unlock or Upgrade depending on whether the player already has the spell, or their NoMoney
    /// variants when gold is short. Unmet requirements give LockedReqs if at least one is met and
    /// LockedReqsAll if none are. At max level it gives MaxLevel.
    /// </summary>
    private void GetButtonState()
    {
        SetConfigs();
		
        // A max level of 0 is treated as a config error and throws.
        if (maxLevel > 0)
        {
            if (currentLevel < maxLevel)
            {
                if (spellConfig.Reqs.Fits(localPlayer))
                {
                    // upgradeCost here is the value stored by the last SetPopupDescription call,
                    // which UpdatePopupContents runs after this method.
                    if (localPlayer.EnoughGold(upgradeCost))
                    {
                        if (localPlayer.IsUnlocked(spellKind))
                        {
                            unlockButtonState = UnlockButtonState.Upgrade;
                        }
                        else
                        {
                            unlockButtonState = UnlockButtonState.Unlock;
                        }
                    }
                    else
                    {
                        if (localPlayer.IsUnlocked(spellKind))
                        {
                            unlockButtonState = UnlockButtonState.UpgradeNoMoney;
                        }
                        else
                        {
                            unlockButtonState = UnlockButtonState.UnlockNoMoney;
                        }
                    }
                }
                else
                {
                    if (spellConfig.Reqs.FitsAtLeastOne(localPlayer))
                    {
                        unlockButtonState = UnlockButtonState.LockedReqs;
                    }
                    else
                    {
                        unlockButtonState = UnlockButtonState.LockedReqsAll;
                    }
                }
            }
            else
            {
                unlockButtonState = UnlockButtonState.MaxLevel;
                // The state is already MaxLevel when a level above max throws.
                if (maxLevel < currentLevel)
                {
                    throw new Exception("Spell already [ff0000]GREATER than max level: " + currentLevel + "/" + maxLevel + "[-]\n");
                }
            }
        }
        else
        {
            throw new Exception("Alarmo!!! maxlevel for " + spellKind + "==0! Pipec!");
        }
    }

    private void SetConfigs()
    {
        // A spell missing from the player's level table counts as level 0, meaning not yet
        // unlocked.
        currentLevel = localPlayer.HeroSpellLevel.ContainsKey(spellKind) ? localPlayer.HeroSpellLevel[spellKind].GetValue() : 0;
        currentHeroLevel = localPlayer.CurrentHeroLevel;
        nextLevel = localPlayer.GetNextUpgradeLevel(spellKind);
        maxLevel = SpellsSetup.GetMaxLevel(spellKind);
		
        // In endless mode the max level becomes int.MaxValue, so the spell always counts as below
        // max. UpdatePopupContents picks the endless upgrade title by comparing against
        // int.MaxValue.
        if(localPlayer.IsEndlessUnlocked())
		{
			maxLevel = int.MaxValue;
		}
		
        spellConfig = SpellsSetup.GetSpellConfig(spellKind);
        spellPrefabConfig = PrefabLibrary.GetSpellPrefabConfig(spellKind, true);
        // The Spell component on the prefab turns level configs into stat lines in
        // SetPopupDescription.
        spell = spellPrefabConfig.GetComponent<Spell>();
    }

    void UpdatePopupContents()
    {
        UnityEngine.Debug.Log("Activate!!");
        GetButtonState();

        SetPopupDescription();

        // The header icon works as a share button only when an integration service exists and can
        // share. It shares an upgrade for levels above 1 and an unlock otherwise.
        if(Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
        {
            Utils.SetEnabled(HeaderIconObject.transform, true);
            UIEventListener.Get(HeaderIconObject.gameObject).onClick = delegate
            {
                if(currentLevel > 1)
                {
                    Session.IntegrationService.ShareUpgrade(spellKind, currentLevel);
                }
                else
                {
                    Session.IntegrationService.ShareUnlock(spellKind);
                }
            };
        }
        else
        {
            Utils.SetEnabled(HeaderIconObject.transform, false);
        }

        // The ruby price is derived from the gold cost of the next step.
        int nextUpdateCostInRubies = IntegrationService.GetGoldCostInRubies(upgradeCost);

        string dialogTitle = Localization.Localize(spellKind.ToString());
        string buttonTitle = string.Format(Localization.Localize("Upgrade"), upgradeCost);
        string buttonRubiesTitle = string.Format(Localization.Localize("UpgradeForRuby"), nextUpdateCostInRubies);
        SmallPopupButton.ButtonType buttonType = SmallPopupButton.ButtonType.Red;

        // The state is mapped in three passes. This one picks the button style and the max-level
        // title: Removed for MaxLevel and LockedReqsAll, Red for LockedReqs, and green for every
        // buyable state even without enough money. The next two passes override the title and
        // button texts for the upgrade and unlock states.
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
                dialogTitle = string.Format(Localization.Localize("SpellMaxLevel"), Localization.Localize(spellKind.ToString()), maxLevel);
                break;
            case UnlockButtonState.UpgradeNoMoney:
                buttonType = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.UnlockNoMoney:
                buttonType = SmallPopupButton.ButtonType.Green;
                break;
            default:
                break;
        }

        switch (unlockButtonState)
        {
            case UnlockButtonState.Upgrade:
            case UnlockButtonState.UpgradeNoMoney:
                // Endless mode sets max level to int.MaxValue, so the title without a max level is
                // used.
                if(maxLevel < int.MaxValue)
                {
                    dialogTitle = string.Format(Localization.Localize("UpgradeSpell"), Localization.Localize(spellKind.ToString()), currentLevel, nextLevel, maxLevel);
                }
                else
                {
                    dialogTitle = string.Format(Localization.Localize("UpgradeSpellEndless"), Localization.Localize(spellKind.ToString()), currentLevel, nextLevel);                    
                }
                break;
        }
        switch(unlockButtonState)
        {
            case UnlockButtonState.Unlock:
            case UnlockButtonState.UnlockNoMoney:
                // Unlock states use their own button texts and title, formatted with the same gold
                // and ruby costs.
                buttonTitle = string.Format(Localization.Localize("Unlock"), upgradeCost);
                buttonRubiesTitle = string.Format(Localization.Localize("UnlockForRuby"), nextUpdateCostInRubies);

                dialogTitle = string.Format(Localization.Localize("UnlockingSpell"), Localization.Localize(spellKind.ToString()));
                break;
        }


        // Handlers are reassigned on every refresh, replacing the previous ones rather than adding
        // to them.
        UIEventListener.Get(buttonUpgradeRuby).onClick = BuyForRubies;
        UIEventListener.Get(buttonUpgrade).onClick = BuyForGold;

        UILabel buttonUpdateRubyLabel = buttonUpgradeRuby.transform.FindChild("ButtonLabel").GetComponent<UILabel>();
        buttonUpdateRubyLabel.text = string.Format(buttonRubiesTitle, nextUpdateCostInRubies);
        // Removed destroys both button objects, and Red switches off their colliders, so the
        // locked states get no purchase clicks.
        SmallPopupButton.SetButtonColor(buttonType, buttonUpdateRubyLabel, buttonUpgradeRuby.transform.FindChild("ButtonBg").GetComponent<UISprite>(), buttonUpgradeRuby.transform);

        UILabel buttonUpdateLabel = buttonUpgrade.transform.FindChild("ButtonLabel").GetComponent<UILabel>();
        buttonUpdateLabel.text = buttonTitle;
        SmallPopupButton.SetButtonColor(buttonType, buttonUpdateLabel, buttonUpgrade.transform.FindChild("ButtonBg").GetComponent<UISprite>(), buttonUpgrade.transform);

        // Passes the icon, the localized name and description, and two text blocks: the spell
        // config's popup text and the stats text built by SetPopupDescription.
        SetContents(dialogTitle, Utils.GetSpriteName(spellKind, "icon90", 0), Localization.Localize(spellKind.ToString()), Localization.Localize(spellKind + "_Desc"), new[] { spellConfig.ToPopup(localPlayer), popupDescr });
    }

    private void BuyForGold(GameObject go)
    {
        // Recomputes the state so the decision uses the player's gold at click time rather than
        // when the window was drawn.
        GetButtonState();
        bool noMoney = false;
        switch (unlockButtonState)
        {
            case UnlockButtonState.UpgradeNoMoney:
            case UnlockButtonState.UnlockNoMoney:
                noMoney = true;
                break;
        }

        if (noMoney)
        {
            // Short on gold opens the gold payment window, passing UpdatePopupContents and a retry
            // of this same purchase as callbacks.
            GuiBase.OpenGoldPaymentWindow(upgradeCost, "YouNeedMoreGoldDescr2", UpdatePopupContents, delegate { BuyForGold(go); });
        }
        else if (localPlayer.UpgradeSpell(spellKind))
        {
            Session.SaveToServer(notifyFriends: false, manual: true);
            RunSuccessParticles(buttonUpgrade);
            // UpdatePopupContents reloads currentLevel, so the check below sees the new level: 1
            // means the spell was just unlocked.
            UpdatePopupContents();
            if (currentLevel == 1)
            {
                ShowSharePopup();
            }
            else
            {
                // For later upgrades, dependent buttons are updated at once; after an unlock this
                // waits until the share popup closes.
                DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(spellKind), currentLevel);
            }
        }
        else
        {
            // No buttons are passed, so CallSmallPopup shows only a centred message when the UI
            // exists.
            SmallPopup.CallSmallPopup(transform, Localization.Localize("CannotUpgrade"), Utils.GetSpriteName(spellKind, "icon90", 0), string.Empty, string.Format(Localization.Localize("CannotUpgradeSpell"), Localization.Localize(spellKind.ToString())));
        }
    }

    private void BuyForRubies(GameObject go)
    {
        GetButtonState();
        // There is no NoMoney branch here. A failed ruby upgrade opens the general payment window
        // with UpdatePopupContents as its callback.
        int rubyCost = IntegrationService.GetGoldCostInRubies(upgradeCost);

        if (localPlayer.UpgradeSpell(spellKind, rubyCost))
        {
            Session.SaveToServer(notifyFriends: false, manual: true);
            RunSuccessParticles(buttonUpgradeRuby);
            UpdatePopupContents();
            if (currentLevel == 1)
            {
                ShowSharePopup();
            }
            else
            {
                DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(spellKind), currentLevel);
            }
        }
        else
        {
            GuiBase.OpenPaymentWindow(UpdatePopupContents);
        }
    }

    private void SetPopupDescription()
    {
        // The stats text is rebuilt from scratch on each refresh.
        popupDescr = string.Empty;

        if (currentLevel > 0)
        {
            spellCurrentLevelConfig = SpellsSetup.GetSpellLevelConfig(spellKind, localPlayer.HeroMonster, currentLevel, localPlayer.CurrentHeroLevel);
        }

        if (nextLevel <= maxLevel)
        {
            spellLevelConfig = SpellsSetup.GetSpellLevelConfig(spellKind, localPlayer.HeroMonster, nextLevel, localPlayer.CurrentHeroLevel);
            upgradeCost = localPlayer.GetNextSpellUpgradeCost(spellKind);
        }
        else
        {
            // Beyond max level the next-level config is still loaded, but the cost is set to -1.
            spellLevelConfig = SpellsSetup.GetSpellLevelConfig(spellKind, localPlayer.HeroMonster, nextLevel, localPlayer.CurrentHeroLevel);
            upgradeCost = -1;
        }

        // Each list holds format and value pairs. With only one list, its lines are printed as
        // they are, so nextPopup must exist when currentPopup does not. With both, they are walked
        // in step by the current list's length, so they must line up entry for entry.
        var currentPopup = (spellCurrentLevelConfig != null) ? spell.ToPopup(spellCurrentLevelConfig, spellKind) : null;
        var nextPopup = (spellLevelConfig != null) ? spell.ToPopup(spellLevelConfig, spellKind) : null;

        var lineCount = (currentPopup != null ? currentPopup.Count : nextPopup.Count);

        for (int i = 0; i < lineCount; i++)
        {
            if (currentPopup == null)
            {
                var nextValue = nextPopup[i];
                popupDescr += string.Format(nextValue.Key, nextValue.Value) + "\n";
            } 
            else if (nextPopup == null)
            {
                var currentValue = currentPopup[i];
                popupDescr += string.Format(currentValue.Key, currentValue.Value) + "\n";
            }
            else
            {
                var currentValue = currentPopup[i];
                var nextValue = nextPopup[i];

                float currentVal, nextVal;
                string addStr = string.Empty;

                //you can compare them, so they are numerical values
                if(float.TryParse(currentValue.Value, out currentVal)
                    && float.TryParse(nextValue.Value, out nextVal))
                {
                    // The difference is rounded to three decimals through decimal. For example,
                    // current 1.5 and next 2 give 0.5, appended as the next value in yellow and
                    // +0.5 in green. A drop keeps its own minus sign, and no change appends
                    // nothing.
                    var val = (float)Math.Round((decimal)(nextVal - currentVal), 3);

                    if(val > 0)
                    {
                        addStr = " [right] [ffff00]" + nextValue.Value + "[-] [008800](+" + val + ")[-]";
                    }
                    else if(val < 0)
                    {
                        addStr = " [right] [ffff00]" + nextValue.Value + "[-] [008800](" + val + ")[-]";

                    }
                    else //==0
                    {
                        addStr = string.Empty;
                    }
                }
                else //not numerical means compare as string         
                {
                    // Text values add only the new value, and only when it differs from the
                    // current one.
                    if(currentValue.Value != nextValue.Value)
                    {
                        addStr = " [right] [ffff00]" + nextValue.Value + "[-]";
                    }
                }

                popupDescr += string.Format(currentValue.Key, currentValue.Value) + string.Empty + addStr + "\n";
            }
        }
    }

    void ShowSharePopup()
    {
        // The share popup is built from ingamePopupPrefab under the centre panel. In this class it
        // is only opened when currentLevel is 1, so the unlock texts are the ones shown.
        ArtifactPopup ap = NGUITools.AddChild(GuiBase.PanelCenter, ingamePopupPrefab.gameObject).GetComponent<ArtifactPopup>();
        ap.StartAnimation();
        ap.SetSpell(spellKind, currentLevel);

        if (currentLevel > 1)
        {
            ap.SetText(ArtifactPopup.PopupType.SpellUpgrade, Localization.Localize("SpellUpgradeDone"), string.Format(Localization.Localize("SpellUpgradeDoneDescr")), "sharpen-blue");
        }
        else
        {
            ap.SetText(ArtifactPopup.PopupType.SpellUnlock, Localization.Localize("SpellUnlockDone"), string.Format(Localization.Localize("SpellUnlockDoneDescr")), "sharpen-orange");
        }
        
        // Dependent buttons are updated only once the share popup is closed.
        ap.onClose = delegate
        {
            DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(spellKind), currentLevel);
        };
    }
}
