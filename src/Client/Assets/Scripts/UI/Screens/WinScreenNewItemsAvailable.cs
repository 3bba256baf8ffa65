/*
 * Popup that lists newly available buildings, units and spells as clickable icons. Callers fill
 * the three kind lists and call SetType to pick the header. Once the base popup finishes its
 * opening animation, AfterStartAnimation creates one button per entry and SortButtons lays them
 * out in a centered row, widening the background as needed. Each button opens the matching small
 * details popup. For unlocked buildings, when sharing is available, a share button replaces the
 * close button.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/** Child class: start created buildings animation */
public class WinScreenNewItemsAvailable : IngamePopup
{
	/** Newly unlocked buildings pool: added in Inspector */
	public Transform newItemPrefab;
	
	public UIPanel Logo;
	public UIPanel FrontPanel;

	public GameObject ButtonPanel;
	public UILabel HeaderName1;

	/// <summary>
	/// Set by SetType and read again by the share button's click handler when it is clicked.
	/// </summary>
	private EventType eventType;
	public GameObject shareButton;
	
	public enum EventType
	{
		NewBuildings,
		UnlockedBuildings,
		NewUnits,
		NewSpells
	}

	/// <summary>
	/// Holds buttons in creation order until SortButtons positions them.
	/// </summary>
	private List<Transform> allButtons = new List<Transform>();

	internal List<BuildingKind> buildingList = new List<BuildingKind>();	
	internal List<SpellKind> spellList = new List<SpellKind>();
	internal List<MonsterKind> unitList = new List<MonsterKind>();	
	
	public void StartBuildingsAnimation()
	{
		if(buildingList != null)
		{
			foreach(var buildingKind in buildingList)
			{
				AddButton(buildingKind, 0);
			}
		}
	}

	public void StartUnitsAnimation()
	{
		if(unitList != null)
		{
			foreach(var monsterKind in unitList)
			{			
				AddButton(monsterKind, 0);
			}
		}
	}

	public void StartSpellsAnimation()
	{
		if(spellList != null)
		{
			foreach(var spellKind in spellList)
			{
				AddButton(spellKind, 0);
			}
		}
	}

	/// <summary>
	/// Buttons are created buildings first, then units, then spells, and that order fixes their
	/// left-to-right positions.
	/// </summary>
	protected override void AfterStartAnimation()
	{
		StartBuildingsAnimation();
		StartUnitsAnimation();
		StartSpellsAnimation();
		SortButtons();
	}

	/// <summary>
	/// Levels 0 and 1 give an empty label; every button here is created with level 0, so the label
	/// stays blank.
	/// </summary>
	private void SetLevel(UILabel uiLabel, int level)
	{
		if(level > 1)
		{
			uiLabel.text = level + " [level]";
			uiLabel.GetComponent<LabelSizeListener>().SetSize(); // fix for cached strings
		}
		else
		{
			uiLabel.text = string.Empty;
			uiLabel.GetComponent<LabelSizeListener>().SetSize(); // fix for cached strings
		}
	}
	
	/** Add a button for a newly available building */
	internal void AddButton(BuildingKind buildingKind, int level)
	{
		// Creates the button from the prefab under ButtonPanel. The lookups below expect the
		// prefab's child names ItemPanel, QtyPanel, LabelCount, Sprite, Label and TimeoutPanel.
		var newButton = NGUITools.AddChild(ButtonPanel, newItemPrefab.gameObject).transform;
		
		ApplyDepth(newButton);

		SetLevel(newButton.FindChild("ItemPanel").FindChild("QtyPanel").FindChild("LabelCount").GetComponent<UILabel>(), level);
		Utils.SetSpriteName(newButton.FindChild("ItemPanel").FindChild("Sprite"), Utils.GetSpriteName(buildingKind, "icon90"));
		newButton.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize(buildingKind.ToString());
		
		var timeoutPanel = newButton.FindChild("ItemPanel").FindChild("TimeoutPanel"); 
		// The timeout panel is hidden for these items.
		NGUITools.SetActive(timeoutPanel.gameObject, false);
			
		UIEventListener.Get(newButton.gameObject).onClick = delegate(GameObject go) // show building details
		{ 
			GuiBase.ShowSmallBuildingPopup(buildingKind, Session.sessionPlayer, null); 
		};
		
		allButtons.Add(newButton); // wait for sort
	}
	
	/// <summary>
	/// Uses the same layout as the building overload, but the click opens the unit popup.
	/// </summary>
	internal void AddButton(MonsterKind monsterKind, int level)
	{
		var newButton = NGUITools.AddChild(ButtonPanel, newItemPrefab.gameObject).transform;
		
		ApplyDepth(newButton);

		SetLevel(newButton.FindChild("ItemPanel").FindChild("QtyPanel").FindChild("LabelCount").GetComponent<UILabel>(), level);
		Utils.SetSpriteName(newButton.FindChild("ItemPanel").FindChild("Sprite"), Utils.GetSpriteName(monsterKind, "icon90"));
		newButton.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize(monsterKind.ToString());
		
		var timeoutPanel = newButton.FindChild("ItemPanel").FindChild("TimeoutPanel"); 
		NGUITools.SetActive(timeoutPanel.gameObject, false);
		UIEventListener.Get(newButton.gameObject).onClick = delegate(GameObject go)
		{ 
			GuiBase.ShowSmallUnitPopup(monsterKind, Session.sessionPlayer, null); 
		};
		
		allButtons.Add(newButton); // wait for sort
	}

