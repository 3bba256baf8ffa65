/*
 * A build button for one building role on a building spawn slot. SmallBuildPanel creates it and
 * calls SetPanel, then SetBuildingSpawn (which may destroy the button at once if the role can
 * never be built here), then SetPositionIndex. UpdateButton runs again on each
 * NotifyResourcesGathered: it works out whether the cost fits, writes the price text, and fills
 * the life sprite to show how much is still missing. A click builds at once when the cost fits;
 * otherwise it toggles the queued state, and the panel clears the queue on every other button. A
 * queued button later builds itself inside UpdateButton once the cost fits.
 */
using UnityEngine;

public class SmallBuildButton : MonoBehaviour
{
	public UISprite Life;
	public UISprite Texture;
	public GameObject Enqued;
	public GameObject EnquedIndicator;
	
	public XmlLabel Price;
	public XmlLabel Resleft;
	public XmlSprite ResleftIcon;
	
	public XmlSprite LifeXml;
	public XmlSprite TextureXml;
	XmlPanel xmlPanel;
	
	internal BuildingSpawn buildingSpawn;
	internal BuildingKind buildingKind;
	internal BuildingRole buildingRole;

    internal int buttonIndex;

	SmallBuildPanel parentPanel;
	private bool resourcesFits = true;
	private bool enqued_ = false;
	private bool enabledButton = true;

	private bool allowEnque = true;
	
	int maxLevel;
	
