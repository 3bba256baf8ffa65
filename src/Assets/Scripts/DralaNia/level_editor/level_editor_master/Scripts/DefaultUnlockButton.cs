/*
 * Serves as a base for unlock and upgrade buttons whose subclasses supply GetNewState and
 * Activate. ManualStart, called by a subclass, finds the icon and binds clicks to Activate.
 * OnEnable refreshes the state again once initialized is set. TutorialAnimateObject attaches or
 * removes a tutorial arrow and an optional click-blocking fade. The static
 * UpdateDependenciesGeneric runs after an item's level changes. It refreshes that item's button
 * and every unit, spell and building button whose requirements depend on the item. It then queues
 * popups listing the dependents that now meet their requirements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefaultUnlockButton : MonoBehaviour {
    protected int maxLevel;
    protected int currentLevel;
    protected int currentHeroLevel;
    protected int nextLevel;
    protected int upgradeCost;
    internal int tierNr;
    internal bool initialized;
    public UILabel buttonName;
    public UISprite HeaderBg;
    public UILabel reqsDescr;
    public UISprite upgradeArrow;
    public UISprite icon;

    public UISprite ButtonBackground;
    public GameObject levelObject;
    public UILabel level;
    public Transform price;
    public Transform PriceBuy;
    public UILabel labelGold;
    public UILabel goldBuyLabel;
    public UISprite frame;
    public UISprite frameBg;
    public string popupDescr;

    public Action goldNotify;
    public ArtifactPopup ingamePopupPrefab;
    protected UnlockButtonState unlockButtonState;

    private static Action aln;

    /// <summary>
    /// Expects a TextureGameObject/Texture child path; it replaces any existing click handler on
    /// this object.
    /// </summary>
    protected void ManualStart() {
        icon = transform.FindChild("TextureGameObject").FindChild("Texture").GetComponent<UISprite>();

        UIEventListener.Get(this.gameObject).onClick = Activate;
    }

    internal virtual protected void GetNewState() {

    }

    virtual protected void Activate(GameObject go) {

    }

    /// <summary>
    /// Before initialized is set, enabling the button does not query its state.
    /// </summary>
    private void OnEnable() {
        if (initialized) {
            ReloadButton();
        }
    }

    protected void ReloadButton() {
        GetNewState();
    }

    /// <summary>
    /// With show true, an existing arrow is reused and only repositioned; a new fade is added only
    /// when a new arrow is created and blocker is true. With show false, the arrow is destroyed,
    /// and the fade too.
    /// </summary>
    public void TutorialAnimateObject(bool show, Vector3 arrowAngle, GameObject animateObject, Vector2 offset, bool blocker = true) {
        if (show) {
            if (animateObject != null) {
                var exArrow = animateObject.transform.FindChild("TutorialArrowAbilities(Clone)");
                Transform arrow;
                // Looks the arrow up by the "(Clone)" name Unity gives instantiated prefabs, so
                // repeated calls do not stack arrows.
                if (exArrow == null) {
                    var tutorialArrow = Resources.Load("ui/TutorialArrowAbilities") as GameObject;

                    if (blocker) {
                        var fade = NGUITools.AddChild(animateObject.gameObject, Resources.Load("ui/BackFade") as GameObject).transform;
                        // The fade is scaled to cover the view, its collider stops clicks
                        // underneath, depth −10 puts it behind, and its alpha tweens from 0 to 0.5
                        // over one second.
                        fade.localScale = new Vector2(5000, 5000);
                        fade.localPosition = new Vector3(0, 0, 1);
                        fade.collider.enabled = true;
                        fade.GetComponent<UISprite>().depth = -10;
                        TweenAlpha.Begin(fade.gameObject, 1f, 0.5f).from = 0f;
                    }

                    arrow = NGUITools.AddChild(animateObject.gameObject, tutorialArrow).transform;
                    arrow.transform.localEulerAngles = arrowAngle;
                } else {
                    arrow = exArrow;
                }

                arrow.transform.localPosition = offset;
                // The arrow is shifted −50 on z relative to the given offset.
                arrow.transform.localPosition += new Vector3(0, 0, -50);
            }
        } else {
            if (animateObject != null) {
                var arrow = animateObject.transform.FindChild("TutorialArrowAbilities(Clone)");
                // The fade is removed only when an arrow was found.
                if (arrow != null) {
                    Destroy(arrow.gameObject);
                    var fade = animateObject.transform.FindChild("BackFade(Clone)");
                    if (fade != null) {
                        Destroy(fade.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The lists gather dependents that now meet their requirements; they feed the popups queued at
    /// the end.
    /// </summary>
    public static void UpdateDependenciesGeneric(SomeKind kind, int currentLevel) {
        var buildingList = new List<BuildingKind>();
        var spellList = new List<SpellKind>();
        var unitList = new List<MonsterKind>();

        // Only the first non-None field of kind picks the item whose own button is refreshed.
        if (kind.buildingKind != BuildingKind.None) {
            var button = BuildingUnlockButton.FindButton(kind.buildingKind);
            if (button != null) {
                button.GetNewState();
            }
        } else if (kind.spellKind != SpellKind.None) {
            var button = SpellUnlockButton.FindButton(kind.spellKind);
            if (button != null) {
                button.GetNewState();
            }
        } else if (kind.monsterKind != MonsterKind.None) {
            var button = UnitUnlockButton.FindButton(kind.monsterKind);
            if (button != null) {
                button.GetNewState();
            }
        }

        //updating units
        foreach (var tier in TiersSetup.Monsters[Session.sessionPlayer.Race]) {
            foreach (var sp in tier.Value) {
                MonsterConfig monCfg = MonstersSetup.GetMonsterConfig(sp, true);
                var reqs = monCfg.Reqs;
                // IsAffectedByGeneric picks the dependents. Each one's button is refreshed, but it
                // is listed as new only when Fits passes for the current player.
                if (reqs.IsAffectedByGeneric(kind, currentLevel)) {
                    if (reqs.Fits(Session.sessionPlayer)) {
                        unitList.Add(sp);
                    }

                    var button = UnitUnlockButton.FindButton(sp);
                    if (button != null) {
                        button.GetNewState();
                    }
                }
            }
        }

        //updating spells

        foreach (var tier in TiersSetup.Spells[Session.sessionPlayer.Race]) {
            foreach (var sp in tier.Value) {
                var spCfg = SpellsSetup.GetSpellConfig(sp);
                var reqs = spCfg.Reqs;
                if (reqs.IsAffectedByGeneric(kind, currentLevel)) {
                    if (reqs.Fits(Session.sessionPlayer)) {
                        spellList.Add(sp);
                    }

                    var button = SpellUnlockButton.FindButton(sp);
                    if (button != null) {
                        button.GetNewState();
                    }
                }
            }
        }

        //updating buildings
        foreach (BuildingRole role in Enum.GetValues(typeof(BuildingRole))) {
            // None and Main roles are skipped. Buildings already auto-upgraded are left out here
            // because they get their own popup below.
            if (role != BuildingRole.None && role != BuildingRole.Main) {
                var kin = BuildingsSetup.GetBuildingKind(Session.sessionPlayer.Race, role);
                var config = BuildingsSetup.GetBuildingConfig(kin);
                var reqs = config.Reqs;
                if (reqs.IsAffectedByGeneric(kind, currentLevel) && !Session.sessionPlayer.autoUpgradedBuildingList.Contains(kin)) {
                    UnityEngine.Debug.Log("Affected by:" + kind);
                    UnityEngine.Debug.Log("Affected:" + kin + " " + currentLevel);
                    if (reqs.Fits(Session.sessionPlayer)) {
                        buildingList.Add(kin);
                    }

                    var button = BuildingUnlockButton.FindButton(kin);
                    if (button != null) {
                        button.GetNewState();
                    }
                }
            }
        }

        // Four popups are queued in this order; each lambda captures its list, so the lists must
        // not be reused after this call.
        GuiBase.AddPopupQueue(() => {
            GuiBase.ShowWinScreenNewItemsAvailable(WinScreenNewItemsAvailable.EventType.NewBuildings, buildingList);
        });
        GuiBase.AddPopupQueue(() => {
            GuiBase.ShowWinScreenNewItemsAvailable(WinScreenNewItemsAvailable.EventType.NewSpells, null, spellList);
        });
        GuiBase.AddPopupQueue(() => {
            GuiBase.ShowWinScreenNewItemsAvailable(WinScreenNewItemsAvailable.EventType.NewUnits, null, null, unitList);
        });
        GuiBase.AddPopupQueue(() => {
            // The auto-upgraded list is read when this popup runs, not when it is queued, and is
            // then replaced with an empty list so the next run starts fresh.
            GuiBase.ShowWinScreenNewItemsAvailable(WinScreenNewItemsAvailable.EventType.UnlockedBuildings, Session.sessionPlayer.autoUpgradedBuildingList);
            if (Session.sessionPlayer.autoUpgradedBuildingList.Count > 0 && The.gameLogic != null) {
                The.gameLogic.gui.UpdateSmallBuildPanels();
            }

            Session.sessionPlayer.autoUpgradedBuildingList = new List<BuildingKind>();
        });

    }
}
