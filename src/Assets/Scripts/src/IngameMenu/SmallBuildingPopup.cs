/*
 * Shows the purchase popup for one building: the same title, header and stat columns as the info
 * popup, plus gold and ruby buttons that unlock or upgrade it. SetBuildingKind runs
 * UpdatePopupContents, which re-reads levels, cost and configs from localPlayer and derives an
 * unlock button state. From that state it picks button colors, header and button labels, and the
 * stat column compares the current and next level side by side. Each buy handler re-derives the
 * state before acting. After a successful purchase it saves to the server, refreshes the whole
 * popup, then shows a share popup for a first unlock or otherwise updates dependent buttons.
 */
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SmallBuildingPopup : DefaultSmallPopup
{
  
    private BuildingKind buildingKind;
    private BuildingConfig buildingConfig;
    private BuildingLevelConfig buildingLevelConfig;
    private BuildingLevelConfig buildingCurrentLevelConfig;
    private BuildingRole buildingRole;

    public void SetBuildingKind(BuildingKind buildingKind)
    {
        this.buildingKind = buildingKind;
        buildingRole = BuildingsSetup.GetBuildingRole(buildingKind);
        UpdatePopupContents();
    }



    /// <summary>
    /// Decides the button state from freshly loaded configs. Example with max level 5 and current
    /// level 2: all requirements met and enough gold gives Upgrade if unlocked, Unlock if not. Only
    /// some requirements met gives LockedReqs, and none met gives LockedReqsAll. At level 5 the
    /// state is MaxLevel. A level above the maximum, or a maximum of zero or less, throws.
    /// </summary>
    void GetButtonState()
    {
        SetConfigs();
        if (maxLevel > 0)
        {
            if (currentLevel < maxLevel)
            {
                // Requirements are checked before gold, so a player missing both gets a locked
                // state rather than a NoMoney state.
                if (buildingConfig.Reqs.Fits(localPlayer))
                {
                    if (localPlayer.EnoughGold(upgradeCost))
                    {
                        if (localPlayer.IsUnlocked(buildingKind))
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
                        if (localPlayer.IsUnlocked(buildingKind))
                        {
                            unlockButtonState = UnlockButtonState.UpgradeNoMoney;
                        }
                        else
                        {
                            unlockButtonState = UnlockButtonState.UnlockNoMoney;
                        }
                    }
                }
                else if (buildingConfig.Reqs.FitsAtLeastOne(localPlayer))
                {
                    unlockButtonState = UnlockButtonState.LockedReqs;
                }
                else
                {
                    unlockButtonState = UnlockButtonState.LockedReqsAll;
                }
            }
            else
            {
                unlockButtonState = UnlockButtonState.MaxLevel;
                if (maxLevel < currentLevel)
                    throw new System.Exception("Building already [ff0000]GREATER than max level: " + currentLevel
                        +"/"+maxLevel+"[-]\n");
            }
        }
        else
        {
            throw new System.Exception("Alarmo!!! maxlevel for " + buildingKind + "==0! Pipec!");
        }
    }

    /// <summary>
    /// Reads everything again on each call, so purchases made since the last refresh show up. When
    /// the next level is beyond the maximum, buildingLevelConfig and upgradeCost are left untouched
    /// and keep whatever they held before.
    /// </summary>
    void SetConfigs()
    {
        // Renames this GameObject after the building kind.
        transform.name = buildingKind.ToString();
        maxLevel = BuildingsSetup.GetMaxLevel(buildingKind);
        currentLevel = localPlayer.GetBuildingUnlockedLevel(buildingKind);
        currentHeroLevel = localPlayer.CurrentHeroLevel;
        nextLevel = localPlayer.GetNextUpgradeLevel(buildingKind);
        if (nextLevel <= maxLevel)
        {
            buildingLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, nextLevel);
            upgradeCost = (int)buildingLevelConfig.ResearchUnlockCost;
        }
        if (currentLevel > 0)
        {
            buildingCurrentLevelConfig = BuildingsSetup.GetBuildingLevelConfig
                (buildingKind, currentLevel); 
        }
        buildingConfig = BuildingsSetup.GetBuildingConfig(buildingKind);
    }

    void UpdatePopupContents()
    {
        GetButtonState();
        SetPopupDescription();

        if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
        {
            Utils.SetEnabled(HeaderIconObject.transform, true);
            UIEventListener.Get(HeaderIconObject.gameObject).onClick = (a) =>
            {
                if (currentLevel > 1)
                    Session.IntegrationService.ShareUpgrade(buildingKind, currentLevel);
                else
                    Session.IntegrationService.ShareUnlock(buildingKind);
            };
        }
        else
        {
            Utils.SetEnabled(HeaderIconObject.transform, false);
        }

        // The ruby price is derived from the gold cost, so both buttons quote the same purchase.
        int rubiesPrice = IntegrationService.GetGoldCostInRubies(upgradeCost);

        string header = Localization.Localize(buildingKind.ToString());
        string gold = string.Format(Localization.Localize("Upgrade"), upgradeCost);
        string ruby = string.Format(Localization.Localize("UpgradeForRuby"), rubiesPrice);

        // The state goes through three switches. The first picks the color shared by both buttons
        // (Red when no case matches) and sets the max-level header. The second writes the upgrade
        // header. The third switches labels and header to unlock wording.
        SmallPopupButton.ButtonType type = SmallPopupButton.ButtonType.Red;
        switch (unlockButtonState)
        {
            case UnlockButtonState.LockedReqsAll:
                type = SmallPopupButton.ButtonType.Removed;
                break;
            case UnlockButtonState.LockedReqs:
                type = SmallPopupButton.ButtonType.Red;
                break;
            case UnlockButtonState.Unlock:
                type = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.Upgrade:
                type = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.MaxLevel:
                type = SmallPopupButton.ButtonType.Removed;
                header = string.Format(Localization.Localize("BuildingMaxLevel"), 
                        Localization.Localize(buildingKind.ToString()), maxLevel);
                break;
            case UnlockButtonState.UpgradeNoMoney:
                type = SmallPopupButton.ButtonType.Green;
                break;
            case UnlockButtonState.UnlockNoMoney:
                type = SmallPopupButton.ButtonType.Green;
                break;
        }

        switch (unlockButtonState)
        {
            case UnlockButtonState.Upgrade:
            case UnlockButtonState.UpgradeNoMoney:
                // A maximum of int.MaxValue marks an endless building, whose header leaves out the
                // max level: "2 to 3 of 5" becomes "2 to 3".
                if (maxLevel < int.MaxValue)
                {
                    header = string.Format(Localization.Localize("UpgradeBuilding"),
                        Localization.Localize(buildingKind.ToString()), currentLevel,
                        nextLevel, maxLevel);
                }
                else
                {
                    header = string.Format(Localization.Localize("UpgradeBuildingEndless"),
                        Localization.Localize(buildingKind.ToString()),
                        currentLevel,
                        nextLevel);
                }
             break;
        }

        switch (unlockButtonState)
        {
            case UnlockButtonState.Unlock:
            case UnlockButtonState.UnlockNoMoney:
                gold = string.Format(Localization.Localize("Unlock"), upgradeCost);
                ruby = string.Format(Localization.Localize("UnlockForRuby"), rubiesPrice);
                header = string.Format(Localization.Localize("UnlockingBuilding"), Localization.Localize(buildingKind.ToString()));
                break;
        }


        // The handlers are assigned rather than added, so repeated refreshes do not stack
        // duplicate click handlers.
        UIEventListener.Get(buttonUpgradeRuby).onClick = BuyForRubies;
        UIEventListener.Get(buttonUpgrade).onClick = BuyForGold;
        UILabel upgradeRubyLabel = buttonUpgradeRuby.transform.Find("ButtonLabel").GetComponent<UILabel>();
        upgradeRubyLabel.text = string.Format(ruby, rubiesPrice);
        SmallPopupButton.SetButtonColor(type, upgradeRubyLabel, buttonUpgradeRuby.transform.Find("ButtonBg").GetComponent<UISprite>(),
                buttonUpgradeRuby.transform);

        UILabel upgradeLabel = buttonUpgrade.transform.Find("ButtonLabel").GetComponent<UILabel>();
        upgradeLabel.text = gold;
        SmallPopupButton.SetButtonColor(type, upgradeLabel, buttonUpgrade.transform.Find("ButtonBg").GetComponent<UISprite>(),
                buttonUpgrade.transform);

        SetContents(header, Utils.GetSpriteName(buildingKind, "icon90"),
                Localization.Localize(buildingKind.ToString()), Localization.Localize(buildingKind + "DescriptionMedium"),
                new string[] {buildingConfig.ToPopup(localPlayer), popupDescr}); 
    }

    void BuyForGold(GameObject go)
    {
        // Re-derives the state from the player's current gold and levels, so a label drawn earlier
        // cannot decide the purchase.
        GetButtonState();
        bool showGoldPopup = false;
        switch (unlockButtonState)
        {
            case UnlockButtonState.UpgradeNoMoney:
                showGoldPopup = true;
                break;
            case UnlockButtonState.UnlockNoMoney:
                showGoldPopup = true;
                break;
        }

        if (showGoldPopup)
        {
            // The gold window receives two callbacks: one refreshes this popup, the other retries
            // this same purchase with the same button.
            GuiBase.OpenGoldPaymentWindow(upgradeCost, "YouNeedMoreGoldDescr2", new Action(UpdatePopupContents),
                () => { BuyForGold(go); });
        }
        else if (localPlayer.UpgradeBuilding(buildingRole, 0))
        {
            // UpgradeBuilding gets zero here and the ruby price in BuyForRubies. A true result
            // leads to a save, success particles and a refresh.
            Session.SaveToServer(false, true);
            RunSuccessParticles(buttonUpgrade);
            UpdatePopupContents();

            // currentLevel is already the post-purchase level, because UpdatePopupContents ran
            // SetConfigs again. Level 1 means a first unlock, and its share popup updates
            // dependencies when it is closed.
            if (currentLevel == 1)
                ShowSharePopup();
            else
                DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(buildingKind), currentLevel);
        }
        else
        {
            // Any false result, including locked-requirement states that reach this path, ends in
            // a cannot-upgrade message.
            SmallPopup.CallSmallPopup(transform, Localization.Localize("CannotUpgrade"), 
                Utils.GetSpriteName(buildingKind, "icon90"), string.Empty,
                string.Format(Localization.Localize("CannotUpgradeBuilding"), Localization.Localize(buildingKind.ToString())));
        }
    }


    void BuyForRubies(GameObject go)
    {
        GetButtonState();
        // Computed after GetButtonState so the price matches the freshly loaded upgrade cost.
        int rubiesPrice = IntegrationService.GetGoldCostInRubies(upgradeCost);

        if (localPlayer.UpgradeBuilding(buildingRole, rubiesPrice))
        {
            Session.SaveToServer(false, true);
            RunSuccessParticles(buttonUpgradeRuby);
            UpdatePopupContents();
            
            if (currentLevel == 1)
                ShowSharePopup();
            else
                DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(buildingKind), currentLevel);
        }
        else
        {
            // Any false result from UpgradeBuilding opens the payment window, which refreshes this
            // popup through the callback.
            GuiBase.OpenPaymentWindow(new Action(UpdatePopupContents));
        }
    }


    void SetPopupDescription()
    {
        // Builds the stat column as a comparison between the current and next level. A locked
        // building (no current level) shows only next-level rows, and a building at max level
        // shows only current rows. Otherwise rows are paired by index, so both lists are expected
        // to hold the same stats in the same order.
        StringBuilder sb = new StringBuilder(1024);

        List<KeyValuePair<string, string>> level = null, next = null;
        if (currentLevel > 0)
        {
            level = buildingCurrentLevelConfig.ToPopup();
            level.AddRange(buildingCurrentLevelConfig.UnitLevelConfig.ToPopupList());
        }
        if (nextLevel <= maxLevel)
        {
            next = buildingLevelConfig.ToPopup();
            next.AddRange(buildingLevelConfig.UnitLevelConfig.ToPopupList());
        }

        // The row count comes from the current-level list when it exists, otherwise from the
        // next-level list.
        int level_count = level != null ? level.Count: next.Count;
        for (int i = 0; i < level_count; ++i)
        {
            if (level == null)
            {
                KeyValuePair<string, string> kv = next[i];
                sb.Append(String.Format(kv.Key, kv.Value)).Append("\n");
            }
            else if (next == null)
            {
                KeyValuePair<string, string> kv = level[i];
                sb.Append(String.Format(kv.Key, kv.Value)).Append("\n");
            }
            else
            {
                KeyValuePair<string, string> curKv = level[i];
                KeyValuePair<string, string> nextKv = next[i];
                float curV, nextV;
                string kvex = string.Empty;
                // Numeric pairs show the next value and the rounded change. Current 10 and next
                // 12.5 prints the current row with 12.5 right-aligned and (+2.5). A drop from 3 to
                // 2.75 shows (-0.25), and equal values add nothing. Text values show only the next
                // value, and only when it differs.
                if (float.TryParse(curKv.Value, out curV) && float.TryParse(nextKv.Value, out nextV))
                {
                    // The difference passes through decimal and three-place rounding, so tiny
                    // float residue from the subtraction neither prints as a long fraction nor
                    // turns an equal pair into a visible change.
                    float value = (float)Math.Round((decimal)(nextV - curV), 3);
                    if (value > 0)
                        kvex = " [right] [ffff00]" + nextKv.Value + "[-] [008800](+" + value + ")[-]";
                    else if(value < 0)
                        kvex = " [right] [ffff00]" + nextKv.Value + "[-] [008800](" + (value) + ")[-]";
                }
                else if (curKv.Value != nextKv.Value)
                {
                    kvex = " [right] [ffff00]" + nextKv.Value + "[-]";
                }
                sb.Append(String.Format(curKv.Key, curKv.Value)).Append(kvex).Append("\n");
            }
        }
        sb.AppendLine();

        // Spells use the same current/next pairing, each under a colored heading. A spell with no
        // rows at either level is skipped.
        foreach (SpellConfig spellConfig in buildingConfig.SpellConfig)
        {
            SpellKind spellKind = spellConfig.SpellKind;
            SpellPrefabConfig prefabConfig = PrefabLibrary.GetSpellPrefabConfig(spellKind);
            Spell spell = prefabConfig.GetComponent<Spell>();

            SpellLevelConfig curLevelConfig = null;
            if (currentLevel > 0)
                curLevelConfig = spellConfig.MakeLevel(currentLevel);
            SpellLevelConfig nextLevelConfig = null;
            if (nextLevel <= maxLevel)
                nextLevelConfig = spellConfig.MakeLevel(nextLevel);
            List<KeyValuePair<string, string>> curLevel = null, next1 = null;
            if (curLevelConfig != null)
            {
                curLevel = spell.ToPopup(curLevelConfig, spellKind);
            }
            if (nextLevelConfig != null)
            {
                next1 = spell.ToPopup(nextLevelConfig, spellKind);
            }

            // Counted from the current-level rows when present, otherwise from the next-level
            // rows.
            int count = curLevel != null ? curLevel.Count: next1.Count;
            if (count == 0)
                continue;
                
            sb.Append("[ffff00]").Append(Localization.Localize(spellKind.ToString())).Append("[-]\n");
            for (int i = 0; i < count; ++i)
            {
                if (curLevel == null)
                {
                    KeyValuePair<string, string> kv = next1[i];
                    sb.Append(String.Format(kv.Key, kv.Value)).Append("\n");
                }
                else if (next1 == null)
                {
                    KeyValuePair<string, string> kv = curLevel[i];
                    sb.Append(String.Format(kv.Key, kv.Value)).Append("\n");
                }
                else
                {
                    KeyValuePair<string, string> curKv = curLevel[i];
                    KeyValuePair<string, string> nextKv = next1[i];
                    float curV, nextV;
                    string kvex = string.Empty;
                    if (float.TryParse(curKv.Value, out curV) && float.TryParse(nextKv.Value, out nextV))
                    {
                        float value = (float)Math.Round((decimal)(nextV - curV), 3);
                        if (value > 0)
                            kvex = " [right] [ffff00]" + nextKv.Value + "[-] [008800](+" + value + ")[-]";
                        else if(value < 0)
                            kvex = " [right] [ffff00]" + nextKv.Value + "[-] [008800](" + (value) + ")[-]";
                    }
                    else if (curKv.Value != nextKv.Value)
                    {
                        kvex = " [right] [ffff00]" + nextKv.Value + "[-]";
                    }
                    sb.Append(String.Format(curKv.Key, curKv.Value)).Append(kvex).Append("\n");
                }
            }
            sb.Append("\n");
        }

        popupDescr = sb.ToString();
    }

    void ShowSharePopup()
    {
        // Creates the artifact popup under the center panel. currentLevel above 1 picks the
        // upgrade text and sprite; otherwise the unlock ones are used.
        ArtifactPopup popup = NGUITools.AddChild(GuiBase.PanelCenter, ingamePopupPrefab.gameObject).GetComponent<ArtifactPopup>();
        popup.StartAnimation();
        popup.SetBuilding(buildingKind, currentLevel);
        
        if (currentLevel > 1)
            popup.SetText(ArtifactPopup.PopupType.BuildingUpgrade,
                      Localization.Localize("BuildingUpgradeDone"),
                      string.Format(Localization.Localize("BuildingUpgradeDoneDescr")),
                      "sharpen-blue", false, false);
        else
            popup.SetText(ArtifactPopup.PopupType.BuildingUnlock,
                      Localization.Localize("BuildingUnlockDone"),
                      string.Format(Localization.Localize("BuildingUnlockDoneDescr")),
                      "sharpen-orange", false, false);

        // Dependent buttons are updated only when this popup closes. The buy handlers rely on this
        // for a first unlock, which takes this path instead of updating directly.
        popup.onClose = () =>
        {
            DefaultUnlockButton.UpdateDependenciesGeneric(new SomeKind(buildingKind), currentLevel);
        };
    }
}
