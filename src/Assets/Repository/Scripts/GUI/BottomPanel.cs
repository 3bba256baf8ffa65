/*
 * Builds and runs the in-game bottom HUD: ManualStart creates one ability button for each spell,
 * extra spell and monster listed for the local player's race, places them in two-row grids on the
 * left and right sub-panels, and wires up the header buttons. The shared abilityButtons list links
 * everything after that: later calls broadcast tier, resource and spell events to the buttons, or
 * search the list for the first match. The panel also runs a goal banner that can show a temporary
 * message, keeps the camera viewport above itself, and slides its parts away to hide the HUD or
 * for cinematic mode. Buttons exist only after ManualStart or AddAbilityButton has added them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BottomPanel : MonoBehaviour, ISpellContainerListener
{
    //How wide is the Spell Button
    private const int SpellButtonWidth = 88;

    //How high is the Spell Button
    private const int SpellButtonHeight = 91;

    //How much free spots above Common Button should be left within BottomPanel
    private const int SpellButtonOffsetX = 30;

    //How much free spots besides Common Button should be left within BottomPanel
    private const int SpellButtonOffsetY = 25;

    //How deep below the camera should buttons be pushed for the Common spell, in pixels
    private const int SpellButtonCameraClipOffset = 0;



    public Transform headerPanelLeft;
    public Transform headerPanelResourcesLeft;
    public Transform headerPanelRight;
    public Transform headerPanelResourcesRight;

    /// <summary>
    /// Prefab cloned for every button, whether spell, monster or special.
    /// </summary>
    public AbilityButtonSimple AbilityButtonPrefab;
    public SmallUpgradeButton tierButton;
    public ExpProgressListener ExpBar;
    /// <summary>
    /// Overwritten at the end of ManualStart by the Baker component on this GameObject.
    /// </summary>
    public Baker Baker;

    public Transform bottomButtonPanel;
    public Transform bottomButtonPanelLeft;
    public Transform bottomButtonPanelRight;

    public Transform goalPanel;
    public XmlLabel goalPanelLabelXml;
    public UILabel goalPanelLabel;

    public Transform GuiBottomBackground;
    public Transform GuiBottomSprite;

    /// <summary>
    /// Every button created by ManualStart or passed to AddAbilityButton, in creation order;
    /// lookups return the first match in this order, so a kind that appears on two buttons resolves
    /// to the earlier one.
    /// </summary>
    internal List<AbilityButtonSimple> abilityButtons = new List<AbilityButtonSimple>();

    /// <summary>
    /// Set by OnEnable and OnDisable to follow this GameObject's enabled state; selects the height
    /// ResizeScreen reserves for the panel.
    /// </summary>
    internal bool panelShown = true;


    /// <summary>
    /// Goal text saved when the first temporary message replaced it; empty means no temporary
    /// message is waiting to be undone.
    /// </summary>
    internal string backupGoalText = string.Empty;

    /// <summary>
    /// Height in panel units that ResizeScreen reserves at the bottom of the screen; zero lets the
    /// camera use the full height while the panel is hidden.
    /// </summary>
    private float BottomPanelHeight { get { return panelShown ? 203f : 0f; } }

    /// <summary>
    /// Distance the button panels slide down in AddCinematicLines.
    /// </summary>
    internal int SpellButtonCameraOverflow
    {
        get { return 26; }
    }

    /// <summary>
    /// Clears the goal, builds every button from the race's tier tables and hooks up the header
    /// controls; the grid layout depends on the order of the loops below, because the row counter
    /// carries over from one loop to the next.
    /// </summary>
    internal void ManualStart()
    {
        transform.localPosition = new Vector3(0f, 0f, 30f);
        ClearGoal();


        // All four tables are keyed by tier and looked up by the local player's race.
        Dictionary <int, List<SpellKind>> avaliableSpells =  TiersSetup.Spells[The.Players.Local.Race];
        Dictionary <int, List<SpellKind>> avaliableAdditionalSpellsLeft =  TiersSetup.AdditionalSpellsLeft[The.Players.Local.Race];
        Dictionary <int, List<SpellKind>> avaliableAdditionalSpellsRight =  TiersSetup.AdditionalSpellsRight[The.Players.Local.Race];
        Dictionary <int, List<MonsterKind>> avaliableMonsters =  TiersSetup.Monsters[The.Players.Local.Race];

        // spell_i is the grid column (one per tier entry, in the dictionary's enumeration order)
        // and spell_z counts buttons, so spell_z % 2 alternates rows 0 and 1 across tiers instead
        // of restarting in each tier. Example: tiers holding 1 and then 2 spells give (column 0,
        // row 0), (1, 1), (1, 0).
        int spell_i = 0;
        int spell_z = 0;
        foreach (KeyValuePair <int, List <SpellKind>> spellsInTier in avaliableSpells)
        {
            foreach (SpellKind spell in spellsInTier.Value)
            {
                AddButtonBySpellKind(spell_i, spell_z % 2, spell, AbilityButtonPrefab);
                spell_z++;
            }
            spell_i++;
        }

        // Ability index for special buttons, counted from 0 across both additional-spell tables,
        // so the left and right extras share one sequence.
        int spell_right_number = 0;

        // Extra left spells take their column from the tier key minus one rather than from
        // spell_i, and their row continues the alternation left over from the main spells.
        foreach (KeyValuePair <int, List <SpellKind>> spellsInTier in avaliableAdditionalSpellsLeft)
        {
            foreach (SpellKind spell in spellsInTier.Value)
            {
                AbilityButtonSimple button = AddButtonToLeftPanel(spellsInTier.Key - 1, spell_z % 2, AbilityButtonPrefab);
                button.spellKind = spell;
                button.buttonType = AbilityButtonSimple.ButtonType.Special;
                button.SetAbilityIndex(spell_right_number);

                spell_z++;
                spell_right_number ++;
            }
            
        }
        // Counters restart so that monsters on the right panel begin at column 0, row 0.
        spell_i = 0;
        spell_z = 0;

        foreach (KeyValuePair <int, List <MonsterKind>> monstersInTier in avaliableMonsters)
        {
            foreach (MonsterKind monster in monstersInTier.Value)
            {
                AddButtonByMonsterKind(spell_i, spell_z % 2, monster, AbilityButtonPrefab);
                spell_z++;
            }
            spell_i++;
        }

        // Extra right spells carry spell_right_number on from the left extras (e.g. after 3 left
        // extras numbered 0 to 2, the first right extra gets 3) and continue the row alternation
        // left over from the monsters.
        foreach (KeyValuePair <int, List <SpellKind>> spellsInTier in avaliableAdditionalSpellsRight)
        {
            foreach (SpellKind spell in spellsInTier.Value)
            {
                AbilityButtonSimple Button = AddButtonToRightPanel(spellsInTier.Key - 1, spell_z % 2, AbilityButtonPrefab);
                Button.spellKind = spell;
                Button.buttonType = AbilityButtonSimple.ButtonType.Special;
                Button.SetAbilityIndex(spell_right_number);
                spell_z++;
                spell_right_number ++;
            }
			spell_i++;
            
        }
        // Refreshes every button now that all of them exist.
        NotifyResearchedTier();


        // The listener is set first so that the UpdateExpirience call that follows already sees
        // ExpBar.
        The.Players.Local.sessionPlayer.expListener = ExpBar;
        The.Players.Local.sessionPlayer.UpdateExpirience();

        // When building upgrade buttons are shown, the right resource header moves down to y -167,
        // and outside campaign games its gold counter is hidden.
        if (The.gameLogic.gui.ShowBuildingsUpgradesButtons)
        {
            headerPanelResourcesRight.localPosition = new Vector3(0, -167f, 0);
            if(Session.GameType != GameType.Campaign)
            {
                NGUITools.SetActive(headerPanelResourcesRight.FindChild("ResourceListenerGold").gameObject, false);
            }
        }

        // The fullscreen and sound buttons are found by child name and stored on the shared gui
        // object, where SyncFullScreen and SyncSound read them.
        The.gameLogic.gui.fullscreenButton = headerPanelResourcesRight.FindChild("MaximizeMinimizeButton");
		The.gameLogic.gui.SoundOnOffButton = headerPanelResourcesRight.FindChild("SoundOnOffButton");
        
		
		UIEventListener.Get(The.gameLogic.gui.fullscreenButton.gameObject).onClick = delegate(GameObject go) {
			Utils.ToggleFullscreen(); 
			return;
		};
		
		// Toggling sound is followed by SyncSound so the icon matches the new mute state.
		UIEventListener.Get(The.gameLogic.gui.SoundOnOffButton.gameObject).onClick = delegate(GameObject go) {
			Utils.ToggleSound(); 
			SyncSound();
			return;
		};
		
		SyncSound();
		
		
		// The fullscreen button is shown only when GlobalSetup allows fullscreen; its icon is
		// synced either way.
		NGUITools.SetActive(The.gameLogic.gui.fullscreenButton.gameObject, GlobalSetup.allowFullScreen);
		SyncFullScreen();

        // The config button opens or closes the in-game menu; the build button below is stored on
        // gui and toggles building status through The.ui.
        UIEventListener.Get(headerPanelLeft.FindChild("ConfigButton").gameObject).onClick = delegate(GameObject go) {
            The.gameLogic.gui.ToggleIngameMenu();
            return;
        };

        The.gameLogic.gui.buttonBuild = headerPanelRight.FindChild ("ButtonBuild").gameObject;

        UIEventListener.Get(The.gameLogic.gui.buttonBuild).onClick = delegate(GameObject go) {
            The.ui.toggleBuildingStatus();
            return;
        };

        // Replaces the inspector value with the Baker on this GameObject, or null if none is
        // attached, in which case Bake and ResizeScreen skip baking.
        Baker = GetComponent<Baker>();
    }
	
	/// <summary>
	/// Sets the toggle's child sprite to sound-on or sound-off from the current mute state; does
	/// nothing until the sound button has been found.
	/// </summary>
	private void SyncSound()
	{
        Transform soundB = The.gameLogic.gui.SoundOnOffButton;
        if (soundB != null)
        {
            if (!Utils.IsSoundMuted()) { Utils.SetSpriteName(soundB.FindChild("BackgroundSoundToggle"), "sound-on"); }
            else { Utils.SetSpriteName(soundB.FindChild("BackgroundSoundToggle"), "sound-off"); }
        }
	}

    /// <summary>
    /// Used as the finish callback of the hide and show slides of the right button panel.
    /// </summary>
    public void Bake()
    {
        if (Baker != null)
        {
            Baker.Bake();
        }
    }

    /// <summary>
    /// Shows the minimize sprite while in fullscreen and maximize otherwise; ResizeScreen also
    /// calls it, so each resize refreshes the icon.
    /// </summary>
    internal void SyncFullScreen()
    {
        if (The.gameLogic != null && The.gameLogic.gui.fullscreenButton != null)
        {
            Transform minimizeMaximize = The.gameLogic.gui.fullscreenButton.FindChild("BackgroundMinMax");
            if (Utils.IsFullscreen()) { Utils.SetSpriteName(minimizeMaximize, "minimize"); }
            else { Utils.SetSpriteName(minimizeMaximize, "maximize"); }
        }
    }

    


    /// <summary>
    /// Research of a tier is handled by refreshing every button through UpdateSpellButtons.
    /// </summary>
    internal void NotifyResearchedTier()
    {
        UpdateSpellButtons();
    }

    public void UpdateSpellButtons()
    {
        foreach (AbilityButtonSimple button in abilityButtons)
        {
            button.UpdateButton();
        }
    }

    /// <summary>
    /// Lets each button handle input; ManualUpdate drives this.
    /// </summary>
    public void ProcessSpellButtonsInput()
    {
        foreach (AbilityButtonSimple button in abilityButtons)
        {
            button.ProcessInput();
        }
    }

    /// <summary>
    /// Monster buttons go on the right grid; their ability index is column * 2 + row, e.g. column
    /// 2, row 1 gives 5.
    /// </summary>
    private void AddButtonByMonsterKind(int tierNumber, int monsterInTier, MonsterKind monsterKind, AbilityButtonSimple spellButtonStaticPrefab)
    {
        AbilityButtonSimple MonsterButton = AddButtonToRightPanel(tierNumber, monsterInTier, spellButtonStaticPrefab);
        MonsterButton.monsterKind = monsterKind;
        MonsterButton.buttonType = AbilityButtonSimple.ButtonType.Monster;
        MonsterButton.SetAbilityIndex(tierNumber * 2 + monsterInTier);
    }

    /// <summary>
    /// Clones the prefab under the right panel, links it back to this panel, registers it in
    /// abilityButtons and mirrors the left layout to negative x: x = -(column * 88) - 74, y = 25 +
    /// (1 - row) * 91 + 45, so row 0 sits at y 161 and row 1 at y 70. Returns the button so the
    /// caller can set its kind and type.
    /// </summary>
    private AbilityButtonSimple AddButtonToRightPanel(int tierNumber, int monsterInTier, AbilityButtonSimple spellButtonStaticPrefab)
    {
        AbilityButtonSimple monsterButton = NGUITools.AddChild(bottomButtonPanelRight.gameObject, spellButtonStaticPrefab.gameObject).GetComponent<AbilityButtonSimple>();
        monsterButton.SetPanel(this);
        AddAbilityButton(monsterButton);
        monsterButton.transform.localPosition = new Vector3(-tierNumber * SpellButtonWidth - 44 - SpellButtonOffsetX, SpellButtonOffsetY + (1 - monsterInTier) * SpellButtonHeight + 45, 0);
        return monsterButton;
    }

    /// <summary>
    /// Spell buttons use the left grid with the same column * 2 + row index.
    /// </summary>
    private void AddButtonBySpellKind(int tierNumber, int spellNumber, SpellKind spellKind, AbilityButtonSimple spellButtonStaticPrefab)
    {
        AbilityButtonSimple SpellButton = AddButtonToLeftPanel(tierNumber, spellNumber, spellButtonStaticPrefab);
        SpellButton.spellKind = spellKind;
        SpellButton.buttonType = AbilityButtonSimple.ButtonType.Spell;
        SpellButton.SetAbilityIndex(tierNumber * 2 + spellNumber);
    }

    /// <summary>
    /// Works like AddButtonToRightPanel but under the left panel at positive x = column * 88 + 74;
    /// column 2, row 1 lands at (250, 70). The index set here is a default that callers may
    /// replace, as the special-spell loops do.
    /// </summary>
    private AbilityButtonSimple AddButtonToLeftPanel(int tierNumber, int spellNumber, AbilityButtonSimple spellButtonStaticPrefab)
    {
        AbilityButtonSimple spellButton = NGUITools.AddChild(bottomButtonPanelLeft.gameObject, spellButtonStaticPrefab.gameObject).GetComponent<AbilityButtonSimple>();
        spellButton.SetAbilityIndex(tierNumber * 2 + spellNumber);
        spellButton.SetPanel(this);
        AddAbilityButton(spellButton);
        spellButton.transform.localPosition = new Vector3(tierNumber * SpellButtonWidth + 44 + SpellButtonOffsetX, SpellButtonOffsetY + (1 - spellNumber) * SpellButtonHeight + 45, 0);
        return spellButton;
    }

    /// <summary>
    /// Reads the typewriter component's mText when one is attached to the label, otherwise the
    /// label text; returns empty when there is no label.
    /// </summary>
    private string GetCurrentGoalText()
    {
        if (goalPanelLabel != null)
        {
            if(goalPanelLabel.gameObject.GetComponent<TypewriterEffect>() != null)
            {
                return goalPanelLabel.gameObject.GetComponent<TypewriterEffect>().mText;
            }
            return goalPanelLabel.text;
        }
        return string.Empty;
    }

    /// <summary>
    /// Shows a message that reverts after 5 seconds, or, given an empty message, puts the saved
    /// goal back at once. Only the first temporary message saves the current goal, so a chain of
    /// temporary messages still ends on the original goal.
    /// </summary>
    public void SetGoalTemp(string tmpMessage, bool bounce = true)
    {
        string currentText = GetCurrentGoalText();
        if (tmpMessage != string.Empty )
        {
            if (tmpMessage != currentText)
            {
                if(backupGoalText == string.Empty)
                {
                    backupGoalText = currentText;
                }

                The.ui.SetGoalUntranslated(tmpMessage, true);

                if (goalPanelLabel != null)
                {
                    // Bounce scales the label from 1.1 down to 1 over one second; without it the
                    // scale is set straight to 1.
                    if (bounce)
                    {
                        TweenScale tw = TweenScale.Begin(goalPanelLabel.gameObject, 1f, Vector3.one);
                        tw.from = new Vector3(1.1f, 1.1f, 1f);
                        tw.method = UITweener.Method.BounceIn;
                    }
                    else
                    {
                        goalPanelLabel.transform.localScale = Vector3.one;
                    }
                }
            }

            // Restarting the coroutine on every call makes the 5 seconds count from the latest
            // message, even a repeated one; both calls use the name string because StopCoroutine
            // by name only stops coroutines that were started by name.
            StopCoroutine("RemoveGoalTemp");
            StartCoroutine("RemoveGoalTemp");
        }
        // Properly quit temporary
        else
        {
            // Puts the saved goal back and forgets it, so the next temporary message saves the
            // current goal again.
            The.ui.SetGoalUntranslated(backupGoalText, false);
            backupGoalText = string.Empty;
        }
    }

    /// <summary>
    /// Waits 5 seconds, then ends the temporary message through the empty-message path of
    /// SetGoalTemp.
    /// </summary>
    private IEnumerator RemoveGoalTemp()
    {
        yield return new WaitForSeconds(5.0f);
        SetGoalTemp(string.Empty);
    }

    /// <summary>
    /// Shows a goal in the banner and resizes the background to fit it, or hides the banner for an
    /// empty message. instant skips the hiding, the typewriter and the tweens; dropTmpGoal stops a
    /// pending temporary-message restore so it cannot later overwrite this goal.
    /// </summary>
    public void SetGoal(string message, bool instant = false, bool dropTmpGoal = false)
    {
        // Goal Panel or Label is not initialized
        if (goalPanelLabel == null) { return; }

        if (dropTmpGoal)
        {
            StopCoroutine("RemoveGoalTemp");
            backupGoalText = string.Empty;
        }

        //Started typewriter effect gues to hide it and delete it
        if (!string.IsNullOrEmpty(message))
        {
            {
                //Hide goal before adution
                if (!instant)
                {
                    goalPanelLabel.enabled = false;
                }

                NGUITools.SetActive(goalPanel.gameObject, true);

                // The typewriter effect is replaced only when the text changes; sending the
                // current goal again leaves the running effect and the text as they are.
                if(goalPanelLabel.text != message)
                {
                    if (goalPanelLabel.gameObject.GetComponent<TypewriterEffect>() != null)
                    {
                        Destroy(goalPanelLabel.gameObject.GetComponent<TypewriterEffect>());
                    }
                }

                if (!instant && goalPanelLabel.text != message)
                {
                    goalPanelLabel.gameObject.AddComponent<TypewriterEffect>();
                }

                goalPanelLabel.text = message;

                // The label is enabled here whether or not it was hidden above.
                goalPanelLabel.enabled = true;

                Transform goal =  goalPanel.FindChild("BackgroundGoalNgui");

                UISprite uiSprite = goal.GetComponent<UISprite>();

                XmlSprite xmlSprite = goal.GetComponent<XmlSprite>();

                Transform goalTop = goalPanel.FindChild("Top");

                float animationTime = 0.3f;

                // The background size follows the label: e.g. a 300 x 40 label gives a 550 x 98
                // background with the Top child at y 98.
                float goalSpritheHeight =  goalPanelLabel.height + 58;

                // Fancy resize out
                if (uiSprite != null)
                {
                    if (!instant)
                    {
                        // Any scale tween on the label, such as the SetGoalTemp bounce, is
                        // disabled before the resize starts.
                        if (goalPanelLabel.gameObject.GetComponent<TweenScale>() != null)
                        {
                            goalPanelLabel.gameObject.GetComponent<TweenScale>().enabled = false;
                        }
                        UITweener tw = TweenWidth.Begin(uiSprite, animationTime, goalPanelLabel.width + 250);
                        tw.method = UITweener.Method.EaseInOut;

                        tw = TweenHeight.Begin(uiSprite, animationTime, (int) goalSpritheHeight);
                        tw.method = UITweener.Method.EaseInOut;

                        TweenPosition te = TweenPosition.Begin(goalTop.gameObject, animationTime, new Vector3(0, goalSpritheHeight, 0));
                        te.method = UITweener.Method.EaseInOut;
                    }
                    else
                    {
                        uiSprite.width = goalPanelLabel.width + 250;
                        uiSprite.height = (int)goalSpritheHeight;
                        goalTop.localPosition = new Vector3(0, goalSpritheHeight, 0);
                    }
                }
                else if (xmlSprite != null)
                {
                    xmlSprite.width = goalPanelLabel.width + 250;
                    xmlSprite.height = (int)goalSpritheHeight;
                }
            }
        }
        else
        {
            // An empty message clears the text and deactivates the whole panel; ShowGameGUI checks
            // this text before showing the panel again.
            goalPanelLabel.text = message;
            goalPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// While the panel is shown, stretches the background to the screen width in panel units,
    /// places the goal banner 5 units above the panel and restarts the Baker; in every case it then
    /// shrinks the camera viewport so it starts above the panel.
    /// </summary>
    public void ResizeScreen()
    {
        if(panelShown && GuiBottomBackground != null)
        {
            UISprite uiSprite = GuiBottomBackground.GetComponent<UISprite>();

            XmlSprite xmlSprite = GuiBottomBackground.GetComponent<XmlSprite>();

            if ( uiSprite != null )
            {
                uiSprite.width = (int)(GuiBase.screenWidth / GuiBase.resizeKoef);
            }

            if ( xmlSprite != null )
            {
                xmlSprite.width = (int)(GuiBase.screenWidth / GuiBase.resizeKoef);
            }

            goalPanel.localPosition = new Vector3(0, BottomPanelHeight + 5,-39.6f);

            if (Baker != null)
            {
                Baker.ManualStart();
            }
        }
        
        // Fraction of the screen height covered by the panel: e.g. 203 * 1 / 1015 = 0.2, giving a
        // camera rect that starts at y 0.2 with height 0.8; while hidden it is 0 and the camera
        // covers the whole screen.
        GuiBase.mainCameraHeight = BottomPanelHeight * GuiBase.resizeKoef / GuiBase.screenHeight;

        if (The.camera != null) The.camera.rect = new Rect(0, GuiBase.mainCameraHeight, 1, 1 - GuiBase.mainCameraHeight);

        SyncFullScreen();
    }

    /// <summary>
    /// Input is polled through this method rather than through a Unity Update on this component.
    /// </summary>
    internal void ManualUpdate()
    {
        ProcessSpellButtonsInput();
    }

    /// <summary>
    /// Enabling restores the panel height and recomputes the viewport; OnDisable only clears the
    /// flag, so ToggleVisibility resizes after hiding.
    /// </summary>
    void OnEnable()
    {
        panelShown = true;
        ResizeScreen();
    }

    void OnDisable()
    {
        panelShown = false;
    }

    /// <summary>
    /// Hides the exp bar, the tier button and the goal, then slides the bottom sprite down 200
    /// units and the button panels out to x ±485 over 0.2 s; Bake runs when the right panel's tween
    /// finishes.
    /// </summary>
    public void HideGameGUI()
    {
        if (ExpBar != null) { NGUITools.SetActiveSelf(ExpBar.gameObject, false); }
        if (tierButton != null) { NGUITools.SetActiveSelf(tierButton.gameObject, false); }
        if (goalPanel != null) { NGUITools.SetActiveSelf(goalPanel.gameObject, false); }

        float speedFactor = 0.2f;
        TweenPosition.Begin(GuiBottomSprite.gameObject, speedFactor, new Vector3(0f, -200f, -2f));
        TweenPosition.Begin(bottomButtonPanelLeft.gameObject, speedFactor, new Vector3(-485f, -30f, 0f));
        TweenPosition twp = TweenPosition.Begin(bottomButtonPanelRight.gameObject, speedFactor, new Vector3(485f, -30f, 0f));
        // Set replaces any earlier callback on that tween, and the true flag removes Bake after it
        // has fired once.
        EventDelegate.Set(twp.onFinished, Bake, true);
    }

    /// <summary>
    /// Reverses HideGameGUI over 0.1 s, showing the goal again only if it still has text.
    /// </summary>
    public void ShowGameGUI()
    {
        if (ExpBar != null) { NGUITools.SetActiveSelf(ExpBar.gameObject, true); }

        if (tierButton != null) { NGUITools.SetActiveSelf(tierButton.gameObject, true); }

        if (goalPanel != null && goalPanelLabel != null && goalPanelLabel.text != string.Empty) { NGUITools.SetActiveSelf(goalPanel.gameObject, true); }

        TweenPosition.Begin(GuiBottomSprite.gameObject, 0.1f, new Vector3(0f, 0f, -2f));

        TweenPosition.Begin(bottomButtonPanelLeft.gameObject, 0.1f, new Vector3(0f, 0f, 0f));
        TweenPosition twp = TweenPosition.Begin(bottomButtonPanelRight.gameObject, 0.1f, new Vector3(0f, 0f, 0f));
        EventDelegate.Set(twp.onFinished, Bake, true);
    }


    public void NotifyResourcesGathered()
    {
        foreach (AbilityButtonSimple button in abilityButtons)
        {
            button.NotifyResourcesGathered();
        }
    }

    /// <summary>
    /// Only acts once the game has started: the spell goes to the first button that matches it, and
    /// the search stops there.
    /// </summary>
    public void SpellAdded(Spell spell)
    {
        if (The.gameLogic.GameStarted)
        {
            foreach (AbilityButtonSimple button in abilityButtons)
            {
                if (button.MatchSpell(spell))
                {
                    button.AssignSpell(spell);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Unlike SpellAdded, this tells every matching button, not just the first.
    /// </summary>
    public void SpellRemoved(Spell spell)
    {
        if (The.gameLogic.GameStarted)
        {
            foreach (AbilityButtonSimple button in abilityButtons)
            {
                if (button.MatchSpell(spell))
                {
                    button.RemovedSpell(spell);
                }
            }
        }
    }

    /// <summary>
    /// Activates every matching button, once the game has started.
    /// </summary>
    public void ActivateSpellButton(Spell spell)
    {
        if (The.gameLogic.GameStarted)
        {
            foreach (AbilityButtonSimple button in abilityButtons)
            {
                if (button.MatchSpell(spell))
                {
                    button.Activate();
                }
            }
        }
    }

    /// <summary>
    /// Reports the queue state of the first button for this monster; returns false when no button
    /// matches.
    /// </summary>
    public bool IsUnitInQueue(MonsterKind monster)
    {
        foreach (AbilityButtonSimple button in abilityButtons)
            if (button.MatchMonsterKind(monster))
                return button.IsInQueue();

        return false;
    }


    /// <summary>
    /// Returns a fixed 207 scaled by resizeKoef, whether or not the panel is shown.
    /// </summary>
    public float GetBottomPanelHeight()
    {
        return 207f * GuiBase.resizeKoef;
    }

    /// <summary>
    /// Returns the first button matching the kind, or null.
    /// </summary>
    public AbilityButtonSimple GetMatchSpellKindButton(SpellKind spell)
    {
        foreach (AbilityButtonSimple button in abilityButtons)
        {
            if (button.MatchSpellKind(spell))
            {
                return button;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first button matching the monster, or null.
    /// </summary>
    public AbilityButtonSimple GetMatchMonsterKindButton(MonsterKind monster)
    {
        foreach (AbilityButtonSimple button in abilityButtons)
        {
            if (button.MatchMonsterKind(monster))
            {
                return button;
            }
        }
        return null;
    }

    public void AddAbilityButton(AbilityButtonSimple abilityButton)
    {
        abilityButtons.Add(abilityButton);
    }

    public void TierButtonBounce()
    {
        tierButton.Bounce();
    }

    /// <summary>
    /// Unless the game has ended, snaps the three panels back to their resting positions and shows
    /// the tier button. Running position tweens are disabled in every case, so an unfinished
    /// AddCinematicLines slide cannot move the panels afterwards.
    /// </summary>
    public void RemoveCinematicLines()
    {
        if (!The.gameLogic.GameEnded)
        {
            bottomButtonPanelLeft.localPosition = new Vector3(0, 0, -40);
            bottomButtonPanelRight.localPosition = new Vector3(0, 0, -40);
            bottomButtonPanel.localPosition = new Vector3(0, 0, 40);
            if (tierButton != null) { NGUITools.SetActiveSelf(tierButton.gameObject, true); }
        }

        TweenPosition twp;

        twp = bottomButtonPanelLeft.GetComponent<TweenPosition>();
        if ( twp != null )
        {
            twp.enabled = false;
        }

        twp = bottomButtonPanelRight.GetComponent<TweenPosition>();
        if ( twp != null )
        {
            twp.enabled = false;
        }

        twp = bottomButtonPanel.GetComponent<TweenPosition>();
        if ( twp != null )
        {
            twp.enabled = false;
        }
    }


    /// <summary>
    /// Slides the three panels down by SpellButtonCameraOverflow (26) units over slideTime with
    /// ease in-out, moves the bottom panel to z 33 as well, and hides the tier button;
    /// RemoveCinematicLines undoes this.
    /// </summary>
    public void AddCinematicLines(float slideTime)
    {
        TweenPosition.Begin(bottomButtonPanelLeft.gameObject, slideTime, new Vector3(0, -SpellButtonCameraOverflow, 0)).method = UITweener.Method.EaseInOut;
        TweenPosition.Begin(bottomButtonPanelRight.gameObject, slideTime, new Vector3(0, -SpellButtonCameraOverflow, 0)).method = UITweener.Method.EaseInOut;
        TweenPosition.Begin(bottomButtonPanel.gameObject, slideTime, new Vector3(0, -SpellButtonCameraOverflow, 33f)).method = UITweener.Method.EaseInOut;
        if (tierButton != null) { NGUITools.SetActiveSelf(tierButton.gameObject, false); }
    }
	
	/// <summary>
	/// Flips this GameObject's active state; deactivating runs OnDisable, which clears panelShown
	/// before ResizeScreen runs, so the camera gets the full screen back.
	/// </summary>
	public void ToggleVisibility()
	{
		NGUITools.SetActive(gameObject, !gameObject.activeSelf);
		ResizeScreen();
	}

    /// <summary>
    /// Hides the goal panel through the empty-message path of SetGoal.
    /// </summary>
    public void ClearGoal()
    {
        SetGoal(string.Empty);
    }

}