	/// <summary>
	/// Setting true shows both queue markers and dims the life fill to 65% alpha; setting false
	/// hides the markers and restores full alpha. While allowEnque is false, the value is forced to
	/// false and the visuals are left untouched.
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
				NGUITools.SetActive(Enqued, true);
				NGUITools.SetActive(EnquedIndicator, true);
                SetLifeColor(new Color(1.0f, 1.0f, 1.0f, 0.65f));
			}
    		if (!enqued_)
			{
				NGUITools.SetActive(Enqued, false);
				NGUITools.SetActive(EnquedIndicator, false);
			    SetLifeColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
			}
		}
	}
	
	void Awake(){
	    xmlPanel = GetComponent<XmlPanel>();
		NGUITools.SetActive(Enqued, false);
		if (EnquedIndicator != null)
		{
			NGUITools.SetActive(EnquedIndicator, false);
		}
    }
	
	public void Activate(GameObject go)
	{
		Activate(go, false);
	}
	
	/// <summary>
	/// When the cost fits, the UI returns to Normal and the role is built for the local player. If
	/// the spawn already holds a building, diagnostics are logged and nothing is built.
	/// </summary>
	public void Activate(GameObject go, bool automatic){
		if (resourcesFits)
		{
			The.ui.uiStatus = UIStatus.Normal;
		    if (buildingSpawn.building != null)
		    {
		       Debug.LogError("Problem on :" + buildingSpawn.name);
               Debug.LogError("Enque error! Trying to build:" + buildingKind);
               Debug.LogError("Building found!" + buildingSpawn.building.buildingKind);
               Debug.LogError("Button enque state" + enqued);
		    }
            else
            {
                buildingSpawn.Build(buildingRole, The.Players.Local);
            }
		}
		else
		{
		    // The cost does not fit, so the click toggles the queue. The panel then clears the
		    // queue on all other buttons, which keeps at most one button queued per panel.
		    enqued = !enqued;
		    parentPanel.DisableEnques(this);
		}
	}
	
	public void SetBuildingSpawn(BuildingSpawn buildingSpawn, BuildingRole buildingRole)
	{
		this.buildingSpawn = buildingSpawn;
		this.buildingRole = buildingRole;
		buildingKind = The.Players.Local.GetBuildingKind(buildingRole);
		maxLevel = GameLogic.GetBuildingMaxLevelForMission(buildingKind, The.Players.Local);
		// A mission max level of 0, or a spawn that never allows this role, removes the button;
		// the panel then re-lays out the remaining buttons.
		if(maxLevel == 0 || !buildingSpawn.IsAllowedToBuidSometimes(buildingRole, The.Players.Local))
		{
			DestroyButton();
		}
		else
		{
			// buildingConfig has to be set before UpdateButton, which reads its construction cost.
			buildingConfig = BuildingsSetup.GetBuildingConfig(buildingKind);
			UpdateButton();
		}
	}

	void UpgradeResleft()
	{
		if (enabledButton)
		{
			// Only the resource matching a generator role is shown: wood for WoodGenerator,
			// crystal for CrystalGenerator. Other roles leave the label as it was.
			foreach (var pair in buildingSpawn.resourceLimit.Resources)
			{
			    if ((pair.Key == ResourceType.Wood && buildingRole == BuildingRole.WoodGenerator) ||
			        (pair.Key == ResourceType.Crystal && buildingRole == BuildingRole.CrystalGenerator))
			    {
			        ResleftIcon.spriteName = Utils.GetSpriteName(pair.Key, "16");
			        Resleft.text = ((int) buildingSpawn.ResourceLeft(pair.Key)).ToString();
			        break;
			    }

			}
		}
	}
	
	void UpdateButton()
	{
	    if (Texture != null)
		{
			Texture.spriteName = Utils.GetSpriteName(buildingKind, "icon16");
		}
		else if (TextureXml != null)
		{
		    TextureXml.spriteName = Utils.GetSpriteName(buildingKind, "icon16");
		}
		string priceOnScreen = string.Empty;	
		if (The.ui.uiStatus == UIStatus.BuildingMode)
		{
			UpgradeResleft();
		}
		resourcesFits = The.Players.Local.Fits(buildingConfig.ConstructionCost);
		// An occupied spawn counts as not affordable, so the price turns red and a click goes to
		// the queue branch.
		if (buildingSpawn.building != null)
		{
			resourcesFits = false;
		}
		// The fill is 1 minus the average have/cost ratio, taken only over the resources that
		// don't fit. For example, cost wood 100 and crystal 50 with wood 40 and crystal 80: only
		// wood is short, so count = 1, sum = 0.4 and fill = 0.6. When everything fits, the fill is
		// 0.
		int countOfComponents = 0;
		float tempPriceSum = 0.0f;
		if (buildingConfig.ConstructionCost != null)
		{
			if (buildingConfig.ConstructionCost[ResourceType.Wood] > 0)
			{
				if (!The.Players.Local.Fits(buildingConfig.ConstructionCost, ResourceType.Wood))
				{
					countOfComponents++;
					tempPriceSum += (float) The.Players.Local.Resources[ResourceType.Wood] /
					                 (float) buildingConfig.ConstructionCost[ResourceType.Wood];
				}
				// Price text is the wood cost, a newline, then the crystal cost. Trim at
				// assignment removes the trailing newline when only wood is priced.
				priceOnScreen = priceOnScreen + buildingConfig.ConstructionCost[ResourceType.Wood] + "\n";
			}
		    if (buildingConfig.ConstructionCost[ResourceType.Crystal] > 0)
			{
				if (!The.Players.Local.Fits(buildingConfig.ConstructionCost, ResourceType.Crystal))
				{
					countOfComponents++;
					tempPriceSum += (float) The.Players.Local.Resources[ResourceType.Crystal]/
					                 (float) buildingConfig.ConstructionCost[ResourceType.Crystal];
				}
				priceOnScreen += buildingConfig.ConstructionCost[ResourceType.Crystal];
            }
		
			if (countOfComponents > 0)
			{
				SetLifeAmount(1.0f - tempPriceSum/countOfComponents);
			}
			else
			{
				SetLifeAmount(0.0f);
			}
		}

        // Auto-build: a queued button builds as soon as the cost fits, then leaves the queue.
        if (resourcesFits && enqued)
        {
            Activate(gameObject, true);
            enqued = false;
        }
		Price.text = priceOnScreen.Trim();
		if (resourcesFits)
		{
			Price.color = Color.green;
		}
		else
		{
			Price.color = Color.red; 
		}
	}

    void SetLifeAmount(float p0)
    {
        if (Life != null)
        {
            Life.fillAmount = p0;
        }
        else if (LifeXml != null)
        {
            LifeXml.fillAmount = p0;
        }
    }

    void SetLifeColor(Color p0)
    {
        if (Life != null)
        {
            Life.color = p0;
        }
        else if (LifeXml != null)
        {
            LifeXml.color = p0;
        }
    }

	public void SetBuildingEnque( bool allowBuildingEnque ){
	}

	internal void SetPanel(SmallBuildPanel panel){
        parentPanel = panel;
	}

    public void SetPositionIndex(int i)
	{
		buttonIndex = i;
	}
	
	BuildingConfig buildingConfig;

    public void EnableButton()
	{
		if(enabledButton == false)
		{
			NGUITools.SetActive(gameObject, true);
			enabledButton = true;
		}
	}
	
	/// <summary>
	/// The button is taken out of the panel's list before it is destroyed and the rest are
	/// repositioned, so the layout counts only the remaining buttons.
	/// </summary>
	public void DestroyButton()
	{
	    parentPanel.smallBuildButtons.Remove(this);
		Destroy(this.gameObject);
        parentPanel.ChangeButtonPositions();
	}
	
	public void DisableButton()
	{
		if (enabledButton) 
		{
			NGUITools.SetActive(gameObject, false);
			enabledButton = false;
		}
	}

	public void NotifyResourcesGathered()
	{
		UpdateButton();
	}
	
	public void AnimateFrom(Vector3 fromposition)
	{
		Vector3 endposition = transform.localPosition;
		
		// The button jumps to the given world position, then tweens back to its earlier local
		// position over 0.5 seconds with ease-out.
		transform.position = fromposition;
		
		float tweenTimeMultiplayer = 0.5f;
		
		TweenPosition tween = TweenPosition.Begin(gameObject, 1.0f * tweenTimeMultiplayer, endposition);
		tween.method = UITweener.Method.EaseOut;
	}
	
	public void StartBounce()
	{
		if(!GlobalSetup.MoveWithTouch)
		{
			Vector3 endposition = transform.localPosition;
		
			transform.localPosition = endposition + new Vector3(0,-100,0);
			// Each button starts 100 units lower and bounces up in 0.5 + 0.2 × index seconds, so
			// later buttons land later; index 2 takes 0.9 seconds. It also fades in from 0 to 1
			// over 0.5 seconds.
			TweenPosition tween = TweenPosition.Begin(gameObject, 0.5f + 0.2f*buttonIndex, endposition);	
			tween.method = UITweener.Method.BounceIn;
			TweenAlpha alph = TweenAlpha.Begin(gameObject, 0.5f, 1.0f);
			alph.from = 0.0f;
		}
        else
        {
            // With touch movement enabled there is no animation; the panel's alpha is simply set
            // to fully visible.
            xmlPanel.alpha = 1.0f;
        }
	}

    internal void NotifyBuildingStatusChange(UIStatus uiStatus)
    {
        if (enabledButton)
        {
            // The resources-left label and icon show only in BuildingMode and only for generator
            // or Main roles; all other cases hide them.
            if (buildingRole == BuildingRole.CrystalGenerator || buildingRole == BuildingRole.WoodGenerator || buildingRole == BuildingRole.Main)
            {
                if (uiStatus == UIStatus.BuildingMode)
                {
                    UpgradeResleft();

                    NGUITools.SetActive(Resleft.gameObject, true);
                    NGUITools.SetActive(ResleftIcon.gameObject, true);
                }
                else
                {
                    NGUITools.SetActive(Resleft.gameObject, false);
                    NGUITools.SetActive(ResleftIcon.gameObject, false);
                }
            }
            else
            {
                NGUITools.SetActive(Resleft.gameObject, false);
                NGUITools.SetActive(ResleftIcon.gameObject, false);
            }
        }
    }
}
