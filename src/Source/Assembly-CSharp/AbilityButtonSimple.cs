/*
 * Binds one bottom-panel button either to a spell or to a monster kind, and keeps the button's
 * state and price view in step with the local player. A Spell, once bound by AssignSpell, reports
 * back through the ISpellListener members SpellStateChanged and RemovedSpell. Before a spell is
 * bound, the button works off research costs and unlock checks instead. Input arrives three ways:
 * UI callbacks (OnDrag, OnSelect, OnClick), key polling through cInput in Update, and a held press
 * flag. All of them funnel into Activate, which casts or dequeues a bound spell, or else tries to
 * research or unlock the kind. The visual hooks are empty virtuals for a subclass to fill, and
 * SetPanel must run first so that bottomPanel is available to the unlock and tier paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilityButtonSimple : MonoBehaviour, ISpellListener
{
    protected const bool AutoDropQueueonLacking = false;
    public SpellKind spellKind;
    public ButtonType _buttonType;
    public MonsterKind monsterKind;
    /// <summary>
    /// The setter recomputes Cost from the research cost of the matching config, so monsterKind or
    /// spellKind must already be set when buttonType is assigned. Spell and Special share one
    /// branch and read spellKind.
    /// </summary>
    public ButtonType buttonType
    {
        get
        {
            return _buttonType;
        }
        set
        {
            this._buttonType = value;
            switch (this._buttonType)
            {
                case ButtonType.Monster:
                    this.keyoffset = 0x11a;
                    // Assigning through the Cost property triggers ChangeCost when the value
                    // differs.
                    this.Cost = MonstersSetup.GetMonsterConfig(this.monsterKind, true).ResearchCost;
                    break;

                case ButtonType.Spell:
                case ButtonType.Special:
                    this.Cost = SpellsSetup.GetSpellConfig(this.spellKind).ResearchCost;
                    this.keyoffset = 0x31;
                    break;
            }
        }
    }

    internal BottomPanel bottomPanel;
    protected internal Spell spell;
    /// <summary>
    /// Read here to pick branches in NotifyResourcesGathered, but never written in this class; a
    /// subclass's SetState stores it.
    /// </summary>
    protected SpellState spellState;
    protected int abilityIndex;
    protected int currentStage;
    protected int keyoffset;
    /// <summary>
    /// Set by SpellButtonClick only for Stationary spells and cleared by SpellButtonRelease. While
    /// it is true, ProcessInput re-activates on every frame in which the spell can be cast.
    /// </summary>
    protected bool pressed;
    /// <summary>
    /// Name of the input key polled by ProcessInput; a subclass's SetShortcutLabel builds it.
    /// </summary>
    protected string keyName;
    protected bool resourceLacking;
    protected GameResources _Cost;

    /// <summary>
    /// ChangeCost runs only when the new value differs by != from the stored one, so re-assigning
    /// an equal cost does not redraw the price.
    /// </summary>
    protected GameResources Cost
    {
        get
        {
            return this._Cost;
        }
        set
        {
            if (this._Cost != value)
            {
                this._Cost = value;
                this.ChangeCost();
            }
        }
    }

    /// <summary>
    /// Marks that a drag began on this button's own gameObject; OnSelect treats a selection as a
    /// click only while this is set.
    /// </summary>
    private GameObject dragObject;

    #region Virtuak Methods

    protected virtual void ChangeCost()
    {
    }

    /// <summary>
    /// With a bound spell that is not Locked, checks the spell's cast cost against the local
    /// player's resources, using the spell's caster. Without a spell, only the Researched state
    /// checks the research cost of the monster or spell config. Special buttons with no spell do
    /// nothing here. The set passed to Fits is handed on to SetLackOfResources so that individual
    /// resources can be tinted.
    /// </summary>
    public void NotifyResourcesGathered()
    {
        if (this.spell != null)
        {
            if (this.spellState != SpellState.Locked)
            {
                HashSet<ResourceType> hashSet = new HashSet<ResourceType>();

                if (!The.Players.Local.Fits(this.spell.CastCost, this.spell.caster, hashSet))
                {
                    this.SetLackOfResources(true, hashSet, this.spell.CastCost, true);
                }
                else
                {
                    this.SetLackOfResources(false, hashSet, this.spell.CastCost, true);
                }
            }

            // Returning here keeps the research-cost check from running once a spell is bound.
            return;
        }

        if (this.spellState == SpellState.Researched)
        {
            HashSet<ResourceType> hashSet2;
            switch (this._buttonType)
            {
                case ButtonType.Monster:
                    {
                        hashSet2 = new HashSet<ResourceType>();
                        if (!The.Players.Local.Fits(MonstersSetup.GetMonsterConfig(this.monsterKind, true).ResearchCost, null, hashSet2))
                        {
                            this.SetLackOfResources(true, hashSet2, MonstersSetup.GetMonsterConfig(this.monsterKind, true).ResearchCost, true);
                        }
                        else
                        {
                            this.SetLackOfResources(false, hashSet2, MonstersSetup.GetMonsterConfig(this.monsterKind, true).ResearchCost, true);
                        }
                        break;
                    }
                case ButtonType.Spell:
                    {
                        hashSet2 = new HashSet<ResourceType>();
                        if (!The.Players.Local.Fits(SpellsSetup.GetSpellConfig(this.spellKind).ResearchCost, null, hashSet2))
                        {
                            this.SetLackOfResources(true, hashSet2, SpellsSetup.GetSpellConfig(this.spellKind).ResearchCost, true);
                        }
                        else
                        {
                            this.SetLackOfResources(false, hashSet2, SpellsSetup.GetSpellConfig(this.spellKind).ResearchCost, true);
                        }
                        break;
                    }
            }
        }
    }

    protected virtual void SetLackOfResources(bool newResourceLacking, HashSet<ResourceType> lackingRes, GameResources cost, bool alwaysShow = true)
    {
    }

    public virtual void UpdateCooldownPercent(float fillPercent, int secondsLeft)
    {
    }

    public virtual void ShowSpellInProcess()
    {
    }

    public virtual void HideSpellInProcess()
    {
    }

    public virtual void HideQueue()
    {
    }

    public virtual void ResetCooldown()
    {
    }

    public virtual void ShowQueue()
    {
    }

    public virtual void SetState(SpellState newSpellState)
    {
    }

    public virtual void SetSpellStage(int stage)
    {
    }

    public virtual void UpgradeSpellKind(SpellKind newSpellKind)
    {
    }

    #endregion Virtuak Methods

    /// <summary>
    /// Called by the bound spell as its listener, so spell is non-null here. Idle resets the
    /// cooldown display and rechecks resources. It also shows the in-process marker if the UI is
    /// still waiting for a spell target. In every state the queue icon is then synced from
    /// spell.IsInQueue.
    /// </summary>
    public void SpellStateChanged(SpellState oldState, SpellState newState)
    {
        switch (newState)
        {
            case SpellState.Idle:

                if (The.ui.uiStatus == UIStatus.WaitForSpellTarget)
                {
                    this.ShowSpellInProcess();
                }
                else
                {
                    this.HideSpellInProcess();
                }

                this.ResetCooldown();
                this.NotifyResourcesGathered();
                break;

            case SpellState.Casting:
                this.ShowSpellInProcess();
                break;

            case SpellState.Cooldown:
                this.HideSpellInProcess();
                break;
        }

        if (this.spell.IsInQueue)
        {
            this.ShowQueue();
        }
        else
        {
            this.HideQueue();
        }
    }

    /// <summary>
    /// Passed as the callback to the unlock popups in Activate. It refreshes the player's unlocked
    /// list, the tier button and then this button, so bottomPanel must already be set via SetPanel.
    /// </summary>
    public void OnUnlockUnitOrSpell()
    {
        The.Players.Local.UpdateUnlocked();

        this.bottomPanel.tierButton.UpdateButtonLevel();

        UpdateButton();
    }

    public void UpdateButton()
    {
        switch (this.buttonType)
        {
            case ButtonType.Monster:
                this.UpdateUnitButton(this.monsterKind);
                break;

            case ButtonType.Spell:
            case ButtonType.Special:
                this.UpdateSpellButton(this.spellKind);
                break;
        }
    }

    /// <summary>
    /// First tries to bind the hero's own spell of this kind; if one is found, AssignSpell sets the
    /// state and the method returns. Otherwise the checks run in priority order: available for
    /// research gives Researched, an existing spell gives its state, unlocked gives Unlocked, and
    /// anything else gives Locked.
    /// </summary>
    private void UpdateSpellButton(SpellKind aSpellkind)
    {
        if (this.spell == null && The.Players.Local.Hero != null)
        {
            Spell spell = The.Players.Local.Hero.SpellContainer.Get(aSpellkind);

            if (spell != null)
            {
                this.AssignSpell(spell);
                return;
            }
        }

        if (The.Players.Local.IsAvailableForResearch(aSpellkind))
        {
            this.SetState(SpellState.Researched);
        }
        else if (this.spell != null)
        {
            this.SetState(this.spell.spellState);
        }
        else if (The.Players.Local.IsUnlocked(aSpellkind))
        {
            this.SetState(SpellState.Unlocked);
        }
        else
        {
            this.SetState(SpellState.Locked);
        }
    }

    /// <summary>
    /// With no bound spell, searches the unit-build container for a build spell of this monster
    /// kind. The cast throws if any entry is not a UnitBuildSpell. If nothing is found, the state
    /// comes from the unlocked and researched-tier checks.
    /// </summary>
    private void UpdateUnitButton(MonsterKind aMonsterKind)
    {
        if (this.spell == null)
        {
            foreach (Spell spell in The.Players.Local.UnitBuildContainer.allSpells)
            {
                UnitBuildSpell unitSpell = (UnitBuildSpell) spell;
                if (unitSpell.monsterKind == aMonsterKind)
                {
                    this.AssignSpell(spell);
                    return;
                }
            }

            if (The.Players.Local.IsUnlocked(this.monsterKind) && The.Players.Local.IsInResearchedTier(aMonsterKind))
            {
                this.SetState(SpellState.Researched);
            }
            else if (The.Players.Local.IsUnlocked(this.monsterKind))
            {
                this.SetState(SpellState.Unlocked);
            }
            else
            {
                this.SetState(SpellState.Locked);
            }
        }
        else
        {
            // A bound spell that has left the container drops the button back to Unlocked, but the
            // spell reference is kept.
            if (!The.Players.Local.UnitBuildContainer.allSpells.Contains(this.spell))
            {
                this.SetState(SpellState.Unlocked);
            }
        }
    }

    /// <summary>
    /// Monster buttons match only UnitBuildSpell instances with the same monster kind; any other
    /// spell falls through to false.
    /// </summary>
    internal bool MatchSpell(Spell spell)
    {
        switch (this.buttonType)
        {
            case ButtonType.Monster:
                UnitBuildSpell unitSpell = spell as UnitBuildSpell;

                if (unitSpell != null)
                {
                    return unitSpell.monsterKind == this.monsterKind;
                }
                break;

            case ButtonType.Spell:
                return spell.spellKind == this.spellKind;

            case ButtonType.Special:
                return spell.spellKind == this.spellKind;
        }

        return false;
    }

    /// <summary>
    /// Registering as listener is what makes the spell call SpellStateChanged and RemovedSpell. The
    /// price switches from research cost to cast cost.
    /// </summary>
    public void AssignSpell(Spell theSpell)
    {
        this.spell = theSpell;
        this.spell.listener = this;

        this.Cost = this.spell.CastCost;

        this.SetState(theSpell.spellState);

        RemoveTweenIfNeeded();
    }

    protected virtual void RemoveTweenIfNeeded()
    {
    }

    /// <summary>
    /// Unity's overloaded == reports a destroyed component as null, so these helpers return null or
    /// Vector3.zero instead of touching a destroyed object.
    /// </summary>
    GameObject GetGameObject()
    {
        return this == null ? null : this.gameObject;
    }

    Vector3 GetTransformPosition()
    {
        return this == null ? Vector3.zero : this.transform.position;
    }

    /// <summary>
    /// A selection that follows a drag on this same button counts as a click. Any selection then
    /// clears the drag marker.
    /// </summary>
    void OnSelect(bool selected)
    {
        if (selected && dragObject == gameObject)
        {
            OnClick();
        }

        dragObject = null;
    }

    void OnDrag(Vector2 delta)
    {
        dragObject = gameObject;
    }

    void OnDrop(GameObject go)
    {
        dragObject = null;
    }

    void OnClick()
    {
        Activate(GetGameObject());
        dragObject = null;
    }

    public void Activate()
    {
        Activate(GetGameObject());
    }

    /// <summary>
    /// Returns at once if the UI blocks this element. With a spell, a queued spell that accepts
    /// manual dequeue is cancelled. Otherwise the cast is tried only when there is no caster or the
    /// caster's ai is enabled. Without a spell, the monster path is tried before the spell path,
    /// each requiring a non-default kind that the player can unlock.
    /// </summary>
    public void Activate(GameObject go)
    {
        if (The.ui.GuiElementIsBlocked(go))
        {
            return;
        }

        if (this.spell != null)
        {
            // Short-circuit evaluation means OnManualDequeue is called only for a spell that is
            // already queued.
            if (spell.IsInQueue && spell.OnManualDequeue())
            {
                The.ui.CancelSpell(spell);
                this.HideQueue();
            }
            else if (this.spell.caster == null || this.spell.caster.ai.enabled)
            {
                if (The.ui.TryCastSpell(this.spell))
                {
                    if (this.spell.IsInQueue)
                    {
                        this.ShowQueue();
                    }
                    else if (this.spell.IsCasting())
                    {
                        this.ShowSpellInProcess();
                    }
                }
            }
        }
        else if (this.monsterKind != default(MonsterKind) && The.Players.Local.IsCanUnlock(this.monsterKind))
        {
            // Research goes ahead only when the monster is unlocked and in a researched tier; on
            // success the price is animated and the research is recorded. Otherwise the player
            // gets a hint: an unlock popup that calls back OnUnlockUnitOrSpell, or a bounce of the
            // tier button.
            if (The.Players.Local.IsUnlocked(this.monsterKind) && The.Players.Local.IsInResearchedTier(this.monsterKind))
            {
                if (The.Players.Local.ResearchMonster(this.monsterKind, true))
                {
                    MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig(this.monsterKind, true);
                    this.AnimatePrice(monsterConfig.ResearchCost);
                    StatisticCollector.Researched(this.monsterKind.ToString(), Player.Human);
                }
            }
            else if (!The.Players.Local.IsUnlocked(this.monsterKind))
            {
                The.ui.SetGoalTemp(Localization.Localize("MustUnlockUnit"), true);
                GuiBase.ShowSmallUnitPopup(this.monsterKind, The.Players.Local.sessionPlayer, new Action(this.OnUnlockUnitOrSpell));
            }
            else if (!The.Players.Local.IsInResearchedTier(this.monsterKind))
            {
                The.ui.SetGoalTemp(Localization.Localize("MustResearchUnit"), true);
                this.bottomPanel.TierButtonBounce();
            }
        }
        else if ((this.spellKind != default(SpellKind)) && The.Players.Local.IsCanUnlock(this.spellKind))
        {
            if (The.Players.Local.IsAvailableForResearch(this.spellKind))
            {
                if (The.Players.Local.ResearchSpell(this.spellKind, true))
                {
                    SpellConfig spellConfig = PrefabLibrary.GetSpellConfig(this.spellKind);
                    this.AnimatePrice(spellConfig.ResearchCost);
                    StatisticCollector.Researched(this.spellKind.ToString(), Player.Human);
                }
            }
            else if (!The.Players.Local.IsUnlocked(this.spellKind))
            {
                The.ui.SetGoalTemp(Localization.Localize("MustUnlockSpell"), true);
                GuiBase.ShowSmallSpellPopup(this.spellKind, The.Players.Local.sessionPlayer, new Action(this.OnUnlockUnitOrSpell));
            }
            else if (!The.Players.Local.IsSpellResearched(this.spellKind))
            {
                The.ui.SetGoalTemp(Localization.Localize("MustResearchSpell"), true);
                this.bottomPanel.TierButtonBounce();
            }
        }
    }

    public void AnimatePrice(GameResources cost)
    {
        The.gameLogic.gui.AnimatePrice(cost, 200, this.GetTransformPosition());
    }

    /// <summary>
    /// The index feeds SetShortcutLabel, which in a subclass turns it into the polled key name.
    /// </summary>
    public void SetAbilityIndex(int index)
    {
        this.abilityIndex = index;
        this.SetShortcutLabel();
    }

    protected virtual void SetShortcutLabel()
    {
    }

    public bool MatchSpellKind(SpellKind spellKind)
    {
        return this.spellKind == spellKind;
    }

    public bool MatchMonsterKind(MonsterKind monster)
    {
        return monster == this.monsterKind;
    }

    /// <summary>
    /// Clears the binding whatever spell is passed and forces the Locked state.
    /// </summary>
    public void RemovedSpell(Spell theSpell)
    {
        this.spell = null;
        this.SetState(SpellState.Locked);
    }

    private void Update()
    {
        ProcessInput();
    }

    /// <summary>
    /// Key input is ignored during a cinematic, but the cooldown display and the held-press path
    /// still run. A key-down activates when there is no spell or the spell wants Began or Ended. A
    /// held key activates on every frame for a Stationary spell, so holding it for 3 frames calls
    /// Activate 3 times.
    /// </summary>
    public void ProcessInput()
    {
        if (!The.gameLogic.gui.cinematic.cinematicEnabled)
        {
            bool callActivate =
                  (cInput.GetKeyDown(keyName) &&
                        (spell == null || spell.config.RequiredTouchPhase == TouchPhase.Began || spell.config.RequiredTouchPhase == TouchPhase.Ended)) ||
                  (
                        (cInput.GetKey(keyName) && spell != null && spell.config.RequiredTouchPhase == TouchPhase.Stationary)
                        );

            if (callActivate)
            {
                Activate(GetGameObject());
            }
        }

        // update cooldown
        if (this.spell != null)
        {
            this.UpdateCooldownPercent(this.spell.GetCooldownPercent(), this.spell.GetCooldownSeconds());

            // The on-screen held press re-tries Activate on every frame in which the spell could
            // be cast apart from its cost.
            if (this.spell.CanCastIgnoringMoneyCheck() && this.pressed)
            {
                Activate(GetGameObject());
            }
        }
    }

    private bool IsSpellButtonDown(string buttonName)
    {
        if ((spell != null) && (spell.config.RequiredTouchPhase == TouchPhase.Stationary))
        {
            return Input.GetButton(buttonName);
        }
        else
        {
            return Input.GetButtonDown(buttonName);
        }
    }

    /// <summary>
    /// Only Stationary spells arm the held press; other spells rely on the click path.
    /// </summary>
    public void SpellButtonClick()
    {
        if ((spell != null) && (spell.config.RequiredTouchPhase == TouchPhase.Stationary))
        {
            this.pressed = true;
        }
    }

    public void SpellButtonRelease()
    {
        this.pressed = false;
    }

    public override string ToString()
    {
        return string.Format("{0}, Spell: {1}, SpellState: {2}, ButtonType: {3}, SpellKind: {4}, MonsterKind: {5}, AbilityIndex: {6} off{7}", new object[] { base.ToString(), this.spell, this.spellState, this.buttonType, this.spellKind, this.monsterKind, this.abilityIndex, this.keyoffset });
    }

    /// <summary>
    /// Reports false when no spell is bound.
    /// </summary>
    public bool IsInQueue()
    {
        if (this.spell == null)
        {
            return false;
        }

        return this.spell.IsInQueue;
    }

    /// <summary>
    /// Stores the panel and resets the button to a cleared cooldown and the Locked state through
    /// SetState.
    /// </summary>
    public void SetPanel(BottomPanel bottomPanel1)
    {
        this.bottomPanel = bottomPanel1;

        this.ManualStart();
    }

    private void ManualStart()
    {
        this.ResetCooldown();
        this.SetState(SpellState.Locked);
    }

    /// <summary>
    /// Spell is 0, so an unset _buttonType reads as Spell.
    /// </summary>
    public enum ButtonType
    {
        Spell = 0,
        Monster = 1,
        Special = 2,
    }
}
