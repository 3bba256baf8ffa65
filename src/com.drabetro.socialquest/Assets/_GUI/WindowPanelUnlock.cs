/*
 * Runs the tabbed upgrade window: units, spells, buildings, hero equipment and the level map. Each
 * tab method calls CreatePanelHeader, which greys every tab, highlights the chosen one, shows its
 * content panel and rebinds the next and prev buttons so they walk the chain Units, Spells, Build,
 * Hero, Levels. Content is built only the first time a tab opens, guarded by the ...Shown flags.
 * ProcessInput runs every frame and maps the arrow keys and the back key onto those same buttons.
 * upgradeScreen must be assigned before any tab opens, because CreatePanelHeader reads its
 * worldMap.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

using UnityEngine;

public class WindowPanelUnlock : MonoBehaviour {

    #region prefabs
    public UnlockScreenMenu UnlockScreenMenuPrefab;
    /// <summary>
    /// Created in Start under GuiBase.PopupPanel and kept inactive until the menu button animates
    /// it in.
    /// </summary>
    internal UnlockScreenMenu unlockScreenMenu;
    internal UpgradeScreen upgradeScreen;
    public BuildingUnlockButton BuildingUnlockButtonPrefab;
    public SpellUnlockButton SpellUnlockButtonPrefab;
    public UnitUnlockButton UnitUnlockButtonPrefab;
    #endregion

    #region GUI elements
    // background parts
    public Transform HeaderPanel;
    public Transform FooterPanel;
    public Transform MoneyPanel;

	// buttons
	public UIButton heroButton;
	public UIButton buildButton;
	public UIButton levelsButton;
	public UIButton unlocksButton;
	public UIButton equipmentButton;
	public UIButton menuButton;
	public UIButton toMapButton;

	// labels for buttons
	public UILabel heroButtonLabel;
	public UILabel buildButtonLabel;
	public UILabel levelsButtonLabel;
	public UILabel unlocksButtonLabel;
	public UILabel equipmentButtonLabel;
    // content panels
    public GameObject PanelContentsHeroScreen;
    public GameObject PanelContentsBuildScreen;
    public GameObject PanelContentsUnlocksScreen;
    public GameObject PanelContentsEquipmentScreen;

    /// <summary>
    /// Set when a tab's content has been built, so reopening the tab only toggles visibility
    /// instead of adding duplicate buttons.
    /// </summary>
    private bool panelContentsHeroScreenShown = false;
    private bool panelContentsBuildScreenShown = false;
    private bool panelContentsUnlocksScreenShown = false;
    private bool panelContentsEquipmentScreenShown = false;
    #endregion

    #region NextPrev Navigation
    public UIButton nextButton;
    public UIButton prevButton;
    #endregion

    #region later
    public Transform EquipScreenPrefab;
    #endregion

    #region Items
    private EquipmentScreen EquipScreen;
    #endregion

    /// <summary>
    /// Levels is the world map view. None is the state before any tab has been opened.
    /// </summary>
    public enum PanelType { None, Units, Spells, Build, Hero, Levels };
    private PanelType currentPanelType = PanelType.None;

    void Start() {
	    // Instantiates the menu from its prefab as a child of the popup panel.
	    var unlockScreenMenu_data = NGUITools.AddChild(GuiBase.PopupPanel, UnlockScreenMenuPrefab.gameObject);
	    unlockScreenMenu = unlockScreenMenu_data.GetComponent<UnlockScreenMenu>();
	    unlockScreenMenu.gameObject.SetActive(false);
	    
		// pos
		
	    transform.localPosition = new Vector2(0, -384);

        // menu buttons
	    UIEventListener.Get(MoneyPanel.FindChild("Bank").gameObject).onClick = (a) => { GuiBase.OpenPaymentWindow(null); };
		// The unlocks tab opens the Units panel, and the equipment tab below opens the Spells
		// panel.
		UIEventListener.Get(unlocksButton.gameObject).onClick = (a) => { UpdateUnlockUnitsScreenButtons(); };
		UIEventListener.Get(equipmentButton.gameObject).onClick = (a) => { UpdateUnlockSpellsScreenButtons(); };
		UIEventListener.Get(heroButton.gameObject).onClick = (a) => { UpdateHeroScreenButtons(); };
		UIEventListener.Get(buildButton.gameObject).onClick = (a) => { UpdateBuildScreenButtons(); };
		UIEventListener.Get(levelsButton.gameObject).onClick = (a) => { UpdateLevelsScreenButtons(); };
		// The map button opens the Levels panel, the same as the levels tab.
		UIEventListener.Get(toMapButton.gameObject).onClick = (a) => { UpdateLevelsScreenButtons(); };
	    
	    // Brings every unlock button's state up to date when the window starts.
	    NotifyResources();

        UIEventListener.Get(menuButton.gameObject).onClick = (a) => {
			unlockScreenMenu.StartAnimation();
		};

		if (!GlobalSetup.ArtifactsEnabled) {
			// Once destroyed, heroButton compares equal to null, which is why its uses below are
			// null-checked.
			NGUITools.DestroyImmediate(heroButton.gameObject);
		}
    }

    /// <summary>
    /// Label colour for inactive tabs.
    /// </summary>
    private Color disabledColor = new Color(1f, 1f, 1f, 1);
    /// <summary>
    /// Label colour for the active tab, RGB 0, 64, 108.
    /// </summary>
    private Color enabledColor = new Color(0f, (64 / 255f), (108 / 255f), 1);

    /// <summary>
    /// The spells and monsters arguments are not read here.
    /// </summary>
    public void CreatePanelHeader(PanelType panelType, 
        Dictionary<int, List<SpellKind>> spells = null, 
        Dictionary<int, List<MonsterKind>> monsters = null) {
        StatisticCollector.PanelOpened(panelType);
        // ъпдейтиме бутонс
        if (heroButtonLabel != null) {
            heroButtonLabel.color = disabledColor;
        }
        buildButtonLabel.color = disabledColor;
        levelsButtonLabel.color = disabledColor;
        unlocksButtonLabel.color = disabledColor;
        equipmentButtonLabel.color = disabledColor;
        if (heroButton != null) {
            Utils.SetSpriteName(heroButton.transform.FindChild("Background"), "tab1-passive");
        }
        Utils.SetSpriteName(buildButton.transform.FindChild("Background"), "tab1-passive");
        Utils.SetSpriteName(levelsButton.transform.FindChild("Background"), "tab1-passive");
        Utils.SetSpriteName(unlocksButton.transform.FindChild("Background"), "tab1-passive");
        Utils.SetSpriteName(equipmentButton.transform.FindChild("Background"), "tab1-passive");

        // The map view hides the money panel, the footer and the window background and fades the
        // world map in. Every other tab restores them and fades the map out.
        if (panelType == PanelType.Levels) {
            NGUITools.SetActive(MoneyPanel.gameObject, false);
            NGUITools.SetActive(FooterPanel.gameObject, false);

            NGUITools.SetActive(transform.FindChild("WindowBg").gameObject, false);

            if (upgradeScreen.worldMap != null) {
                upgradeScreen.worldMap.FadeIn();
            }

            // The map button is hidden when arriving at Levels from another tab. On every other
            // tab it is shown.
            if (currentPanelType != PanelType.Levels) {
                NGUITools.SetActive(toMapButton.gameObject, false);
            }
        } else {
            NGUITools.SetActive(toMapButton.gameObject, true);
            if (currentPanelType == PanelType.Levels || currentPanelType == PanelType.None) {
                NGUITools.SetActive(toMapButton.gameObject, true);
            }

            NGUITools.SetActive(MoneyPanel.gameObject, true);
            NGUITools.SetActive(FooterPanel.gameObject, true);

            NGUITools.SetActive(transform.FindChild("WindowBg").gameObject, true);
            if (upgradeScreen.worldMap != null) {
                upgradeScreen.worldMap.FadeOut();
            }
        }

        // Prev is shown for every panel except Units, the first in the chain, which hides it again
        // below.
        NGUITools.SetActive(prevButton.gameObject, true);

        switch (panelType) {
            case PanelType.Levels:
                NGUITools.SetActive(PanelContentsBuildScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsEquipmentScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsHeroScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsUnlocksScreen.gameObject, false);

                // On the last tab, next loads the next unlocked level instead of switching panels.
                UIEventListener.Get(nextButton.gameObject).onClick = (a) => {
                    Debug.Log("Dolzhna bitj zagruzka novogo urovnja!");
                    Session.LoadNextUnlockedLevel();
                };
                UIEventListener.Get(prevButton.gameObject).onClick = (a) => { UpdateHeroScreenButtons(); };

                // обновим кнопки
                levelsButtonLabel.color = enabledColor;
                Utils.SetSpriteName(levelsButton.transform.FindChild("Background"), "tab1-active");

                break;
            case PanelType.Hero:
                NGUITools.SetActive(PanelContentsBuildScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsEquipmentScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsHeroScreen.gameObject, true);
                NGUITools.SetActive(PanelContentsUnlocksScreen.gameObject, false);

                UIEventListener.Get(nextButton.gameObject).onClick = (a) => { UpdateLevelsScreenButtons(); };
                UIEventListener.Get(prevButton.gameObject).onClick = (a) => { UpdateBuildScreenButtons(); };

                // обновим кнопки
                if (heroButtonLabel != null) {
                    heroButtonLabel.color = enabledColor;
                }
                if (heroButton != null) {
                    Utils.SetSpriteName(heroButton.transform.FindChild("Background"), "tab1-active");
                }

                break;
            case PanelType.Build:
                NGUITools.SetActive(PanelContentsBuildScreen.gameObject, true);
                NGUITools.SetActive(PanelContentsEquipmentScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsHeroScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsUnlocksScreen.gameObject, false);

                UIEventListener.Get(nextButton.gameObject).onClick = (a) => { UpdateHeroScreenButtons(); };
                UIEventListener.Get(prevButton.gameObject).onClick = (a) => { UpdateUnlockSpellsScreenButtons(); };

                // обновим кнопки
                buildButtonLabel.color = enabledColor;
                Utils.SetSpriteName(buildButton.transform.FindChild("Background"), "tab1-active");

                break;
            case PanelType.Spells:
                NGUITools.SetActive(PanelContentsBuildScreen.gameObject, false);
                // The spells panel uses the equipment content object.
                NGUITools.SetActive(PanelContentsEquipmentScreen.gameObject, true);
                NGUITools.SetActive(PanelContentsHeroScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsUnlocksScreen.gameObject, false);

                UIEventListener.Get(nextButton.gameObject).onClick = (a) => { UpdateBuildScreenButtons(); };
                UIEventListener.Get(prevButton.gameObject).onClick = (a) => { UpdateUnlockUnitsScreenButtons(); };

                // обновим кнопки
                equipmentButtonLabel.color = enabledColor;
                Utils.SetSpriteName(equipmentButton.transform.FindChild("Background"), "tab1-active");

                break;
            case PanelType.Units:
                NGUITools.SetActive(prevButton.gameObject, false);

                NGUITools.SetActive(PanelContentsBuildScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsEquipmentScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsHeroScreen.gameObject, false);
                NGUITools.SetActive(PanelContentsUnlocksScreen.gameObject, true);

                UIEventListener.Get(nextButton.gameObject).onClick = (a) => { UpdateUnlockSpellsScreenButtons(); };

                // обновим кнопки
                unlocksButtonLabel.color = enabledColor;
                Utils.SetSpriteName(unlocksButton.transform.FindChild("Background"), "tab1-active");

                break;
        }

        // Remembered so the next call and the back key know which panel is current.
        currentPanelType = panelType;
    }

    #region Panels filler
    public void UpdateHeroScreenButtons() {
        CreatePanelHeader(PanelType.Hero);
        // When no equipment screen exists yet, the flag is cleared so the block below creates one.
        // An existing screen only refreshes its artifacts.
        if (EquipScreen == null) {
            panelContentsHeroScreenShown = false;
            
        } else {
			EquipScreen.ShowArtifacts();
        }

        if (!panelContentsHeroScreenShown) {
            panelContentsHeroScreenShown = true;

            if (EquipScreen == null) {
                EquipScreen = NGUITools.AddChild(PanelContentsHeroScreen.gameObject, EquipScreenPrefab.gameObject).GetComponent<EquipmentScreen>();
            }
        }
        // Applied on every open, whether the screen was just created or already existed.
        EquipScreen.transform.localPosition = new Vector3(0, -30, -10);
    }

    public void UpdateBuildScreenButtons() {
        CreatePanelHeader(PanelType.Build);
        if (!panelContentsBuildScreenShown) {
            panelContentsBuildScreenShown = true;

            int countBuildingsNum = 0;

            // Walks every building role except None and Main and adds one button for each role
            // whose unit belongs to the player's race. Indexes are consecutive across the kept
            // roles, so if the second role is skipped, the third gets index 1.
            foreach (BuildingRole role in Enum.GetValues(typeof(BuildingRole))) {
                if (role == BuildingRole.None || role == BuildingRole.Main) {
                    continue;
                }
                BuildingKind kind = BuildingsSetup.GetBuildingKind(Session.sessionPlayer.Race, role);
                BuildingConfig bConfig = BuildingsSetup.GetBuildingConfig(kind);
                if (bConfig.UnitConfig.Race != Session.sessionPlayer.Race) {
                    continue;
                }
                BuildingUnlockButton bUnlockB = ((GameObject)NGUITools.AddChild(
                    PanelContentsBuildScreen.gameObject, 
                    BuildingUnlockButtonPrefab.gameObject)).GetComponent<BuildingUnlockButton>();
                bUnlockB.SetPositionIndex(countBuildingsNum);
                countBuildingsNum++;
                bUnlockB.SetBuildingRole(role);
            }
        }
    }

    #endregion

    #region PanelLogic
    internal void ProcessInput() {
        // Keyboard navigation is ignored while any popup is open.
        if (IngamePopup.PopupsShown()) {
            return;
        }
		if (Utils.GetKeyDown(KeyCode.RightArrow) && nextButton.isEnabled) {
			// Invokes the handler that CreatePanelHeader bound last, just as a click would.
			nextButton.GetComponent<UIEventListener>().onClick(nextButton.gameObject);
		}
		if (Utils.GetKeyDown(KeyCode.LeftArrow) && prevButton.isEnabled) {
			prevButton.GetComponent<UIEventListener>().onClick(prevButton.gameObject);
		}
        // Back goes from any tab to the map. On the map, it opens the menu instead.
        if(Utils.Back()) {
	        if (currentPanelType != PanelType.Levels) {
				toMapButton.GetComponent<UIEventListener>().onClick(toMapButton.gameObject);
	        } else {
				menuButton.GetComponent<UIEventListener>().onClick(menuButton.gameObject);
	        }
        }
    }

    #endregion

    public void UpdateLevelsScreenButtons() {
        CreatePanelHeader(PanelType.Levels);
        // Requires upgradeScreen.worldMap to be set, since it is dereferenced without a check.
        upgradeScreen.worldMap.ManualStart();

    }

    #region unlock buttons setup
    public void UpdateUnlockSpellsScreenButtons() {
		var spellsByTier = TiersSetup.Spells[Session.sessionPlayer.Race];
        var monstersByTier = TiersSetup.Monsters[Session.sessionPlayer.Race];

        // Called before the first build, so the header is switched even when the content already
        // exists.
        CreatePanelHeader(PanelType.Spells, spellsByTier, monstersByTier);

        if (!panelContentsEquipmentScreenShown) {
            panelContentsEquipmentScreenShown = true;

            int countSpells = 0;

            foreach (var tierSpellsEntry in spellsByTier) {
                foreach (var spellKind in tierSpellsEntry.Value) {
                    SpellUnlockButton unlockSpell = ((GameObject)NGUITools.AddChild(
                        PanelContentsEquipmentScreen.gameObject, 
                        SpellUnlockButtonPrefab.gameObject)).GetComponent<SpellUnlockButton>();
                    unlockSpell.tierNr = tierSpellsEntry.Key;
                    // The position index runs across all tiers. If the first tier holds 3 spells,
                    // the first spell of the next tier gets index 3.
                    unlockSpell.SetPositionIndex(countSpells);
                    unlockSpell.SetSpellKind(spellKind);
                    countSpells++;
                }
            }
        }
    }

    public void UpdateUnlockUnitsScreenButtons() {
		var spellsByTier = TiersSetup.Spells[Session.sessionPlayer.Race];
        var monstersByTier = TiersSetup.Monsters[Session.sessionPlayer.Race];

        CreatePanelHeader(PanelType.Units, spellsByTier, monstersByTier);

        if (!panelContentsUnlocksScreenShown) {
            panelContentsUnlocksScreenShown = true;

			int countMonsters = 0;
            // Same layout as the spells panel: each button records its tier key and gets a running
            // index across tiers.
            foreach (var tierMonstersEntry in monstersByTier) {
                foreach (var monsterKind in tierMonstersEntry.Value) {
                    UnitUnlockButton unlockUnit = ((GameObject)NGUITools.AddChild(
                        PanelContentsUnlocksScreen.gameObject, 
                        UnitUnlockButtonPrefab.gameObject)).GetComponent<UnitUnlockButton>();
                    unlockUnit.tierNr = tierMonstersEntry.Key;
                    unlockUnit.SetPositionIndex(countMonsters);
                    unlockUnit.SetMonsterKind(monsterKind);
                    countMonsters++;
                }
            }
        }
    }
    #endregion

    public void MainHeroPopup() {
        
        // Shows the small unit popup for the session player's hero monster.
        GuiBase.ShowSmallUnitPopup(Session.sessionPlayer.HeroMonster, Session.sessionPlayer);
    }

	void Update() {
        ProcessInput();
    }

    public void NotifyResources() {
        // A destroyed component compares equal to null, so calls made after this window is
        // destroyed return early.
        if (this == null) {
            return;
        }
        // Finds every active DefaultUnlockButton in the scene, not only those under this window,
        // and has each one refresh its state.
        DefaultUnlockButton[] bUnlockBs = FindObjectsOfType(typeof(DefaultUnlockButton)) as DefaultUnlockButton[];
        foreach (DefaultUnlockButton bUnlockB in bUnlockBs) {
            bUnlockB.GetNewState();
        }
    }

	/// <summary>
	/// Passes the resize on to the menu once the menu exists.
	/// </summary>
	public void Resize() {
		if (unlockScreenMenu != null) {
			unlockScreenMenu.SyncFullScreen();
		}
	}
}