	/// <summary>
	/// Uses the same layout again for spells; the sprite name lookup takes an extra 0 argument.
	/// </summary>
	internal void AddButton(SpellKind spellKind, int level)
	{
		var newButton = NGUITools.AddChild(ButtonPanel, newItemPrefab.gameObject).transform;
		
		ApplyDepth(newButton);

		SetLevel(newButton.FindChild("ItemPanel").FindChild("QtyPanel").FindChild("LabelCount").GetComponent<UILabel>(), level);
		Utils.SetSpriteName(newButton.FindChild("ItemPanel").FindChild("Sprite"), Utils.GetSpriteName(spellKind, "icon90", 0));
		newButton.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize(spellKind.ToString());
		
		var timeoutPanel = newButton.FindChild("ItemPanel").FindChild("TimeoutPanel"); 
		NGUITools.SetActive(timeoutPanel.gameObject, false);
		UIEventListener.Get(newButton.gameObject).onClick = delegate(GameObject go)
		{ 
			GuiBase.ShowSmallSpellPopup(spellKind, Session.sessionPlayer, null); 
		};
		
		allButtons.Add(newButton); // wait for sort
	}
	
	/** Sort all item buttons in panel by centered horizontal line */
	private void SortButtons()
	{

		// count is the number of buttons minus one, so it is -1 when the list is empty and the
		// layout loop below does nothing.
		var count = allButtons.Count - 1;

		// resize container + background
		int newWidth = (int)Math.Max(
			511, // default menu size
			(count + 1) * 120 - 10 + 75); // new size
				                      
		// Animates the background to the new width over 0.3 s. Five buttons give 5 * 120 - 10 + 75
		// = 665, while three or fewer stay at the 511 minimum.
		TweenWidth.Begin(ButtonPanel.transform.FindChild("PanelBackground").GetComponent<UISprite>(), 0.3f, newWidth);

		var i = 0;	
		foreach(var button in allButtons)
		{
			// Buttons are spaced 120 apart around the center. (5 * count % 2) evaluates as (5 *
			// count) % 2, which is 1 for an even number of buttons. Three buttons land at -120, 0
			// and 120; two land at -61 and 59.
			SetButtonPosition(button, new Vector2((i - count/2f) * 120 - (5 * count % 2), -24));
			i++;
		}
	}
	
	/// <summary>
	/// Registers each button's panel in the inherited panels list, then either places the button
	/// directly or tweens it from y 0 to its slot while fading alpha from 0 to 1 over 0.3 s.
	/// </summary>
	private void SetButtonPosition(Transform button, Vector2 position, bool instant = false)
	{
		panels.Add(button.GetComponentInChildren<UIPanel>());
        
		if (instant)
		{
			button.localPosition = position;
		}
		else
		{
			TweenPosition.Begin(button.gameObject, 0.3f, position).from = new Vector2(position.x, 0);
			TweenAlpha.Begin(button.GetComponentInChildren<UIPanel>().gameObject, 0.3f, 1f).from = 0f;
		}
	}

	public void SetType(EventType newEventType)
	{
		eventType = newEventType;

		switch(eventType)
		{
			case EventType.NewBuildings:
				HeaderName1.text = Localization.Localize("NewBuildingsAvailableToUnlock1");
				break;
			case EventType.UnlockedBuildings:
				HeaderName1.text = Localization.Localize("NewBuildingsAvailable1");
				break;
			case EventType.NewUnits:
				HeaderName1.text = Localization.Localize("NewUnitsAvailableToUnlock1");
				break;
			case EventType.NewSpells:
				HeaderName1.text = Localization.Localize("NewSpellsAvailableToUnlock1");
				break;
		}

		// Sharing applies only to unlocked buildings and needs an integration service that reports
		// it can share; otherwise the close button stays.
		if(eventType == EventType.UnlockedBuildings && Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
		{
			NGUITools.SetActive(CloseButton.gameObject, false);
			NGUITools.SetActive(shareButton, true);
			Utils.SetEnabled(shareButton.transform, true);

			UIEventListener.Get(shareButton.gameObject).onClick = delegate(GameObject go) 
			{
				// The switch reads the current eventType at click time. Only UnlockedBuildings
				// shares each listed building, and the popup closes either way.
				switch(eventType)
				{
					case EventType.UnlockedBuildings:
						if(buildingList != null)
						{
							foreach(var building in buildingList)
							{
								Session.IntegrationService.ShareUnlock(building);
							}
						}
						break;
				}

				Close();
			};
		}
	}
}
