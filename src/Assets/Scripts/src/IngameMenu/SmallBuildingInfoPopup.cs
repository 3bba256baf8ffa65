/*
 * Shows a read-only info popup for one building at one level: a title, a header with level and
 * icon, a medium description, and two text columns holding the building's general stats and the
 * level's stat and spell rows. Callers set the player, optionally a level, then the building kind.
 * SetBuildingKind rebuilds everything at once, so the player and level must already be in place.
 * UpdatePopupContents loads configs, writes the stat text into popupDescr, wires the share button,
 * and hands everything to SetContents. SetContents lays out title, header and text, then resizes
 * the popup and its clipping panel.
 */
using System.Text;
using System.Collections.Generic;
using System;
using UnityEngine;

public class SmallBuildingInfoPopup : IngamePopup
{
  

    public UILabel dialogTitle;
    public UISprite dialogTitleBack;
    public UILabel header;
    public UILabel description;
    public UILabel description1;
    public UILabel description2;
    public UILabel description3;
    public UISprite descriptionBack;
    public UISprite Icon;
    public GameObject HeaderIconObject;
    public Transform panelContents;


    public ArtifactPopup ingamePopupPrefab;


    /// <summary>
    /// Level whose stats are shown. Zero means not yet chosen, and SetConfigs then takes the
    /// player's unlocked level, which can itself be zero for a locked building.
    /// </summary>
    protected int currentLevel;
    protected int currentHeroLevel;

    /// <summary>
    /// Stat text built by SetPopupDescription and shown as the second description column.
    /// </summary>
    protected string popupDescr;

    public GameObject leftCornerObject;
    public UITexture leftCornerTexture;
    public VersusImages leftCornerImages;
    /// <summary>
    /// Must be assigned through SetPlayer before SetBuildingKind, because SetConfigs reads the
    /// unlocked level and hero level from it.
    /// </summary>
    protected SessionPlayer localPlayer;

    
    private BuildingKind buildingKind;
    private BuildingConfig buildingConfig;
    /// <summary>
    /// Loaded only when currentLevel is above zero, and SetPopupDescription reads it only under the
    /// same condition.
    /// </summary>
    private BuildingLevelConfig buildingCurrentLevelConfig;
    private BuildingRole buildingRole;

    public void SetBuildingKind(BuildingKind buildingKind)
    {
        this.buildingKind = buildingKind;
        buildingRole = BuildingsSetup.GetBuildingRole(buildingKind);
        // Rebuilds immediately, so a SetLevel call made afterwards changes nothing on screen until
        // the kind is set again.
        UpdatePopupContents();
    }


    public void SetPlayer(SessionPlayer player)
    {
      localPlayer = player;
    }



    public void SetLevel(int newLevel)
    {
        // Levels of zero or below are ignored and the previous value is kept, so an unset level
        // still falls back to the player's unlocked level.
        if (newLevel > 0)
            currentLevel = newLevel;
    }



    void GetButtonState()
    {
        SetConfigs();
    }

    void SetConfigs()
    {
        // Falls back only while no level is set. Once filled, for example with unlocked level 3,
        // later rebuilds keep 3 and do not read the player again.
        if (currentLevel == 0)
            currentLevel = localPlayer.GetBuildingUnlockedLevel(buildingKind);
        currentHeroLevel = localPlayer.CurrentHeroLevel;

        buildingConfig = BuildingsSetup.GetBuildingConfig(buildingKind);
        if (currentLevel > 0)
        {
            buildingCurrentLevelConfig = BuildingsSetup.GetBuildingLevelConfig
                (buildingKind, currentLevel); 
        }
    }

