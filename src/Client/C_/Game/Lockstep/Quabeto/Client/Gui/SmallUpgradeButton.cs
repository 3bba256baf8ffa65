/*
 * Drives one building's upgrade button, showing its level, upgrade price, health fill, cooldown
 * fill and an upgrade queue marker. Awake looks up the child widgets by name. SetBuildingSpawn
 * then binds the building and calls UpdateButtonLevel, which either switches to the max-level look
 * or reads the next level's cost and runs UpdatePrice. Building callbacks (OnUpgradeStart,
 * OnUpgradeFinish, OnBuildingReady, OnBuildingStateChanged, OnDestroyBuilding) move buttonState,
 * and NotifyResourcesGathered rechecks affordability. A click in Idle starts an upgrade, while a
 * click in a busy state toggles the queue; UpdatePrice later fires a queued upgrade on its own
 * once the button is Idle and affordable.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// DO NOT UPDATE, This class uses XmlSprite and XmlLabel.
/// They won't work with the UPGRADE NGUI (xmlSprite do not have width and height and XmlLabel)
/// This class is specific to this version of NGUI.
/// </summary>
public class SmallUpgradeButton : IBuildingStateListener
{
    /// <summary>
    /// When assigned, this label shows the whole price as coloured rich text, and the Price child
    /// is shown or hidden only when it is null.
    /// </summary>
    public XmlLabel PriceLabel;

    // - - - - - - - - - - - - - - - - - - - - - Elements : "normal" ones have priority. If they couldn't be set, try locate an XML sprite 
    // BuildingIndicator
    internal UISprite UIprogress;
    internal UISprite Life;
    /// <summary>
    /// Child "Enqued", shown only while enqued is true.
    /// </summary>
    internal GameObject Enqued;
    /// <summary>
    /// Toggled together with Enqued; Awake hides it.
    /// </summary>
    public GameObject EnquedIndicator;
    internal UISprite Texture;
    internal UISprite border;
    internal UISprite borderBG;
    /// <summary>
    /// Child "Price", the fallback price display used when PriceLabel is null.
    /// </summary>
    internal Transform Price;

    // Sub components ...
    internal XmlSprite UIprogressXml;
    /// <summary>
    /// Looked up on the same children as the UISprite fields. Most setters write to both versions
    /// when non-null, but SetBorderColor and SetIcon use the XML version only when the UISprite one
    /// is missing.
    /// </summary>
    internal XmlSprite LifeXml;
    internal XmlSprite TextureXml;
    internal XmlSprite borderXml;
    internal XmlSprite borderBGXml;

    /// <summary>
    /// Price groups: each is hidden when its cost text is "0". Wood moves to y 0 when Crystal is
    /// hidden and to y -25 otherwise.
    /// </summary>
    public GameObject Crystal;
    public GameObject Wood;
    public XmlLabel PriceCrystal;
    public XmlLabel PriceWood;

    /// <summary>
    /// Icon showing the resources that are left to be collected
    /// </summary>
    public XmlSprite ResleftIcon;

    /// <summary>
    /// Text showing the resources that are left to be collected
    /// </summary>
    public XmlLabel Resleft;

    /// <summary>
    /// Hidden in the max-level state and on destruction; shown again by UnSetMaxStateLevel.
    /// </summary>
    public GameObject Upgrade;

    // Level text
    public XmlLabel UpgradeLabel;

    /// <summary>
    /// Set by SetBuildingSpawn; kind and role are copied from the building. Almost every method
    /// dereferences building, so SetBuildingSpawn must run first.
    /// </summary>
    internal BuildingSpawn buildingSpawn;
    internal BuildingKind buildingKind;
    internal BuildingRole buildingRole;
    internal Building building;

    /// <summary>
    /// buildingLevelConfig is the config for nextLevel and supplies upgradeCost;
    /// buildingCurrentLevelConfig is for the current level and feeds UpdateResleft.
    /// </summary>
    internal BuildingLevelConfig buildingLevelConfig;
    internal BuildingLevelConfig buildingCurrentLevelConfig;
    internal GameResources upgradeCost;
    /// <summary>
    /// nextLevel is buildingLevel + 1, and Math.Max keeps maxLevel at or above buildingLevel.
    /// </summary>
    internal int buildingLevel;
    internal int maxLevel;
    internal int nextLevel;

    /// <summary>
    /// Slot used by getButtonPosition for non-main buttons.
    /// </summary>
    internal int buttonIndex;

    /// <summary>
    /// Set only by SetBuildingEnque; until then the enqued setter forces false.
    /// </summary>
    private bool allowEnque = false;

    private bool enqued_ = false;

    /// <summary>
    /// Idle is the only state in which Activate starts an upgrade. Building, NoMoney and Upgrading
    /// toggle the queue, and MaxLevel moves the camera to the building.
    /// </summary>
    public enum ButtonState
    {
        Building,
        Idle,
        NoMoney,
        Upgrading,
        MaxLevel
    }

    internal ButtonState buttonState;

    /// <summary>
    /// The setter stores the value, but forces false and returns before touching any visuals when
    /// queuing is not allowed. Otherwise a queued button shows both markers, dims Life to alpha
    /// 0.65 and shrinks the progress sprite to 44x44; unqueuing restores alpha 1 and 48x48.
    /// </summary>
    internal bool enqued
    {
        get
        {
            return enqued_;
        }

        set
        {
            enqued_ = value;

            if (!allowEnque)
            {
                enqued_ = false;
                return;
            }

            if (enqued_)
            {
                if (Enqued != null)
                {
                    NGUITools.SetActive(this.Enqued, true);
                }

                if (EnquedIndicator != null)
                {
                    NGUITools.SetActive(this.EnquedIndicator, true);
                }

                SetLifeColor(new Color(1, 1, 1, 0.65f));
                SetProgressSize(44, 44);
            }

            if (!enqued_)
            {
                if (Enqued != null)
                {
                    NGUITools.SetActive(this.Enqued, false);
                }

                if (EnquedIndicator != null)
                {
                    NGUITools.SetActive(this.EnquedIndicator, false);
                }

                SetLifeColor(new Color(1, 1, 1, 1f));
                SetProgressSize(48, 48); 
            }
        }
    }

    #region Widget Aniamtions: Enqued / Progress / ... 

    /// <summary>
    /// Main-role buttons keep their progress sprite size; only other roles are resized.
    /// </summary>
    private void SetProgressSize(int w, int h)
    {
        if (buildingRole != BuildingRole.Main)
        {
            if (UIprogress != null)
            {
                UIprogress.width = w;
                UIprogress.height = h;
            }

            if (UIprogressXml != null)
            {
                UIprogressXml.width = w;
                UIprogressXml.height = h;
            }
        }
    }

    private void SetLifeColor(Color color)
    {
        if (Life != null)
        {
            Life.color = color;
        }

        if (LifeXml != null)
        {
            LifeXml.color = color;
        }
    }

    #endregion

    /// <summary>
    /// Starts in the Building state. The children "LoadingFill", "Life", "Border", "Enqued" and
    /// "Price" are dereferenced directly and must exist, "Image" and "BorderBG" are optional, and
    /// Resleft must be assigned because it is hidden here.
    /// </summary>
    void Awake()
    {
        buttonState = ButtonState.Building;

        UIprogress = transform.FindChild("LoadingFill").GetComponent<UISprite>();
        Life = transform.FindChild("Life").GetComponent<UISprite>();

        Transform image = transform.FindChild("Image");
        if (image != null)
        {
            Texture = image.GetComponent<UISprite>();
        }

        border = transform.FindChild("Border").GetComponent<UISprite>();
        if (transform.FindChild("BorderBG") != null)
        {
            borderBG = transform.FindChild("BorderBG").GetComponent<UISprite>();
        }

        // Force xml sprites ... no other way to obtain them

        UIprogressXml = transform.FindChild("LoadingFill").GetComponent<XmlSprite>();
        // A child may carry either sprite type, so both lookups are kept and null checks decide
        // which one is used.
        LifeXml = transform.FindChild("Life").GetComponent<XmlSprite>();
        if (image != null)
        {
            TextureXml = image.GetComponent<XmlSprite>();
        }


        borderXml = transform.FindChild("Border").GetComponent<XmlSprite>();
        if (transform.FindChild("BorderBG") != null)
        {
            borderBGXml = transform.FindChild("BorderBG").GetComponent<XmlSprite>();
        }

        Enqued = transform.FindChild("Enqued").gameObject;
        NGUITools.SetActive(this.Enqued, false);
        NGUITools.SetActive(this.EnquedIndicator, false);

        // The price stays hidden until UnSetMaxStateLevel or UpdatePrice shows it.
        Price = transform.FindChild("Price");
        if (PriceLabel != null)
        {
            NGUITools.SetActive(PriceLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(Price.gameObject, false);
        }

        NGUITools.SetActive(Resleft.gameObject, false);
    }

    /// <summary>
    /// For the Main-role button, the "ResearchTier" input acts like a manual click.
    /// </summary>
    void Update()
    {
        if (buildingRole == BuildingRole.Main && cInput.GetKeyDown("ResearchTier") == true)
        {
            //just activatees the base research
            Activate(this.gameObject);
        }
    }

    /// <summary>
    /// Registers the button in the gui's smallUpgradeButtons list and enables queuing only when
    /// The.gameLogic exists. UpdateButtonLevel runs last because it needs the building fields set
    /// just above.
    /// </summary>
    internal void SetBuildingSpawn(BuildingSpawn buildingSpawn, Building building)
    {
        this.buildingSpawn = buildingSpawn;
        buildingKind = building.buildingKind;
        buildingRole = building.buildingRole;
        this.building = building;

        if (The.gameLogic != null)
        {
            The.gameLogic.gui.smallUpgradeButtons.Add(this);
            SetBuildingEnque();
        }

        UpdateButtonLevel();
    }

    /// <summary>
    /// Example: level 2 with a scene maximum of 5 gives nextLevel 3, the label "2/5", and a price
    /// taken from the level-3 config. At level 5 with a maximum of 5, nextLevel 6 &gt; 5 selects
    /// the max state. A scene maximum of 1 on a level-3 building still yields maxLevel 3.
    /// </summary>
    internal void UpdateButtonLevel()
    {
        // Set levels
        building.RecalculateMaxLevel(The.Players.Local);
        buildingLevel = building.level;
        buildingCurrentLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, buildingLevel);

        nextLevel = buildingLevel + 1;

        maxLevel = Math.Max(buildingLevel, building.Spawn.GetBuildingMaxLevelForScene(buildingKind, The.Players.Local));

        if (UpgradeLabel != null)
        {
            UpgradeLabel.text = buildingLevel + "/" + maxLevel;
        }

        // IsMaxLevel can force the max state even when nextLevel is within maxLevel.
        if (nextLevel > maxLevel || building.IsMaxLevel() == true)
        {
            SetMaxStateLevel();
        }
        else
        {
            // This sets Idle before UpdatePrice, so the price branch there runs.
            UnSetMaxStateLevel();

            // Set price
            buildingLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, nextLevel);
            upgradeCost = buildingLevelConfig.UpgradeIngameCost;

            UpdatePrice();
        }
    }

    /// <summary>
    /// Clears the queue and shows the "Level" child (which must exist) with the current level
    /// number. It switches the "UpgradeLabel" child's localization key to "UpgradeTierMax" and
    /// hides Upgrade and the price.
    /// </summary>
    private void SetMaxStateLevel()
    {
        buttonState = ButtonState.MaxLevel;

        enqued = false;
        NGUITools.SetActive(transform.FindChild("Level").gameObject, true);
        XmlLabel level = transform.FindChild("Level").FindChild("InfoLabel").GetComponent<XmlLabel>();
        if (level != null)
        {
            level.text = buildingLevel.ToString();
        }

        if (transform.FindChild("UpgradeLabel") != null)
        {
            transform.FindChild("UpgradeLabel").GetComponent<UILocalize>().key = "UpgradeTierMax";
            transform.FindChild("UpgradeLabel").GetComponent<UILocalize>().Localize();
        }

        VisuallyDisableButton();
        NGUITools.SetActive(Upgrade.gameObject, false);
        if (PriceLabel != null)
        {
            NGUITools.SetActive(PriceLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(Price.gameObject, false);
        }
    }

    /// <summary>
    /// The reverse of SetMaxStateLevel. It resets to Idle even from NoMoney, and UpdatePrice then
    /// decides between Idle and NoMoney.
    /// </summary>
    private void UnSetMaxStateLevel()
    {
        buttonState = ButtonState.Idle;
        NGUITools.SetActive(transform.FindChild("Level").gameObject, false);

        if (transform.FindChild("UpgradeLabel") != null)
        {
            transform.FindChild("UpgradeLabel").GetComponent<UILocalize>().key = "UpgradeTier";
            transform.FindChild("UpgradeLabel").GetComponent<UILocalize>().Localize();
        }

        VisuallyEnableButton();
        NGUITools.SetActive(this.Upgrade, true);
        if (PriceLabel != null)
        {
            NGUITools.SetActive(PriceLabel.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(Price.gameObject, true);
        }
    }

    public void NotifyResearchTier()
    {
    }

    /// <summary>
    /// This method is entry point for SmallUpgradeButton given SmallUpgradeButton (go) was activated by player.
    /// </summary>
    /// <param name="go">Activated gameObject - castle, ballista, ...</param>
    public void Activate(GameObject go)
    {
        Activate(go, false);
    }
    
    /// <summary>
    /// automatic is true only when UpdatePrice fires a queued upgrade.
    /// </summary>
    public void Activate(GameObject go, bool automatic)
    {
        switch (this.buttonState)
        {
            // A manual click on a non-main button sets enqued after a successful StartUpgrade.
            // After each finish, UpdatePrice then re-activates with automatic true, which leaves
            // enqued as it is, so upgrades chain until the queue is toggled off or
            // SetMaxStateLevel clears it. The Main button instead clears its queue first.
            case ButtonState.Idle:
              if (buildingRole == BuildingRole.Main)
              {
		enqued = false;
	      }

                if (building.StartUpgrade() == true)
                {
                    if (!automatic && buildingRole != BuildingRole.Main)
                    {
                        enqued = true;
                    }

                    // Animates the spent cost at -200 from the button's position.
                    The.gameLogic.gui.AnimatePrice(buildingLevelConfig.UpgradeIngameCost, -200, transform.position);
                }
                else
                {
                    // Ups ...
                    SmallPopup.CallSmallPopup(transform, "Building " + buildingKind + " upgrade failed", Utils.GetSpriteName(buildingKind, "icon90"), string.Empty, "Building " + buildingKind + " upgrade failed", null, null, false);
                    Debug.Log("Building " + buildingKind + " upgrade failed");
                }

                // Only manual clicks reset the UI status to Normal.
                if (automatic == false)
                {
                    The.ui.uiStatus = UIStatus.Normal;
                }
                break;
            // A manual click toggles the queue, which is then refused when it cannot lead
            // anywhere. Example: level 4 of 5 while upgrading gives nextLevel 5 == maxLevel 5, so
            // enqued is reset to false; while building, a current level equal to maxLevel does the
            // same.
            case ButtonState.Building:
            case ButtonState.NoMoney:
            case ButtonState.Upgrading:
                if (automatic == false)
                {
                    enqued = !enqued;

                    if (buttonState == ButtonState.Upgrading)
                    {
                        if (maxLevel == nextLevel)
                        {
                            Debug.Log("Disable upgrade enque - next level is MAX!:" + nextLevel + "/" + maxLevel);
                            enqued = false;
                        }
                    }
                    else if (buttonState == ButtonState.Building)
                    {
                        if (maxLevel == buildingLevel)
                        {
                            Debug.Log("Disable enque - current is MAX!:" + buildingLevel + "/" + maxLevel);
                            enqued = false;
                        }
                    }
                }
                break;
            // Nothing is left to upgrade, so the click only moves the camera to follow the
            // building.
            case ButtonState.MaxLevel:
                The.ui.CameraFollow(building.transform, cameraMovementSpeed: 1, cameraZoomSpeed: 2);

                break;
            default: break;
        }
    }

    /// <summary>
    /// Upgrading makes UpdatePrice skip all price work until OnUpgradeFinish sets Idle.
    /// </summary>
    public override void OnUpgradeStart()
    {
        if (PriceLabel != null)
        {
            NGUITools.SetActive(PriceLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(Price.gameObject, false);
        }
        buttonState = ButtonState.Upgrading;
    }

    public override void UpdateHealthPercent(float fillPercent)
    {
        if (Life != null)
        {
            Life.fillAmount = fillPercent;
        }

        if (LifeXml != null)
        {
            LifeXml.fillAmount = fillPercent;
        }
    }

    /// <summary>
    /// Returns to Idle and refreshes level and price. Only a manual completion queues the
    /// ConstructionComplete sound for the owner's race.
    /// </summary>
    public override void OnBuildingReady(bool manually)
    {
        buttonState = ButtonState.Idle;

        UpdateButtonLevel();

        if (manually)
        {
            The.gameLogic.soundQueue.Add(The.gameLogic.raceSoundsMap[building.attackable.player.Race].ConstructionComplete, null, 10);
        }
    }

    /// <summary>
    /// Syncs the Resleft widgets with the current UI status and clears the progress fill. Only the
    /// Construction state changes buttonState.
    /// </summary>
    public override void OnBuildingStateChanged(Building.State state)
    {
        NotifyBuildingStatusChange(The.ui.uiStatus);
        ResetCooldown();

        if (state == Building.State.Construction)
        {
            buttonState = ButtonState.Building;
        }
    }

    /// <summary>
    /// Unregisters first, then takes one of two exits. If the spawn has a listener and the local
    /// player may still build this role there, the local position is offset by
    /// GuiBase.ScreenWidthDiv2 and GuiBase.screenHeight and converted to world space; with values
    /// 640 and 720, local (60,-85) becomes (700,635). The listener receives that point and the
    /// object is destroyed at once. Otherwise a 0.5 s slide down, red tint, fade and 2x scale play
    /// before a delayed destroy.
    /// </summary>
    public override void OnDestroyBuilding(bool sold)
    {
        The.gameLogic.gui.smallUpgradeButtons.Remove(this);

        if (buildingSpawn.listener != null && buildingSpawn.IsAllowedToBuidSometimes(buildingRole, The.Players.Local) == true)
        {
            Vector3 buttonTarget = transform.localPosition;
            buttonTarget.x = GuiBase.ScreenWidthDiv2 + buttonTarget.x;
            buttonTarget.y = GuiBase.screenHeight + buttonTarget.y;
            buttonTarget = The.gameLogic.gui.ScreenToWorldPoint(buttonTarget);

            buildingSpawn.listener.OnDestroyBuilding(buildingKind, buttonTarget);
            Destroy(gameObject);
        }
        else
        {
            float time = 0.5f;

            TweenPosition.Begin(gameObject, time, transform.localPosition + new Vector3(0, -100, 0));

            if (Texture != null)
            {
                TweenColor.Begin(Texture.gameObject, time, new Color(1, 0, 0));
            }

            if (TextureXml != null)
            {
                TweenColor.Begin(TextureXml.gameObject, time, new Color(1, 0, 0));
            }

            if (Life != null)
            {
                TweenColor.Begin(Life.gameObject, time, new Color(1, 0, 0));
            }

            if (LifeXml != null)
            {
                TweenColor.Begin(LifeXml.gameObject, time, new Color(1, 0, 0));
            }

            if (borderBG)
            {
                TweenColor.Begin(borderBG.gameObject, time, new Color(1, 0, 0));
            }

            if (borderBGXml)
            {
                TweenColor.Begin(borderBGXml.gameObject, time, new Color(1, 0, 0));
            }

            TweenColor.Begin(gameObject, time, new Color(1, 0, 0));
            TweenAlpha.Begin(gameObject, time, 0);
            TweenScale.Begin(gameObject, time, new Vector3(2, 2, 2));

            NGUITools.SetActive(Upgrade, false);
            if (PriceLabel != null)
            {
                NGUITools.SetActive(PriceLabel.gameObject, false);
            }
            else
            {
                NGUITools.SetActive(Price.gameObject, false);
            }

            Destroy(gameObject, time);
        }

        // The destruction sound plays only when the building was not sold; the reorder runs in
        // both branches.
        if (!sold)
        {
            The.gameLogic.soundQueue.Add(The.gameLogic.raceSoundsMap[building.attackable.player.Race].BuildingDestroyed, null, 20);
        }

        The.gameLogic.gui.ReorderUpgradebuttons(false);
    }

    /// <summary>
    /// Idle is set before UpdateButtonLevel, so UpdatePrice can fire a queued follow-up upgrade.
    /// </summary>
    public override void OnUpgradeFinish()
    {
        buttonState = ButtonState.Idle;
        ResetCooldown();

        UpdateButtonLevel();

        The.gameLogic.soundQueue.Add(The.gameLogic.raceSoundsMap[building.attackable.player.Race].UpgradeComplete, null, 10);
    }

    /// <summary>
    /// At LegacyMobile quality or lower, the fill is rounded with Utils.RoundForUI before it is
    /// applied.
    /// </summary>
    public override void UpdateCooldownPercent(float fillPercent)
    {
        // Optimization ...
        if (QualityDetection.IsAtmost(Quality.LegacyMobile) == true) 
        {
            fillPercent = Utils.RoundForUI(fillPercent);        
        }

        if (UIprogress != null)
        {
            UIprogress.fillAmount = fillPercent;
        }

        if (UIprogressXml != null)
        {
            UIprogressXml.fillAmount = fillPercent;
        }
    }

    public void ResetCooldown()
    {
        if (UIprogress != null)
        {
            UIprogress.fillAmount = 0;
        }

        if (UIprogressXml != null)
        {
            UIprogressXml.fillAmount = 0;
        }
    }

    private void VisuallyEnableButton()
    {
    }

    private void VisuallyDisableButton()
    {
    }

    /// <summary>
    /// Turns the border red while lacking and colours each listed resource's label red. The price
    /// is visible only while resources are lacking.
    /// </summary>
    private void SetLackOfResources(bool resourceLacking, HashSet<ResourceType> lackingRes = null)
    {
        SetBorderColor(resourceLacking);

        if (lackingRes != null)
        {
            foreach (ResourceType res in lackingRes)
            {
                switch (res)
                {
                    case ResourceType.Crystal: PriceCrystal.color = new Color(1, 0, 0); break;
                    case ResourceType.Wood: PriceWood.color = new Color(1, 0, 0); break;
                    default: break;
                }
            }
        }

        if (PriceLabel != null)
        {
            NGUITools.SetActive(PriceLabel.gameObject, resourceLacking);
        }
        else
        {
            NGUITools.SetActive(Price.gameObject, resourceLacking);
        }
    }

    /// <summary>
    /// Prefers the UISprite border; the XML border is used only when border is null.
    /// </summary>
    private void SetBorderColor(bool resourceLacking)
    {
        if (border != null)
        {
            if (resourceLacking == true)
            {
                border.color = new Color(1, 0, 0);
            }
            else
            {
                border.color = new Color(1, 1, 1);
            }
        }
        else if (borderXml != null)
        {
            if (resourceLacking == true)
            {
                borderXml.color = new Color(1, 0, 0);
            }
            else
            {
                borderXml.color = new Color(1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Main sits at (0,180). Other buttons form a row 60 apart at y -85, so index 1 is at x 0 and
    /// index 3 at x 120.
    /// </summary>
    private Vector3 getButtonPosition()
    {
        if (buildingRole != BuildingRole.Main)
        {
            return new Vector3(60 * (buttonIndex - 1), 
                -85, 
                0);
        }
        else
        {
            return new Vector3(0, 180, 0);
        }
    }

    internal void SetPosition(bool immidiate = true)
    {
        // A world position of exactly zero, as left by SetInitialPosition, forces a snap instead
        // of a 0.5 s ease-in-out tween from the origin.
        if (transform.position == Vector3.zero)
        {
            immidiate = true;
        }

        if (immidiate)
        {
            transform.localPosition = getButtonPosition();
        }
        else
        {
            TweenPosition item = TweenPosition.Begin(gameObject, 0.5f, getButtonPosition());
            item.method = UITweener.Method.EaseInOut;
        }
    }

    internal void SetIcon(string iconName)
    {
        if (Texture != null)
        {
            Texture.spriteName = iconName;
        }
        else if (TextureXml != null)
        {
            TextureXml.spriteName = iconName;
        }
    }

    /// <summary>
    /// Works only in Idle or NoMoney. If the total cost does not fit, each resource that alone does
    /// not fit turns red; if it fits while the state is not Idle, both turn green. Example: a cost
    /// of 100 wood and 0 crystal with 50 wood gives red wood, white crystal and the NoMoney state.
    /// </summary>
    private void UpdatePrice()
    {
        UpdateResleft();

        if (buttonState == ButtonState.Idle
            || buttonState == ButtonState.NoMoney)
        {
            if (PriceLabel != null)
            {
                NGUITools.SetActive(PriceLabel.gameObject, true);
            }
            else if (Price != null)
            {
                NGUITools.SetActive(Price.gameObject, true);
            }

            Color colc = Color.white;
            Color colw = Color.white;
            if (!The.Players.Local.Fits(upgradeCost))
            {
                if (!The.Players.Local.Fits(upgradeCost, ResourceType.Wood))
                {
                    colw = new Color(1, 0, 0);
                }
                else
                {
                    colw = Color.white;
                }

                if (!The.Players.Local.Fits(upgradeCost, ResourceType.Crystal))
                {

                    colc = new Color(1, 0, 0);
                }
                else
                {
                    colc = Color.white;
                }
            }
            else
            {
                if (buttonState != ButtonState.Idle)
                {
                    colw = new Color(0, 1, 0);
                    colc = new Color(0, 1, 0);
                }
            }

            // Moving from NoMoney back to Idle also turns UpgradeLabel green.
            if (!The.Players.Local.Fits(upgradeCost))
            {
                buttonState = ButtonState.NoMoney;
                VisuallyDisableButton();

                if (UpgradeLabel != null)
                {
                    UpgradeLabel.color = new Color(1, 0, 0);
                }

            }
            else
            {
                if (buttonState != ButtonState.Idle)
                {
                    buttonState = ButtonState.Idle;
                    VisuallyEnableButton();

                    if (UpgradeLabel != null)
                    {
                        UpgradeLabel.color = new Color(0, 1, 0);
                    }
                }
            }

            if (PriceWood != null && PriceCrystal != null)
            {
                PriceWood.text = upgradeCost[ResourceType.Wood].ToString();
                PriceCrystal.text = upgradeCost[ResourceType.Crystal].ToString();

                if (PriceCrystal.text == "0")
                {
                    NGUITools.SetActive(Crystal, false);
                    Wood.transform.localPosition = new Vector2(0, 0);
                }
                else
                {
                    NGUITools.SetActive(Crystal, true);
                    Wood.transform.localPosition = new Vector2(0, -25);
                }

                PriceWood.color = colw;
                PriceCrystal.color = colc;

                NGUITools.SetActive(Wood, PriceWood.text != "0");
            }

            // Builds NGUI rich text, one "[colour]amount[wood][-] " segment per positive amount.
            // Trim drops the trailing space, so a wood-only cost ends as "[colour]120[wood][-]".
            if (PriceLabel != null)
            {
                StringBuilder sb = new StringBuilder(128);
                if (upgradeCost[ResourceType.Wood] > 0)
                {
                    sb.Append("[" + NGUIText.EncodeColor(colw) + "]" + upgradeCost[ResourceType.Wood] + "[wood][-] ");
                }
                if (upgradeCost[ResourceType.Crystal] > 0)
                {
                    sb.Append("[" + NGUIText.EncodeColor(colc) + "]" + upgradeCost[ResourceType.Crystal] + "[crystal][-]");
                }

                PriceLabel.text = sb.ToString().Trim();
            }

            // Fires the queued upgrade once it is affordable and Idle. automatic true avoids
            // toggling the queue and leaves the UI status alone.
            if (this != null && enqued == true && buttonState == ButtonState.Idle)
            {
                this.Activate(this.gameObject, true);
            }
        }
        else
        {
            // Nothing - building or upgrading !
        }
    }

    /// <summary>
    /// Clears the queue flag and its markers when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        enqued = false;
    }

    /// <summary>
    /// Runs only in BuildingMode with a current-level config, and uses only the first
    /// ResourceGenerationSpeed entry. It shows that resource's "16" icon and the spawn's remaining
    /// amount, truncated to an int.
    /// </summary>
    private void UpdateResleft()
    {
        if (The.ui.uiStatus == UIStatus.BuildingMode && buildingCurrentLevelConfig != null)
        {
            foreach (KeyValuePair<ResourceType, int> rt in buildingCurrentLevelConfig.ResourceGenerationSpeed)
            {
                ResleftIcon.spriteName = Utils.GetSpriteName(rt.Key, "16");
                Resleft.text = ((int)(buildingSpawn.ResourceLeft(rt.Key))).ToString();
                break;
            }
        }
    }

    internal void NotifyResourcesGathered()
    {
        UpdatePrice();
    }

    public override void OnHit(BuildingKind kind, float damage)
    {
    }

    internal void SetBuildingEnque()
    {
        allowEnque = true;
    }

    #region Position Management

    /// <summary>
    /// The listener supplies a stored position per kind. A non-zero position is used for non-main
    /// buttons, while Main goes to (0,25). Otherwise the button goes to the origin, which makes the
    /// next SetPosition snap.
    /// </summary>
    public void SetInitialPosition()
    {
        if (buildingSpawn.listener != null && buildingSpawn.listener.GetBuildingKindPosition(buildingKind) != Vector3.zero)
        {
            // Not a main buildings (not research / gold) 
            if (buildingRole != BuildingRole.Main)
            {
                transform.localPosition = buildingSpawn.listener.GetBuildingKindPosition(buildingKind);
            }
            else
            {
                transform.localPosition = new Vector3(0, 25, 0);
            }
        }
        else
        {
            transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// ResleftIcon must be assigned whenever Resleft is, since both are toggled together.
    /// </summary>
    public void NotifyBuildingStatusChange(UIStatus uiStatus)
    {
        if (Resleft != null)
        {
            if (uiStatus == UIStatus.BuildingMode)
            {
                NGUITools.SetActive(Resleft.gameObject, true);
                NGUITools.SetActive(ResleftIcon.gameObject, true);
            }
            else
            {
                NGUITools.SetActive(Resleft.gameObject, false);
                NGUITools.SetActive(ResleftIcon.gameObject, false);
            }
        }
    }

    #endregion

    /// <summary>
    /// Scales once from 1.2 to 1 over 1 s while the border flashes from light green to white, both
    /// with BounceIn.
    /// </summary>
    public void Bounce()
    {
        TweenScale ts = TweenScale.Begin(this.gameObject, 1, Vector3.one);
        ts.from = new Vector3(1.2f, 1.2f, 1.2f);
        ts.method = UITweener.Method.BounceIn;
        ts.style = UITweener.Style.Once;

        if (border != null)
        {
            TweenColor tc = TweenColor.Begin(border.gameObject, 1, Color.white);
            tc.from = new Color(0.5f, 1, 0.5f, 1);
            tc.method = UITweener.Method.BounceIn;
            tc.style = UITweener.Style.Once;
        }
        if (borderXml != null)
        {
            TweenColor tc = TweenColor.Begin(borderXml.gameObject, 1, Color.white);
            tc.from = new Color(0.5f, 1, 0.5f, 1);
            tc.method = UITweener.Method.BounceIn;
            tc.style = UITweener.Style.Once;
        }
    }
}
