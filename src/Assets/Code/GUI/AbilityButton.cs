/*
 * Drives one ability slot in the NGUI hotbar: Awake finds the price, lock and shortcut child
 * widgets, and the base class then pushes updates through the overrides for cost, shortcut label,
 * cooldown, queue, lacking resources and spell state. SetState picks the icon sprite and the lock
 * and shortcut visibility, then calls NotifyResourcesGathered. SetLackOfResources colours the
 * price labels and decides whether the price panel shows. Awake must run before any of these,
 * because the resource slots and their labels are only looked up there.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityButton : AbilityButtonSimple
{
	public UISprite UIprogress;
	public UILabel loadingLabel;

	public UISprite Texture;
    public UISprite Lock;
    public UISprite border;
	public GameObject QueueIcon;
	public GameObject SpellProcessIndicator;
	public GameObject Price;
	public GameObject ShortCutPanel;

	
    /// <summary>
    /// Filled in Awake from children of Price; the Energy slot holds the "Bullets" child instead
    /// when the local hero is a SteamHero.
    /// </summary>
    internal GameObject Crystal;
    internal GameObject Wood;
    internal GameObject Energy;
	internal GameObject Gold;

    internal UILabel PriceCrystal;
    internal UILabel PriceWood;
    internal UILabel PriceEnergy;
	internal UILabel PriceGold;
    internal UILabel ShortCut;

    private UIButton uiButton;
    private UIButtonScale uiButtonScale;

    /// <summary>
    /// Hides all four slots, then shows one per non-zero cost entry, stacked upward 19 units apart
    /// in enumeration order; e.g. wood 50 and gold 20 put the first one shown at y 0 and the second
    /// at y 19. Zero entries take no slot, so no gaps appear.
    /// </summary>
    protected override void ChangeCost()
    {
        NGUITools.SetActive(Gold, false);
        NGUITools.SetActive(Wood, false);
        NGUITools.SetActive(Crystal, false);
        NGUITools.SetActive(Energy, false);

        int offset = 0;
        foreach (KeyValuePair<ResourceType, int> resourceType in Cost)
        {
            if (resourceType.Value == 0)
				continue;

            GameObject  resourceValueLabel;
            UILabel     resourceValueText;
            switch (resourceType.Key)
            {
                case ResourceType.Wood:     resourceValueText = PriceWood;      resourceValueLabel = Wood;      break;
		        case ResourceType.Crystal:  resourceValueText = PriceCrystal;   resourceValueLabel = Crystal;   break;
				case ResourceType.Gold:     resourceValueText = PriceGold;      resourceValueLabel = Gold;      break;
                // Any type other than wood, crystal or gold, energy included, uses the energy
                // slot.
                default:                    resourceValueText = PriceEnergy;    resourceValueLabel = Energy;    break;
            }

            resourceValueText.text = Cost[resourceType.Key].ToString();
            resourceValueLabel.transform.localPosition = new Vector2(0, offset * 19);
            NGUITools.SetActive(resourceValueLabel.gameObject, true);
            ++offset;
        }
    }

    protected override void SetShortcutLabel()
    {
        // The shortcut name is 1-based: index 0 gives "Unit1" for a plain unit or "Spell1" for any
        // non-default spell kind.
        keyName = spellKind != SpellKind.DEFAULT ? string.Format("Spell{0}", abilityIndex + 1) : string.Format("Unit{0}", abilityIndex + 1);
			
        KeyCode key = (KeyCode)(keyoffset + abilityIndex);
        string value = key.ToString();
		// Keys strictly between Alpha0 and Alpha9 show just their digit, e.g. Alpha3 shows "3";
		// every other key, Alpha0 and Alpha9 included, shows its enum name.
		if(key < KeyCode.Alpha9 && key > KeyCode.Alpha0)
		{
			value = ((int)key - (int)KeyCode.Alpha0).ToString();     
		}
		ShortCut.text = value;
		// The label is set but the panel starts hidden; EnableShortcut shows it later when
		// SetState reaches an available state and shortcuts are turned on.
		NGUITools.SetActive(ShortCutPanel, false);
	}

    protected void OnTooltip(bool show)
    {
        if(show)
        {
            UITooltip.ShowText(spellKind + " " + monsterKind);
        }
        else
        {
            UITooltip.ShowText(null);
        }
    }

    protected void EnableShortcut()
    {
        if (GuiBase.ShowShortcuts)
			NGUITools.SetActive(ShortCutPanel, true);
	}
	
	protected void DisableShortcut()
	{
		NGUITools.SetActive(ShortCutPanel, false);
	}

    protected void Awake()
    {   
	    // At CommonMobile quality or higher the button gets its own UIPanel.
	    if (QualityDetection.IsAtleast(Quality.CommonMobile))
	    {
            gameObject.AddComponent<UIPanel>();
	    }		

        uiButton = GetComponent<UIButton>();
        uiButtonScale = GetComponent<UIButtonScale>();

		ShortCut            = ShortCutPanel.transform.FindChild("KeycodeLabel").GetComponent<UILabel>();

        Crystal             = Price.transform.FindChild("Crystal").gameObject;
        Wood                = Price.transform.FindChild("Wood").gameObject;
		// The energy slot points at the bullets child for a SteamHero local player and at the
		// energy child otherwise; the unused child is hidden so only one ever appears.
		if (The.Players.Local.sessionPlayer.HeroMonster == MonsterKind.SteamHero)
		{
			Energy = Price.transform.FindChild("Bullets").gameObject;
			NGUITools.SetActive(Price.transform.FindChild("Energy").gameObject, false);
		}
		else
		{
			Energy = Price.transform.FindChild("Energy").gameObject;
			NGUITools.SetActive(Price.transform.FindChild("Bullets").gameObject, false);
		}
		
        Gold                = Price.transform.FindChild("Gold").gameObject;


        PriceCrystal        = Crystal        .transform.FindChild("Label").GetComponent<UILabel>();
        PriceWood           = Wood           .transform.FindChild("Label").GetComponent<UILabel>();
        PriceEnergy         = Energy         .transform.FindChild("Label").GetComponent<UILabel>();
        PriceGold           = Gold           .transform.FindChild("Label").GetComponent<UILabel>();
 
        Price.SetActive(false);
        NGUITools.SetActive(Lock.gameObject, false);

		// On legacy mobile the scale and button components are removed; because a destroyed
		// component compares equal to null, EnableButton and DisableButton then skip them.
		if(QualityDetection.IsAtmost(Quality.LegacyMobile))
		{
			if (uiButtonScale != null)
			{
                Destroy(uiButtonScale);
			}
			if (uiButton != null)
			{
				uiButton.UpdateColor(false, true);
                Destroy(uiButton);
			}
		}
    }

	/// <summary>
	/// The fill amount follows fillPercent whenever the progress sprite exists; the seconds text is
	/// only written for non-default-attack spells and is cleared once secondsLeft reaches 0.
	/// </summary>
	public override void UpdateCooldownPercent(float fillPercent, int secondsLeft)
	{
		if(UIprogress != null)
		{
			UIprogress.fillAmount = fillPercent;
		}
		if (!spell.config.DefaultAttack)
		{
			if (secondsLeft > 0)
			{
				loadingLabel.text = secondsLeft.ToString();
			}
			else
			{
				loadingLabel.text = string.Empty;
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
		if (QueueIcon != null)
		{
			NGUITools.SetActive(QueueIcon, false);
		}
	}
	
	public override void ResetCooldown()
	{
		if(UIprogress != null)
		{
			UIprogress.fillAmount = 0;
		}
		loadingLabel.text = string.Empty;
	}
	
	public override void ShowQueue()
	{
		NGUITools.SetActive(QueueIcon, true);
	}

	protected void EnableButton()
	{
	    // Unity's overloaded comparison makes this false once the component is destroyed, so a
	    // late call on a removed button does nothing.
	    if (this != null)
	    {
	        collider.enabled = true;
	        if (uiButton != null)
	        {
	            uiButton.enabled = true;
	        }
	        if (uiButtonScale != null)
	        {
	            uiButtonScale.enabled = true;
	        }
	    }
	}
	
	/// <summary>
	/// Only the NGUI components are turned off; the collider enabled by EnableButton stays on.
	/// </summary>
	protected void DisableButton()
	{
        if (uiButton != null)
        {
            uiButton.enabled = false;
        }
        if (uiButtonScale != null)
        {
            uiButtonScale.enabled = false;
        }
    }

	public override void SetState(SpellState newSpellState)
	{
		// Every call first clears the queue icon and re-enables the button; the Locked case then
		// disables it again below.
		HideSpellInProcess();
		HideQueue();
        EnableButton();
		// Visuals change only on a real state change, so repeated calls with the same state keep
		// the current sprite.
		if(spellState != newSpellState)
		{
			switch (newSpellState)
			{
				case SpellState.Locked:
					Texture.spriteName = "locked-unit";
					NGUITools.SetActive(QueueIcon, false);
					NGUITools.SetActive(ShortCutPanel, false);
					DisableButton();
					DisableShortcut();
					break;
				case SpellState.Unlocked:
					if (monsterKind != MonsterKind.None)
					{
						// The disabled sprite name is the lower-cased kind name plus a fixed
						// suffix.
						Texture.spriteName = monsterKind.ToString().ToLower() + "-disabled-monster-icon90";
						// A monster with no prefab config is treated as Locked: the inner call
						// applies the Locked visuals, sets spellState and notifies, and return
						// keeps this call from doing so a second time.
						if (PrefabLibrary.GetMonsterPrefabConfig(monsterKind) == null)
						{
							SetState(SpellState.Locked);
						    return;
						}
					}
					else if (spellKind != SpellKind.DEFAULT)
					{
						Texture.spriteName = spellKind.ToString().ToLower() + "-disabled-spell-icon90";
					}
					NGUITools.SetActive(Lock.gameObject, true);
					DisableShortcut();
					break;
				case SpellState.Researched:
					NGUITools.SetActive(Lock.gameObject, false);
					EnableShortcut();
					if (monsterKind != MonsterKind.None)
					{
						Texture.spriteName = monsterKind.ToString().ToLower() + "-disabled-monster-icon90";
						if (PrefabLibrary.GetMonsterPrefabConfig(monsterKind) == null)
						{
							SetState(SpellState.Locked);
						    return;
						}
					}
					else if (spellKind != SpellKind.DEFAULT)
					{
						Texture.spriteName = spellKind.ToString().ToLower() + "-disabled-spell-icon90";
					}
					break;
				// Researching and any later state use the icon90 sprite from Utils.GetSpriteName
				// rather than the disabled variant.
				case SpellState.Researching:
					NGUITools.SetActive(Lock.gameObject, false);
					EnableShortcut();
					if (monsterKind != MonsterKind.None)
					{
						Texture.spriteName = Utils.GetSpriteName(monsterKind, "icon90");
					}
					else if (spellKind != SpellKind.DEFAULT)
					{
						Texture.spriteName = Utils.GetSpriteName(spellKind, "icon90", 0);
					}
					break;
			    default:
					NGUITools.SetActive(Lock.gameObject, false);
					EnableShortcut();

					if (monsterKind != MonsterKind.None)
					{
						Texture.spriteName = Utils.GetSpriteName(monsterKind, "icon90");
					}
					else if (spell != null)
					{
						Texture.spriteName = Utils.GetSpriteName(spell.spellKind, "icon90");
					}
			        break;
			}
		}
		spellState = newSpellState;

	    NotifyResourcesGathered();
	}

    protected override void SetLackOfResources(bool newResourceLacking, HashSet<ResourceType> lackingRes, GameResources cost, bool alwaysShow = true)
    {
        resourceLacking = newResourceLacking;

        // Each lacking resource turns its label red (1,0,0); all others are green (0,1,0).
        Color noColor   = new Color(0, 1, 0);
        Color crystalColor = noColor;
        Color treeColor = noColor;
        Color energyColor = noColor;
        Color goldColor = noColor;
        foreach (ResourceType resType in lackingRes)
        {
            switch (resType)
            {
                case ResourceType.Crystal:
                    crystalColor    = new Color(1, 0, 0);
                    break;
                case ResourceType.Wood:
                    treeColor       = new Color(1, 0, 0);
                    break;
                case ResourceType.Energy:
                    energyColor     = new Color(1, 0, 0);
                    break;
                case ResourceType.Gold:
                    goldColor       = new Color(1, 0, 0);
                    break;
            }
        }
        // Colours are written only when at least one differs from its label's current colour.
        bool textColorHasChanged = (PriceCrystal.color != crystalColor) || (PriceWood.color != treeColor) ||
                (PriceEnergy.color != energyColor) || (PriceGold.color != goldColor);
        if (textColorHasChanged)
        {
            PriceCrystal.color = crystalColor;
            PriceWood.color = treeColor;
            PriceEnergy.color = energyColor;
            PriceGold.color = goldColor;
        }
        // With alwaysShow true (its default) or any positive gold cost, the price panel is shown
        // even when nothing is lacking; otherwise it shows only when newResourceLacking is true.
        if ((cost.ContainsKey(ResourceType.Gold) && cost[ResourceType.Gold] > 0) || alwaysShow)
        {
            newResourceLacking = true;
        }
        if (Price != null)
        {
            Price.SetActive(newResourceLacking);
        }

    }

    protected override void RemoveTweenIfNeeded()
    {
        // On legacy mobile, or when the spell uses the fast GUI, the queue rotation tween and the
        // progress sprite are destroyed; the null checks in UpdateCooldownPercent and
        // ResetCooldown then skip the progress bar.
        if (QualityDetection.IsAtmost(Quality.LegacyMobile) || spell.UseFastGUI)
        {
            var rotation = QueueIcon.GetComponent<TweenRotation>();
            if (rotation != null)
            {
                Destroy(rotation);
            }
            if(UIprogress != null)
            {
                Destroy(UIprogress);
            }
        }
    }
}
