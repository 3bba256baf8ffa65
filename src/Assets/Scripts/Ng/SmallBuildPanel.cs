/*
 * Panel placed over one building spawn. It holds a SmallBuildButton for each allowed role except
 * Main, a construction or upgrade progress bar, a destroy button and a cheat info label.
 * SetBuildingSpawn is the entry point and must run before Start and Update, since both read
 * buildingSpawn. Each frame, Update checks spawn visibility to enable or disable the buttons, then
 * refreshes the progress bar and cheat text. The flags enabledPanel, enabledButtons, biggerPanel
 * and progressShown cache the current state, so NGUI activation and tweens are issued only on a
 * change. Buttons call back into the panel to clear other queues, remove themselves from
 * smallBuildButtons and trigger a re-layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Random = UnityEngine.Random;


public class SmallBuildPanel : MonoBehaviour
{
    public SmallBuildButton smallBuildButtonPrefab;
    public UIButton destroyButton;
    public GameObject progressObject;
    public UISprite progressSprite;
    public XmlSprite progressSpriteXml;
    public XmlLabel infoLabel;
    BuildingSpawn buildingSpawn;
    /// <summary>
    /// True while the panel is tweened to 1.5 times its original scale for BuildingMode.
    /// </summary>
    bool biggerPanel = false;
    /// <summary>
    /// Starts true so the first frame without visible progress actually hides progressObject.
    /// </summary>
    bool progressShown = true;
    internal List<SmallBuildButton> smallBuildButtons = new List<SmallBuildButton>();
    /// <summary>
    /// Starts true so the first DisableBuildButtons call actually deactivates the buttons.
    /// </summary>
    private bool enabledButtons = true;
	private bool enabledPanel = true;

    void Start()
    {
        if (GlobalSetup.CheatsInfo)
        {
            NGUITools.SetActive(infoLabel.gameObject, true);
        }
        ShoiwHideDestroyButton();
    }

    public bool IsAnythingInQueue()
    {
        foreach (SmallBuildButton currentSmallBuildButton in smallBuildButtons)
        {
            if (currentSmallBuildButton.enqued)
            {
                return true;
            }
        }
        return false;
    }
	
	public BuildingSpawn BuildingSpawn
	{
		get
		{
			return buildingSpawn;
		}
	}
    // Searching buildings
    public SmallBuildButton GetSmallBuildButton(BuildingRole role)
    {
        // Returns the first button with the role, or null; DrawButtons relies on the null to avoid
        // adding a second button for the same role.
        foreach (SmallBuildButton currentSmallBuildButton in smallBuildButtons)
        {
            if (currentSmallBuildButton.buildingRole == role)
            {
                return currentSmallBuildButton;
            }
        }
        return null;
    }

    internal void SetProgress(float progress)
    {
        // On LegacyMobile quality or lower, the value is rounded for UI. The UISprite is used if
        // assigned, otherwise the XmlSprite.
        if (QualityDetection.IsAtmost(Quality.LegacyMobile))
        {
            progress = Utils.RoundForUI(progress);
        }
        if (progressSprite != null)
        {
            progressSprite.fillAmount = progress;
        }
        else if (progressSpriteXml != null)
        {
            progressSpriteXml.fillAmount = progress;
        }
    }
    public void SetBuildingSpawn(BuildingSpawn spawn)
    {
        gameObject.layer = 10;
        buildingSpawn = spawn;
        // Buttons are created before sizing and the visibility check, so both include them.
        DrawButtons();
        SetPanelPositionAndSize();
        UpdatedVision();
    }


    void Update()
    {
        // Enables or disables the build buttons depending on spawn visibility
        UpdatedVision();
        // Maintaining status of the progress bar and the cheat info text
        if (buildingSpawn != null)
        {
            UpdateCheatInfoText();
            UpdateSpawnProgress();
        }

    }

    void UpdateCheatInfoText()
    {
        if (GlobalSetup.CheatsInfo)
        {
            Building building = buildingSpawn.building;
            if (building != null)
            {
                // During a popup or with the game GUI removed, the label keeps its previous text.
                if (The.ui.uiStatus != UIStatus.RemovedGameGui && The.ui.uiStatus != UIStatus.Popup)
                {
                    int level = building.level;
                    // The shown max is never below the current level: level 4 with a mission max
                    // of 3 shows "4/4".
                    int maxLevel = System.Math.Max(level, GameLogic.GetBuildingMaxLevelForMission(building.buildingKind, building.attackable.player));

                    StringBuilder text = new StringBuilder(128);
                    text.AppendLine("Lvl: " + level + "/" + maxLevel + " [star]");
                    text.AppendLine("HP: " + string.Format("{0:0}", building.healthBar.attackable.HP) + "/" + string.Format("{0:0}", building.healthBar.attackable.MaxHP) + "  [hp]");

                    BuildingLevelConfig cfg = BuildingsSetup.GetBuildingLevelConfig(building.buildingKind, level);
                    if (cfg != null)
                    {
                        foreach (var pair in cfg.ResourceGenerationSpeed)
                        {
                            // One line per generated resource: the rate, the amount left at the
                            // spawn, and a tag of the lowercase resource name, for example "+2
                            // (150) [wood]".
                            text.AppendLine("+" + cfg.ResourceGenerationSpeed[pair.Key] + " (" + string.Format("{0:0}", building.Spawn.ResourceLeft(pair.Key)) + ")" + " [" + pair.Key.ToString().ToLower() + "]");
                        }
                    }
                    infoLabel.text = text.ToString().Trim();
                }
            }
            else
            {
                infoLabel.text = string.Empty;
            }
        }
    }

    void UpdateSpawnProgress()
    {
        bool wasProgressVisibleThisFrame = false;

        Building building = buildingSpawn.building;
        // Progress counts only when all of these hold: the panel is enabled, a building exists and
        // is inside local vision, its renderer is visible or absent, it is constructing or
        // upgrading, no popup or removed GUI is active, and the local player owns it.
        if (enabledPanel && building != null && (The.Players.Local.Vision.IsVisible(building.transform.position)))
        {
            if ((building.childRenderer == null) || building.childRenderer.isVisible)
            {
	            if ((building.state == Building.State.Construction)|| (building.state == Building.State.Upgrading))
	            {
	                if ((The.ui.uiStatus != UIStatus.Popup && The.ui.uiStatus != UIStatus.RemovedGameGui) && (building.attackable.player == The.Players.Local))
	                {
	                    wasProgressVisibleThisFrame = true;
	                    float progress = building.upgradeProcess.GetCompletePercent();
	                    if (QualityDetection.IsAtmost(Quality.LegacyMobile))
	                    {
	                        progress = Utils.RoundForUI(progress);
	                    }
	                    SetProgress(progress);
	                }
            	}
        	}
        }
        
        // progressObject is activated or deactivated only when visibility changes from the
        // previous frame.
        if (wasProgressVisibleThisFrame)
        {
			if (!progressShown)
			{
			    NGUITools.SetActive(progressObject, true);
			    progressShown = true;
			}
        }
        else if (progressShown)
        {
	        NGUITools.SetActive(progressObject, false);
        	progressShown = false;
        }
    }

    public void SetPanelPositionAndSize()
    {
        // Fixed local offset above the spawn; the scale comes from the camera and UI root through
        // GetOriginalSize.
        transform.localPosition = new Vector3(0, 4.5f, 1);
        Vector3 origSize = GetOriginalSize();
        transform.localScale = origSize;
    }

    private bool IsSpawnVisible()
    {
        bool visible = The.Players.Local.Vision.IsVisible(buildingSpawn.slot.transform.position);
        // The spawn counts as visible only when a cinematic object exists, is not enabled, and the
        // slot lies inside local vision.
        if ( The.gameLogic.gui.cinematic == null || The.gameLogic.gui.cinematic.cinematicEnabled)
        {
            visible = false;
        }
        return visible;
    }


    void UpdatedVision()
    {
        // Nothing runs before the players exist.
        if (The.Players == null) return;
		if(enabledPanel)
		{
		
			// The two conditions are complements, so each frame one of the two calls runs; their
			// own flags make repeated calls cheap.
			if ((!IsSpawnVisible())
				|| (buildingSpawn.building != null))
			{
				DisableBuildButtons();
			}
			if ((IsSpawnVisible())
			    && (buildingSpawn.building == null))
			{
				EnableBuildButtons();
			}
		}
    }
	
	internal void EnablePanel()
	{
		if(enabledPanel == false)
		{
			NGUITools.SetActiveSelf(gameObject, true);
			enabledPanel = true;
		}
	}
	
    internal void EnableBuildButtons()
    {
		
		// The resources-left labels are refreshed on every call. The panel size update and button
		// activation run only when the buttons were disabled before.
		NotifyBuildingResLeft(The.ui.uiStatus);
        if (enabledButtons == false)
        {
	        NotifyBuildingStatusChange(The.ui.uiStatus);
            foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
            {
                smallBuildButton.EnableButton();
            }
            enabledButtons = true;
        }
    }
	

	
	internal void DisablePanel()
	{
		if(enabledPanel == true)
		{
			NGUITools.SetActiveSelf(gameObject, false);
		    // Hiding the panel while a building stands clears every button's queue.
		    if (buildingSpawn.building != null)
		    {
		        DisableEnques();
		    }
			enabledPanel = false;
		}		
	}

    internal void DisableBuildButtons()
    {
        if (enabledButtons)
        {
            foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
            {
                smallBuildButton.DisableButton();
            }
            enabledButtons = false;
        }
    }

    internal void DrawButtons()
    {
        int i = 0;
        List<BuildingRole> buildingRolesForBuildSpawn = buildingSpawn.GetAllowedBuildings();
        foreach (BuildingRole buildingRole in buildingRolesForBuildSpawn)
        {
            // Main is never given a button, and roles that already have one are skipped.
            if ((buildingRole != BuildingRole.Main) && (GetSmallBuildButton(buildingRole) == null))
            {
                AddSmallBuildButton(buildingRole, i);
                ++i;
            }
        }
        // Enabling first and then disabling leaves the buttons enabled only when the spawn is
        // visible and empty.
        EnableBuildButtons();
		if (!IsSpawnVisible() || buildingSpawn.building != null)
		{
			DisableBuildButtons();
		}
        ChangeButtonPositions(true);
    }

    private void AddSmallBuildButton(BuildingRole buildingRole, int i)
    {
        SmallBuildButton sbb =
            NGUITools.AddChild(gameObject, smallBuildButtonPrefab.gameObject).
                GetComponent<SmallBuildButton>();
        smallBuildButtons.Add(sbb);
        // SetPanel must come before SetBuildingSpawn, because SetBuildingSpawn may call
        // DestroyButton, which uses the panel.
        sbb.SetPanel(this);
        sbb.SetBuildingSpawn(buildingSpawn, buildingRole);
        sbb.SetPositionIndex(i);
    }

    public void ChangeButtonPositions(bool startBounce = false)
    {
        int amountOfBuildings = smallBuildButtons.Count;
        int i = 0;
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            smallBuildButton.SetPositionIndex(i);
            i++;
        }
        // To change position and start playing animation if its needed
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            // Buttons are centered 55 units apart with integer division. Three buttons give an
            // offset of 110 / 2 = 55, so x = -55, 0 and 55. Two buttons give 55 / 2 = 27, so x =
            // -27 and 28.
            smallBuildButton.transform.localPosition = new Vector3(55*smallBuildButton.buttonIndex - ((amountOfBuildings - 1)*55)/2, 0, 0);
            if (startBounce)
            {
                smallBuildButton.StartBounce();
            }
        }
    }

    public void NotifyResourcesGathered()
    {
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            smallBuildButton.NotifyResourcesGathered();
        }
    }

    // Removes all other buttons from the build queue
    public void DisableEnques(SmallBuildButton currentSmallBuildButton = null)
    {
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            if (currentSmallBuildButton != smallBuildButton)
            {
                smallBuildButton.enqued = false;
            }
        }
    }

    public void DepletedResources(BuildingRole buildingRole)
    {
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            if (buildingRole == smallBuildButton.buildingRole)
            {
                smallBuildButton.DestroyButton();
                // The loop must stop here, because DestroyButton removes the button from
                // smallBuildButtons, and continuing a foreach over a changed List throws.
                break;
            }
        }
    }
        
    // Screen position of the button for the given building kind
    public Vector3 GetBuildingKindPosition(BuildingKind buildingKind)
    {
		if(!enabledPanel)
		{
			// A hidden panel returns Vector3.zero, the same value as when no button matches.
			return Vector3.zero;
		}
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            if (buildingKind == smallBuildButton.buildingKind)
            {
                Vector3 pos = The.gameLogic.gui.WorldToScreenPoint(smallBuildButton.transform.position);
                // The screen point is shifted so x is measured from the screen center and y from
                // GuiBase.screenHeight.
                pos.x = pos.x - GuiBase.ScreenWidthDiv2;
                pos.y = pos.y - GuiBase.screenHeight;
                return pos;
            }
        }
        return Vector3.zero;
    }

    public void OnDestroyBuilding(BuildingKind buildingKind, Vector3 fromPosition)
    {
        SetPanelPositionAndSize();
        ChangeButtonPositions();
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            if (buildingKind == smallBuildButton.buildingKind)
            {
                // Resetting biggerPanel first means that in BuildingMode the panel grows again,
                // while in any other mode no shrink tween starts.
                biggerPanel = false;
                NotifyBuildingStatusChange(The.ui.uiStatus);
                smallBuildButton.AnimateFrom(fromPosition);
            }
            else
            {
                smallBuildButton.StartBounce();
            }
        }
    }

    public void NotifyBuildingResLeft(UIStatus uiStatus)
    {
        foreach (SmallBuildButton smallBuildButton in smallBuildButtons)
        {
            smallBuildButton.NotifyBuildingStatusChange(uiStatus);
        }
    }

    public void NotifyBuildingStatusChange(UIStatus uiStatus)
    {
        // Drawing animation, changes size of panel
        Vector3 originalSize = GetOriginalSize();
        if (uiStatus == UIStatus.BuildingMode)
        {
            if (!biggerPanel)
            {
                // Grows over 0.3 seconds to 1.5 times the original scale; for example, 2 becomes
                // 3.
                TweenScale tween = TweenScale.Begin(gameObject, 0.3f, originalSize * 1.5f);
                tween.method = UITweener.Method.EaseIn;
                biggerPanel = true;
            }
        }
        else
        {
            if (biggerPanel)
            {
                TweenScale tween = TweenScale.Begin(gameObject, 0.3f, originalSize);
                tween.method = UITweener.Method.EaseIn;
                biggerPanel = false;
            }
        }
        ShoiwHideDestroyButton();
        NotifyBuildingResLeft(uiStatus);
    }

    void ShoiwHideDestroyButton()
    {
        Building building = buildingSpawn.building;
        // The destroy button appears only when the panel is enabled and enlarged, the building is
        // not Main and is working, upgrading or under construction, and the local player owns it.
        // Its click handler is replaced each time, so it always opens the confirmation popup for
        // the current building.
        if (enabledPanel && biggerPanel && building != null && building.buildingRole != BuildingRole.Main)
        {
            if (building.state == Building.State.Working || building.state == Building.State.Upgrading || building.state == Building.State.Construction)
            {
                if (building.attackable.player == The.Players.Local)
                {
                    UIEventListener.Get(destroyButton.gameObject).onClick = delegate(GameObject a)
                    {
                        GuiBase.DestroyConfirmPopup(building);
                    };
                    NGUITools.SetActive(destroyButton.gameObject, true);
                    return;
                }
            }
        }
        NGUITools.SetActive(destroyButton.gameObject, false);
    }

    private Vector3 GetOriginalSize()
    {
        if ( Camera.main == null )
        {
            Debug.LogWarning("Omg! Profukalasj kamera!");
            return Vector3.one;
        }

        // Scale = UIRoot2D scale × (orthographicSize / viewport height) × resizeKoef. With
        // orthographicSize 5 and a viewport height of 0.5, the factor before resizeKoef is 10.
        // Without a main camera, Vector3.one is returned.
        float cameraheight = Camera.main.orthographicSize/Camera.main.rect.height;
        Vector3 buttonUiScale = GuiBase.UIRoot2D.transform.localScale;
        Vector3 origSize = buttonUiScale * cameraheight * GuiBase.resizeKoef;
        return origSize;
    }

    public void AddBuilding(BuildingKind buildingKind)
    {
        // The building kind is not used; any added building disables all build buttons.
        DisableBuildButtons();
    }
}