    void UpdatePopupContents()
    {
        GetButtonState();
        SetPopupDescription();

        if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
        {
            Utils.SetEnabled(HeaderIconObject.transform, true);
            // The handler reads currentLevel at click time: level 1 or below shares an unlock,
            // level 2 and above shares an upgrade.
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

        // The localized UnitLevel text is a format string that takes the localized building name
        // as {0} and the level as {1}.
        string newHeader = string.Format(Localization.Localize("UnitLevel"),
                Localization.Localize(buildingKind.ToString()), currentLevel);
        // The first column is the building's general stats and the second is popupDescr; SetText
        // drops either one if it is empty.
        SetContents(newHeader, Utils.GetSpriteName(buildingKind, "icon90"),
                Localization.Localize(buildingKind.ToString()), Localization.Localize(buildingKind + "DescriptionMedium"),
                new string[] {buildingConfig.ToPopup(localPlayer), popupDescr}); 
    }

    void SetPopupDescription()
    {
        StringBuilder sb = new StringBuilder(1024);

        // Level stat rows come first, then the unit's rows. Each key is a format string whose {0}
        // receives the value, one row per line, followed by a blank line. Nothing is written at
        // level zero.
        List<KeyValuePair<string, string>> level = null;
        if (currentLevel > 0)
        {
            level = buildingCurrentLevelConfig.ToPopup();
            level.AddRange(buildingCurrentLevelConfig.UnitLevelConfig.ToPopupList());

            int level_count = level.Count;
            for (int i = 0; i < level_count; ++i)
            {
                KeyValuePair<string, string> kv = level[i];
                sb.Append(String.Format(kv.Key, kv.Value)).Append("\n");
            }
            sb.AppendLine();
        }

        // Each spell gets a heading in NGUI color markup, then its rows for the current level. A
        // spell whose level config is null or yields no rows is skipped, and at level zero every
        // spell is skipped.
        foreach (SpellConfig spellConfig in buildingConfig.SpellConfig)
        {
            SpellKind spellKind = spellConfig.SpellKind;
            SpellPrefabConfig prefabConfig = PrefabLibrary.GetSpellPrefabConfig(spellKind);
            // The spell component on the prefab serves only to turn the level config into
            // key/value rows.
            Spell spell = prefabConfig.GetComponent<Spell>();

            SpellLevelConfig curLevelConfig = null;
            if (currentLevel > 0)
                curLevelConfig = spellConfig.MakeLevel(currentLevel);
            if (curLevelConfig != null)
            {

                List<KeyValuePair<string, string>> curLevel = spell.ToPopup(curLevelConfig, spellKind);

                int count = curLevel.Count;
                if (count == 0)
                    continue;
                    
                sb.Append("[ffff00]").Append(Localization.Localize(spellKind.ToString())).Append("[-]\n");
                for (int i = 0; i < count; ++i)
                {
                    KeyValuePair<string, string> kv = curLevel[i];
                    sb.Append(String.Format(kv.Key, kv.Value)).Append("\n");
                }
                sb.Append("\n");
            }
        }

        popupDescr = sb.ToString();
    }


    /// <summary>
    /// Order matters. SetHeader places the description labels for the icon case, then SetText moves
    /// them again whenever any non-empty description exists, and finishes by resizing to the final
    /// label heights.
    /// </summary>
    internal void SetContents(string newHeader, string headerIconName, string newDialogTitle,
                string textDescription, string[] descriptions)
    {
      
        SetTitle(newDialogTitle);
        SetHeader(newHeader, headerIconName);
        SetText(textDescription, descriptions);
    }

    void SetHeader(string newHeader, string newHeaderIconName)
    {
        header.text = newHeader;

        // An empty icon name hides the icon object and places the three description labels at y
        // 109 instead of 47.
        if (newHeaderIconName != string.Empty)
        {
            Icon.spriteName = newHeaderIconName;
            NGUITools.SetActive(HeaderIconObject, true);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 47);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 47);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 47);
        }
        else
        {
            NGUITools.SetActive(HeaderIconObject, false);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 109);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 109);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 109);
        }
    }


    void SetTitle(string newTitle)
    {
        dialogTitle.text = newTitle;
        // The title background grows with the text plus 95 pixels of padding but is never narrower
        // than 220: a 100-wide title gives 220, a 200-wide title gives 295.
        float width = Math.Max(220, dialogTitle.width + 30 + 65);
        dialogTitleBack.width = (int)width;
        dialogTitleBack.height = 67;
    }

    void SetText(string newText, string[] descriptions)
    {
        List<string> textDescription = new List<string>();

        // Empty strings are filtered out so the remaining entries share the 630-pixel row evenly.
        // A null array leaves the column labels untouched.
        if (descriptions != null)
        {
            foreach (string descr in descriptions)
            {
                if (descr != string.Empty)
                    textDescription.Add(descr);
            }
        }

        description.text = newText;
        description.width = 630;
        description.transform.localPosition = new Vector2(-315, 47);

        if (textDescription.Count > 0)
        {
            // Columns split the width evenly: two entries give 315 each, at x -315 and 0, with the
            // third label at 315. Only the first three entries are ever shown.
            description1.width = 630 / textDescription.Count;
            description2.width = 630 / textDescription.Count;
            description3.width = 630 / textDescription.Count;

            float y = description.transform.localPosition.y;
            // With a main text, the columns start below it: main text at y 47 with height 40 puts
            // them at y -3.
            if (newText != string.Empty)
                y -= (description.height + 10);

            description1.transform.localPosition = new Vector2(-315 + description1.width * 0, y);
            description2.transform.localPosition = new Vector2(-315 + description1.width * 1, y);
            description3.transform.localPosition = new Vector2(-315 + description1.width * 2, y);

            if (textDescription.Count >= 1)
                description1.text = textDescription[0].Trim();
            if (textDescription.Count >= 2)
                description2.text = textDescription[1].Trim();
            if (textDescription.Count >= 3)
                description3.text = textDescription[2].Trim();
        }

        ResizePopup();
    }

    void ResizePopup()
    {
        // Height is the fixed top of 110, the main text plus 10 when it is non-empty, the tallest
        // column plus 10, and a bottom of 30. This is capped at screen height minus 120 and at
        // 580, and never below 220. Example: text height 40 and tallest column 200 give
        // 110+50+210+30 = 400 on a tall screen.
        float h1 = 0f;
        if (description.text != string.Empty)
            h1 = description.height + 10;
        float h2 = 0f;
        h2 = Mathf.Max(h2, description1.height + 10);
        h2 = Mathf.Max(h2, description2.height + 10);
        h2 = Mathf.Max(h2, description3.height + 10);

        const float StartY = 110;
        const float EndY = 30;
        const float MinHeight = 220;
        const float MaxHeight = 580;
        float pH = StartY + h1 + h2 + EndY;
        pH = Mathf.Min(Mathf.Min(GuiBase.screenHeight - 120, MaxHeight), pH);
        pH = Mathf.Max(MinHeight, pH);

        // Centers the visible window under the header. For height 400 the clip window is 340 tall
        // and y1 is 135 - 170 = -35. The panel is shifted by the opposite amount, so content and
        // clip window line up.
        float y1 = 135 - (pH - 60) / 2;

        descriptionBack.width = 729;
        descriptionBack.height = (int)pH;
        descriptionBack.transform.localPosition = new Vector2(0,0);

        panelContents.GetComponent<UIPanel>().clipRange = new Vector4(0, y1, 630, pH - 60);
        panelContents.localPosition = new Vector2(-10, -y1);
    }
}
