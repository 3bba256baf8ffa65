/*
 * Shows a read-only info popup for one monster kind at one level. SetMonsterKind stores the kind,
 * sets the corner image and rebuilds everything. SetConfigs reads the hero level and, unless
 * SetLevel already supplied one, the player's owned level. It then fetches the monster config and,
 * for levels above zero, that level's config. SetPopupDescription turns the level stats and each
 * spell's level values into a markup string kept in popupDescr. SetContents then lays out the
 * title, header and up to three text columns, and ResizePopup fits the background and clip panel
 * to them. SetPlayer must come before SetMonsterKind, since SetConfigs reads localPlayer.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class SmallUnitInfoPopup : IngamePopup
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
    /// Level that is shown. Zero means not owned or not set yet, and a positive value set through
    /// SetLevel is kept over the player's own level.
    /// </summary>
    protected int currentLevel;
    protected int currentHeroLevel;
 
    /// <summary>
    /// Markup text built by SetPopupDescription and passed to SetContents as the second column.
    /// </summary>
    protected string popupDescr;

    //LeftCornerInfo
    public GameObject leftCornerObject;
    public UITexture leftCornerTexture;
    public VersusImages leftCornerImages;

    protected SessionPlayer localPlayer;


    private MonsterKind monsterKind;
    private MonsterConfig monsterConfig;
    private MonsterLevelConfig monsterCurrentLevelConfig;

    /// <summary>
    /// Entry point that fills the popup: each call rebuilds all content for the new kind.
    /// </summary>
    internal void SetMonsterKind(MonsterKind kind)
    {
        monsterKind = kind;
        leftCornerImages.SetSingleTexture(leftCornerTexture, monsterKind, leftCornerObject);
        UpdatePopupContents();
    }


    public void SetPlayer (SessionPlayer player)
    {
        localPlayer = player;
    }

    /// <summary>
    /// In this popup it only loads the configs.
    /// </summary>
    private void GetButtonState()
    {
        SetConfigs();
    }
    
    private void SetConfigs()
    {
        currentHeroLevel = localPlayer.CurrentHeroLevel;

        // Only fills the level while it is still zero, so a level given earlier through SetLevel
        // wins. A kind missing from MonsterLevel reads as level 0.
        if (currentLevel == 0) currentLevel = localPlayer.MonsterLevel.ContainsKey(monsterKind) ? localPlayer.MonsterLevel[monsterKind].GetValue() : 0;
        
        monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, true);
        // At level 0 no level config is loaded here.
        if (currentLevel > 0) monsterCurrentLevelConfig = MonstersSetup.GetMonsterLevelConfig(monsterKind, currentLevel);
    }

    private void UpdatePopupContents()
    {
        GetButtonState();
        

        SetPopupDescription();

        // The header icon acts as a share button only when an integration service exists and
        // reports it can share; otherwise it is disabled.
        if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare ())
        {
            Utils.SetEnabled(HeaderIconObject.transform, true);
            UIEventListener.Get (HeaderIconObject.gameObject).onClick = delegate(GameObject a) 
            { 
                // Levels above 1 are shared as an upgrade, and level 1 or 0 as an unlock.
                if (currentLevel > 1) Session.IntegrationService.ShareUpgrade (monsterKind, currentLevel);
                else Session.IntegrationService.ShareUnlock (monsterKind);
            };
        }
        else Utils.SetEnabled(HeaderIconObject.transform, false);
        
        
        
        // The localized UnitLevel format gets the localized unit name and the level as its two
        // arguments.
        string contentsHeader = string.Format(Localization.Localize ("UnitLevel"), Localization.Localize(monsterKind.ToString()), currentLevel);
        // The two column texts are the monster config's popup text and the stats and spell text.
        // SetText drops any that are empty.
        SetContents(contentsHeader, Utils.GetSpriteName(monsterKind, "icon90"), Localization.Localize(monsterKind.ToString()), Localization.Localize(monsterKind.ToString() + "Descr"), new string[] { monsterConfig.ToPopup(localPlayer), popupDescr });
    }

    private void SetPopupDescription()
    {
        // 1024 is only the starting capacity; the builder grows as needed.
        var popup = new StringBuilder(1024);

        if(monsterCurrentLevelConfig != null)
        {
            var monsterListArray = monsterCurrentLevelConfig.UnitLevelConfig.ToPopupList();
            for(int i = 0, n = monsterListArray.Count; i < n; i++) 
            {
                // Each pair's Key is a format string and its Value the argument, giving one stat
                // per line.
                popup.AppendFormat (monsterListArray[i].Key, monsterListArray[i].Value);
                popup.AppendLine();
            }
            popup.AppendLine ();
        }
        
        // A spell is listed only when currentLevel is above zero and MakeLevel gives a config, so
        // at level 0 no spell text is written.
        foreach (var spell in monsterConfig.SpellConfig)
        {
            
            SpellKind spellKind = spell.SpellKind;
            SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spellKind, true);
            // The Spell component on the spell's prefab formats the level values into key/value
            // lines.
            Spell spellMono = prefab.GetComponent<Spell>();

            SpellLevelConfig levelSpellConfig = null;
            if (currentLevel > 0) {
                levelSpellConfig = spell.MakeLevel(currentLevel, currentHeroLevel);
            }

            List<KeyValuePair<string, string>> spell_part;
            if (levelSpellConfig != null)
            {
                spell_part = spellMono.ToPopup(levelSpellConfig, spellKind);
                int arraySize = spell_part.Count;
                // A spell with no lines also gets no heading.
                if (arraySize == 0)
                {
                    continue;
                }

                // The heading is the localized spell name inside an NGUI color tag, which [-]
                // closes.
                popup.Append ("[ffff00]").Append(Localization.Localize (spellKind.ToString ())).Append ("[-]\n");
                for (int i = 0; i < arraySize; ++i)
                {
                    var pair = spell_part[i];
                    popup.Append (string.Format (pair.Key, pair.Value)).AppendLine ();
                }
                popup.AppendLine();
            }
        }
        popupDescr = popup.ToString ();
    }

    internal void SetContents(string newHeader, string headerIconName, string newDialogTitle, string textDescription, string[] descriptions)
    {
        SetTitle(newDialogTitle);
        SetHeader(newHeader, headerIconName);
        SetText(textDescription, descriptions);
    }

    /// <summary>
    /// Places the columns at y 47 when there is an icon, or at 109 when there is none. SetText
    /// overwrites these positions whenever any column text is present.
    /// </summary>
    void SetHeader(string newHeader, string newHeaderIconName)
    {
        header.text = newHeader;
        if (newHeaderIconName != string.Empty)
        {
            Icon.spriteName = newHeaderIconName;
            NGUITools.SetActive(HeaderIconObject, true);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 47f);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 47f);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 47f);
        }
        else
        {
            NGUITools.SetActive(HeaderIconObject, false);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 109f);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 109f);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 109f);
        }
    }

    void SetTitle(string newTitle)
    {

        dialogTitle.text = newTitle;
        // The background is the title width plus 95, but at least 220. For example, a 300-wide
        // label gives 395 and a 100-wide label gives 220.
        float sprwidth = System.Math.Max(220, dialogTitle.width + 30 + 65);
        dialogTitleBack.width = (int)sprwidth;
        dialogTitleBack.height = 67;
    }

    void SetText(string newText, string[] descriptions)
    {
        List<string> headersList = new List<string>();

        // Empty strings are dropped, so the remaining texts fill the columns from the left.
        if (descriptions != null)
        {
            foreach (string headerString in descriptions)
            {
                if (headerString != string.Empty)
                {
                    headersList.Add(headerString);
                }
            }
        }

        description.text = newText;
        description.width = 630;
        description.transform.localPosition = new Vector2(-315, 47f);
        if (headersList.Count > 0)
        {
            // Columns share the 630 width evenly with integer division: two texts give 315 each,
            // three give 210.
            description1.width = 630 / headersList.Count;
            description2.width = 630 / headersList.Count;
            description3.width = 630 / headersList.Count;
            // Columns sit on the description's row when there is no description text. Otherwise
            // they sit one description height plus 10 below it.
            float secondRowY = description.transform.localPosition.y;
            if (newText != string.Empty)
            {
                secondRowY -= description.height + 10;
            }
            // Each column starts at the left edge, -315, plus its index times the column width.
            description1.transform.localPosition = new Vector2(-315 + description1.width * 0, secondRowY);
            description2.transform.localPosition = new Vector2(-315 + description1.width * 1, secondRowY);
            description3.transform.localPosition = new Vector2(-315 + description1.width * 2, secondRowY);

            // Only the first three texts are shown, each trimmed.
            if (headersList.Count >= 1) description1.text = headersList[0].Trim();
            if (headersList.Count >= 2) description2.text = headersList[1].Trim();
            if (headersList.Count >= 3) description3.text = headersList[2].Trim();
        }
        ResizePopup();
        return;
    }


    /// <summary>
    /// Height is 140 of fixed padding plus the description height + 10 and the tallest column + 10.
    /// It is capped at the smaller of screen height − 120 and 580, with a floor of 220. For
    /// example, a 100 description and a 200 column give 140 + 110 + 210 = 460.
    /// </summary>
    void ResizePopup()
    {
        float descriptionTextHeight = 0;
        if (description.text != string.Empty)
        {
            descriptionTextHeight = description.height + 10;
        }

        float descriptionHeadersHeight = 0;

        descriptionHeadersHeight = Mathf.Max(descriptionHeadersHeight, description1.height + 10);
        descriptionHeadersHeight = Mathf.Max(descriptionHeadersHeight, description2.height + 10);
        descriptionHeadersHeight = Mathf.Max(descriptionHeadersHeight, description3.height + 10);
        float backSpriteHeight = 30 + 80 + descriptionTextHeight + descriptionHeadersHeight + 30;
        backSpriteHeight = Mathf.Min(Mathf.Min(GuiBase.screenHeight - 120, 580), backSpriteHeight);
        backSpriteHeight = Mathf.Max(220f, backSpriteHeight);

        // With height 460 this is 135 − (460 − 60) / 2 = −65. The clip area is 630 wide and 60
        // shorter than the background. The contents are moved by the opposite y so they line up
        // with the clip.
        float backPanelY = 135 - (backSpriteHeight - 60) / 2;
        const float BACK_WIDTH = 729;

        descriptionBack.width = (int)BACK_WIDTH;
        descriptionBack.height = (int)backSpriteHeight;
        
        descriptionBack.transform.localPosition = new Vector2(0f, 0f);
        
        panelContents.GetComponent<UIPanel>().clipRange = new Vector4(0, backPanelY, 630, backSpriteHeight-60);
        panelContents.localPosition = new Vector2(-10f, -backPanelY);
    }

    /// <summary>
    /// Zero and negative levels are ignored. Call this before SetMonsterKind so that SetConfigs
    /// keeps this level.
    /// </summary>
    public void SetLevel(int newLevel)
    {
        if (newLevel > 0) currentLevel = newLevel;
    }
}
