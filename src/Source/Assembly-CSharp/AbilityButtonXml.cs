/*
 * Fills in the visual hooks of AbilityButtonSimple for a button built from XmlSprite and XmlLabel
 * parts and NGUI helpers. Awake finds the price icons and labels by child name, and for a
 * SteamHero it uses the Bullets icon in place of Energy. ChangeCost stacks the visible price
 * icons. SetState swaps the icon, lock overlay and shortcut, re-bakes the bottom panel, and then
 * re-runs the resource check, which ends in SetLackOfResources tinting the border and price
 * labels. RemoveTweenIfNeeded strips the cooldown visuals on low-quality hardware or for spells
 * that use the fast GUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilityButtonXml : AbilityButtonSimple
{
    #region Variables

    /// <summary>
    /// Optional; every use checks it for null, because RemoveTweenIfNeeded may destroy it.
    /// </summary>
    public XmlSprite UIprogress;
    public XmlLabel loadingLabel;

    public XmlSprite Texture;
    public XmlSprite Lock;
    public XmlSprite border;

    public GameObject QueueIcon;

    public GameObject SpellProcessIndicator;

    public GameObject Price;
    public ShortCutObject ShortCutPanel;

    /// <summary>
    /// Filled by Awake from the children of Price; Energy may point at the Bullets object.
    /// </summary>
    internal GameObject Crystal;
    internal GameObject Wood;
    internal GameObject Energy;
    internal GameObject Gold;

    internal XmlLabel PriceCrystal;
    internal XmlLabel PriceWood;
    internal XmlLabel PriceEnergy;
    internal XmlLabel PriceGold;

    internal XmlLabel ShortCut;

    #endregion

    private UIButtonScale uiButtonScale;

    /// <summary>
    /// Hides all four icons, then shows one icon per non-zero resource, stacking them 19 units
    /// apart in enumeration order. For example, Wood 50, Gold 0, Crystal 20 puts Wood at y 0 and
    /// Crystal at y 19, and leaves Gold hidden. Any resource type other than Wood, Crystal or Gold
    /// uses the Energy slot.
    /// </summary>
    protected override void ChangeCost()
    {
        NGUITools.SetActive(Gold, false);
        NGUITools.SetActive(Wood, false);
        NGUITools.SetActive(Crystal, false);
        NGUITools.SetActive(Energy, false);

        int yoffset = 0;

        foreach (KeyValuePair<ResourceType, int> aGameResource in Cost)
        {
            if (aGameResource.Value != 0)
            {
                XmlLabel priceLabel;
                GameObject priceIcon;

                switch (aGameResource.Key)
                {
                    case ResourceType.Wood:
                        priceLabel = PriceWood;
                        priceIcon = Wood;
                        break;

                    case ResourceType.Crystal:
                        priceLabel = PriceCrystal;
                        priceIcon = Crystal;
                        break;

                    case ResourceType.Gold:
                        priceLabel = PriceGold;
                        priceIcon = Gold;
                        break;

                    default:
                        priceLabel = PriceEnergy;
                        priceIcon = Energy;
                        break;
                }

                priceLabel.text = Cost[aGameResource.Key].ToString();
                priceIcon.transform.localPosition = (Vector2) new Vector2(0, yoffset * 19);
                NGUITools.SetActive(priceIcon.gameObject, true);
                yoffset++;
            }
        }
    }

    /// <summary>
    /// The key name is SpellN or SpecialN when spellKind is set, and UnitN otherwise, where N is
    /// abilityIndex plus 1; index 0 on a Spell button gives Spell1. The choice is made on spellKind
    /// first, then buttonType, and this is the name ProcessInput polls.
    /// </summary>
    protected override void SetShortcutLabel()
    {
        if (this.spellKind != default(SpellKind))
        {
            if (this.buttonType == ButtonType.Spell)
            {
                this.keyName = string.Format("Spell{0}", this.abilityIndex + 1);
            }
            else
            {
                this.keyName = string.Format("Special{0}", this.abilityIndex + 1);
            }
        }
        else
        {
            this.keyName = string.Format("Unit{0}", this.abilityIndex + 1);
        }

        this.ShortCutPanel.SetKey(this.keyName);
        this.ShortCutPanel.Sync(false);
    }

    protected void OnTooltip(bool show)
    {
        if (show)
        {
            UITooltip.ShowText(this.spellKind.ToString() + " " + this.monsterKind.ToString());
        }
        else
        {
            UITooltip.ShowText(null);
        }
    }

    protected void EnableShortcut()
    {
        this.ShortCutPanel.Sync(true);
    }

    protected void DisableShortcut()
    {
        this.ShortCutPanel.Sync(false);
    }

    /// <summary>
    /// For a SteamHero the Energy slot is bound to the Bullets child and the Energy child is
    /// hidden; for every other hero it is the reverse. Energy costs then show in whichever object
    /// is active. Price and Lock start hidden.
    /// </summary>
    protected void Awake()
    {
        this.uiButtonScale = this.GetComponent<UIButtonScale>();

        this.ShortCut = this.ShortCutPanel.transform.FindChild("KeycodeLabel").GetComponent<XmlLabel>();

        this.Crystal = this.Price.transform.FindChild("Crystal").gameObject;
        this.Wood = this.Price.transform.FindChild("Wood").gameObject;

        if (The.Players.Local.sessionPlayer.HeroMonster == MonsterKind.SteamHero)
        {
            this.Energy = this.Price.transform.FindChild("Bullets").gameObject;
            NGUITools.SetActive(this.Price.transform.FindChild("Energy").gameObject, false);
        }
        else
        {
            this.Energy = this.Price.transform.FindChild("Energy").gameObject;
            NGUITools.SetActive(this.Price.transform.FindChild("Bullets").gameObject, false);
        }

        this.Gold = this.Price.transform.FindChild("Gold").gameObject;

        this.PriceCrystal = this.Crystal.transform.FindChild("Label").GetComponent<XmlLabel>();
        this.PriceWood = this.Wood.transform.FindChild("Label").GetComponent<XmlLabel>();
        this.PriceEnergy = this.Energy.transform.FindChild("Label").GetComponent<XmlLabel>();
        this.PriceGold = this.Gold.transform.FindChild("Label").GetComponent<XmlLabel>();

        this.Price.SetActive(false);
        NGUITools.SetActive(this.Lock.gameObject, false);

        // Once the scale component is destroyed, EnableButton and DisableButton skip it through
        // their null checks.
        if (QualityDetection.IsAtmost(Quality.LegacyMobile))
        {
            // no button animation for inefficient hardware
            if (this.uiButtonScale != null)
            {
                UnityEngine.Object.Destroy(this.uiButtonScale);
            }
        }
    }

    /// <summary>
    /// Only ever called with a bound spell, since it reads spell.config. Non-default-attack spells
    /// show whole seconds left, or a blank label at 0 or below. Default attacks leave the label
    /// untouched.
    /// </summary>
    public override void UpdateCooldownPercent(float fillPercent, int secondsLeft)
    {
        if (this.UIprogress != null)
        {
            this.UIprogress.fillAmount = fillPercent;
        }

        if (!this.spell.config.DefaultAttack)
        {
            if (secondsLeft > 0)
            {
                this.loadingLabel.text = secondsLeft.ToString();
            }
            else
            {
                this.loadingLabel.text = string.Empty;
            }
        }
    }

    public override void ShowSpellInProcess()
    {
    }

    public override void HideSpellInProcess()
    {
    }

    public override void HideQueue()
    {
        if (this.QueueIcon != null)
        {
            NGUITools.SetActive(QueueIcon, false);
        }
    }

    public override void ResetCooldown()
    {
        if (this.UIprogress != null)
        {
            this.UIprogress.fillAmount = 0.0f;
        }

        this.loadingLabel.text = string.Empty;
    }

    public override void ShowQueue()
    {
        NGUITools.SetActive(QueueIcon, true);
    }

    /// <summary>
    /// The Unity null check skips a destroyed button. Enabling the collider lets the button receive
    /// input again.
    /// </summary>
    protected void EnableButton()
    {
        if (this != null)
        {
            this.collider.enabled = true;

            if (this.uiButtonScale != null)
            {
                this.uiButtonScale.enabled = true;
            }
        }
    }

    /// <summary>
    /// Turns off only the press animation; the collider stays enabled.
    /// </summary>
    protected void DisableButton()
    {
        if (this.uiButtonScale != null)
        {
            this.uiButtonScale.enabled = false;
        }
    }

    /// <summary>
    /// Does nothing for the same kind. Otherwise it switches the kind, shows the stage-0 icon and
    /// re-bakes the panel.
    /// </summary>
    public override void UpgradeSpellKind(SpellKind newSpellKind)
    {
        if (this.spellKind != newSpellKind)
        {
            Debug.Log("new state =" + this.spellKind + "->" + newSpellKind);

            this.spellKind = newSpellKind;
            this.Texture.spriteName = Utils.GetSpriteName(this.spellKind, "icon90", 0);

            The.gameLogic.gui.bottomPanel.Bake();
        }
    }

    /// <summary>
    /// Redraws the icon for the new stage only when it changes, then re-bakes the panel.
    /// </summary>
    public override void SetSpellStage(int stage)
    {
        if (this.currentStage != stage)
        {
            this.currentStage = stage;

            this.Texture.spriteName = Utils.GetSpriteName(this.spellKind, "icon90", stage);

            The.gameLogic.gui.bottomPanel.Bake();
        }
    }

    /// <summary>
    /// Every call hides the in-process and queue markers and re-enables the button. Only a real
    /// state change swaps visuals and bakes the panel. The state is then stored and the resource
    /// tint recomputed.
    /// </summary>
    public override void SetState(SpellState newSpellState)
    {
        HideSpellInProcess();
        HideQueue();

        EnableButton();

        if (this.spellState != newSpellState)
        {
            switch (newSpellState)
            {
                case SpellState.Locked:
                    this.Texture.spriteName = "locked-unit";
                    NGUITools.SetActive(QueueIcon, false);
                    this.ShortCutPanel.Sync(false);
                    DisableButton();
                    DisableShortcut();
                    break;

                case SpellState.Unlocked:
                    // A monster without a prefab config falls back to Locked through a recursive
                    // call. The return stops the outer call from overwriting spellState with the
                    // original state afterwards.
                    if (this.monsterKind != default(MonsterKind))
                    {
                        this.Texture.spriteName = this.monsterKind.ToString().ToLower() + "-disabled-monster-icon90";

                        if (PrefabLibrary.GetMonsterPrefabConfig(this.monsterKind, false) == null)
                        {
                            this.SetState(SpellState.Locked);
                            return;
                        }
                    }
                    else if (this.spellKind != default(SpellKind))
                    {
                        this.Texture.spriteName = this.spellKind.ToString().ToLower() + "-disabled-spell-icon90";
                    }

                    NGUITools.SetActive(this.Lock.gameObject, true);
                    DisableShortcut();
                    break;

                // Researched uses the same disabled icon as Unlocked, but with the lock overlay
                // hidden and the shortcut enabled.
                case SpellState.Researched:
                    NGUITools.SetActive(this.Lock.gameObject, false);
                    EnableShortcut();
                    if (this.monsterKind != default(MonsterKind))
                    {
                        this.Texture.spriteName = this.monsterKind.ToString().ToLower() + "-disabled-monster-icon90";

                        if (PrefabLibrary.GetMonsterPrefabConfig(this.monsterKind, false) == null)
                        {
                            this.SetState(SpellState.Locked);
                            return;
                        }
                    }
                    else if (this.spellKind != default(SpellKind))
                    {
                        this.Texture.spriteName = this.spellKind.ToString().ToLower() + "-disabled-spell-icon90";
                    }
                    break;

                case SpellState.Researching:
                    NGUITools.SetActive(this.Lock.gameObject, false);
                    EnableShortcut();
                    if (this.monsterKind != default(MonsterKind))
                    {
                        this.Texture.spriteName = Utils.GetSpriteName(this.monsterKind, "icon90");
                    }
                    else if (this.spellKind != default(SpellKind))
                    {
                        this.Texture.spriteName = Utils.GetSpriteName(this.spellKind, "icon90", 0);
                    }
                    break;

                // Remaining states show the full icon; spells take it from the bound spell's kind
                // rather than from spellKind.
                default:
                    NGUITools.SetActive(this.Lock.gameObject, false);
                    EnableShortcut();
                    if (this.monsterKind != default(MonsterKind))
                    {
                        this.Texture.spriteName = Utils.GetSpriteName(this.monsterKind, "icon90");
                    }
                    else if (this.spell != null)
                    {
                        this.Texture.spriteName = Utils.GetSpriteName(this.spell.spellKind, "icon90", 0);
                    }
                    break;
            }

            The.gameLogic.gui.bottomPanel.Bake();
        }

        this.spellState = newSpellState;

        NotifyResourcesGathered();
    }

    /// <summary>
    /// The border turns red while resources are lacking. Each price label is green unless its type
    /// is in lackingRes, in which case it turns red.
    /// </summary>
    protected override void SetLackOfResources(bool newResourceLacking, HashSet<ResourceType> lackingRes, GameResources cost, bool alwaysShow = true)
    {
        this.resourceLacking = newResourceLacking;

        if (this.resourceLacking)
        {
            this.border.color = new Color(1, 0, 0);
        }
        else
        {
            this.border.color = new Color(1, 1, 1);
        }

        Color DefaultColor = new Color(0, 1, 0);
        Color CrystalColor = DefaultColor;
        Color WoodColor = DefaultColor;
        Color EnergyColor = DefaultColor;
        Color GoldColor = DefaultColor;

        foreach (ResourceType aResource in lackingRes)
        {
            switch (aResource)
            {
                case ResourceType.Crystal:
                    CrystalColor = new Color(1, 0, 0);
                    break;

                case ResourceType.Wood:
                    WoodColor = new Color(1, 0, 0);
                    break;

                case ResourceType.Energy:
                    EnergyColor = new Color(1, 0, 0);
                    break;

                case ResourceType.Gold:
                    GoldColor = new Color(1, 0, 0);
                    break;
            }
        }

        this.PriceCrystal.color = CrystalColor;
        this.PriceWood.color = WoodColor;
        this.PriceEnergy.color = EnergyColor;
        this.PriceGold.color = GoldColor;

        // check for Gold and if it's present in Price - force showing price
        if ((cost.ContainsKey(ResourceType.Gold) && (cost[ResourceType.Gold] > 0)) || alwaysShow)
        {
            newResourceLacking = true;
        }

        if (this.Price != null)
        {
            this.Price.SetActive(newResourceLacking);
        }

    }

    /// <summary>
    /// Runs from AssignSpell. On LegacyMobile quality or for a spell with UseFastGUI, it removes
    /// the queue icon's rotation tween and destroys the progress sprite's object. The null checks
    /// on UIprogress then skip it.
    /// </summary>
    protected override void RemoveTweenIfNeeded()
    {
        if (QualityDetection.IsAtmost(Quality.LegacyMobile) || this.spell.UseFastGUI)
        {
            // remove the cooldown visual management
            TweenRotation rotation = this.QueueIcon.GetComponent<TweenRotation>();

            if (rotation != null)
            {
                UnityEngine.Object.Destroy(rotation);
            }

            if (this.UIprogress != null)
            {
                this.UIprogress.fillAmount = 0.0f;
                UnityEngine.Object.Destroy(this.UIprogress.gameObject);
            }
        }
    }
}
