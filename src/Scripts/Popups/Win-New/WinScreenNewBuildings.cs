/*
 * Shows one category of reward items as a centred row of buttons inside an in-game popup. SetType
 * picks the category and fills the header and close-button text. When sharing is possible, it also
 * swaps the close button for a share button, and the item collections sit in the internal fields.
 * Once the panel has appeared, AfterStartAnimation walks the one collection that matches the
 * category and calls the matching AddButton overload for each entry. Each AddButton builds a
 * button from the item prefab, fills its icon, name, level and click handler, then widens the
 * background and re-tweens every button so the row stays centred.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class WinScreenNewBuildings : IngamePopup
{
	/// <summary>
	/// ButtonGap is subtracted once from the background width; the button layout itself uses a
	/// fixed pitch of 120 units.
	/// </summary>
	private const float ButtonGap = 10f;
	private const float ButtonW = 110f;

	public Transform newItemPrefab;

	public UIPanel Logo;
	public UIPanel FrontPanel;

	public GameObject ButtonPanel;
	public UILabel HeaderName1;
	public UILabel CloseButtonLabel;
	public GameObject shareButton;

	/// <summary>
	/// Buttons in insertion order. Every AddButton lays out the whole list again, so earlier
	/// buttons slide aside to make room.
	/// </summary>
	private List<Transform> allButtons = new List<Transform> ();

	/// <summary>
	/// AfterStartAnimation reads only the collection that matches eventType, and the share handler
	/// reads it again when clicked.
	/// </summary>
	internal List<Artifact> artifactList = new List<Artifact> ();
	internal Dictionary<BuildingKind, int> buildingList = new Dictionary<BuildingKind, int> ();
	internal Dictionary<MonsterKind, int> unitList = new Dictionary<MonsterKind, int> ();
	internal Dictionary<SpellKind, int> spellList = new Dictionary<SpellKind, int> ();

	private EventType eventType;

	/// <summary>
	/// The New and Upgraded variants of a kind share the same collection and button builder; they
	/// differ only in header text and in what the share button posts.
	/// </summary>
	public enum EventType
	{
		NewBuildings,
		UpgradedBuildings,
		NewUnits,
		NewSpells,
		UpgradedUnits,
		UpgradedSpells,
		NewArtifacts,
		BrokenArtifacts
	}

	public void StartBuildingsAnimation ()
	{
		foreach (var building in buildingList) {
			AddButton (building.Key, building.Value);
		}
	}

	public void StartUnitsAnimation ()
	{
		foreach (var unit in unitList) {
			AddButton (unit.Key, unit.Value);
		}
	}

	public void StartSpellsAnimation ()
	{
		foreach (var spell in spellList) {
			AddButton (spell.Key, spell.Value);
		}
	}

	public void StartArtifactAnimation ()
	{
		foreach (Artifact artifact in artifactList) {
			AddButton (artifact, (int)artifact.Level);
		}
	}

	// start animation after showing the panel itself
	protected override void AfterStartAnimation ()
	{
		// Artifact types use artifactList and the others use their dictionary, for both new and
		// upgraded variants; an empty collection simply produces no buttons.
		switch (eventType) {
			case EventType.NewBuildings:
			case EventType.UpgradedBuildings:
				StartBuildingsAnimation ();
				break;
			case EventType.NewUnits:
			case EventType.UpgradedUnits:
				StartUnitsAnimation ();
				break;
			case EventType.NewSpells:
			case EventType.UpgradedSpells:
				StartSpellsAnimation ();
				break;
			case EventType.NewArtifacts:
			case EventType.BrokenArtifacts:
				StartArtifactAnimation ();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Levels above 1 show as "N [level]"; level 1 or below leaves the label empty, so new items
	/// carry no level tag. The size listener is refreshed in both branches so the badge fits the
	/// new text.
	/// </summary>
	void SetLevel (UILabel uiLabel, int level)
	{

		if (level > 1) {
			uiLabel.text = level + " [level]";
			uiLabel.GetComponent<LabelSizeListener> ().SetSize ();
		} else {
			uiLabel.text = string.Empty;
			uiLabel.GetComponent<LabelSizeListener> ().SetSize ();
		}
	}

	/// <summary>
	/// Builds one button from the prefab under ButtonPanel. The prefab needs
	/// ItemPanel/QtyPanel/LabelCount, ItemPanel/Sprite, ItemPanel/TimeoutPanel and Label children,
	/// because these chained lookups are used without null checks.
	/// </summary>
	internal void AddButton (BuildingKind buildingKind, int level)
	{
		var buildingButton = NGUITools.AddChild (ButtonPanel, newItemPrefab.gameObject).transform;

		ApplyDepth (buildingButton);

		SetLevel (buildingButton.FindChild ("ItemPanel").FindChild ("QtyPanel").FindChild ("LabelCount").GetComponent<UILabel> (), level);
		Utils.SetSpriteName (buildingButton.FindChild ("ItemPanel").FindChild ("Sprite"), Utils.GetSpriteName (buildingKind, "icon90"));
		buildingButton.FindChild ("Label").GetComponent<UILabel> ().text = Localization.Localize (buildingKind.ToString ());

		UIEventListener.Get (buildingButton.gameObject).onClick = (a => {
			GuiBase.ShowSmallBuildingPopup (buildingKind, Session.sessionPlayer);
		});

		// Non-artifact buttons always hide the timeout panel.
		var timeOutPanel = buildingButton.FindChild ("ItemPanel").FindChild ("TimeoutPanel");
		NGUITools.SetActive (timeOutPanel.gameObject, false);

		allButtons.Add (buildingButton);

		// lastOffset is the index of the newest button. The background is 120 per button, minus
		// ButtonGap, plus a 75 margin, and never narrower than 511: 3 buttons give 425, so 511 is
		// used, while 5 buttons give 665.
		var lastOffset = (float)(allButtons.Count - 1);
		var w = Math.Max (511, (lastOffset + 1) * 120 - ButtonGap + 75f);
		TweenWidth.Begin (ButtonPanel.transform.FindChild ("PanelBackground").GetComponent<UISprite> (), 0.3f, (int)w);

		int i = 0;
		foreach (var button in allButtons) {
			// x centres the row on 0 at a pitch of 120. The term 5f * lastOffset % 2 evaluates
			// left to right as (5 * lastOffset) % 2, which is 1 when lastOffset is odd and 0 when
			// it is even. So 2 buttons land at -61 and 59, and 3 buttons at -120, 0 and 120.
			SetButtonPosition (button, new Vector2 ((i - lastOffset / 2) * 120f - 5f * lastOffset % 2, -24), false);
			i++;
		}
	}

	/// <summary>
	/// Same layout as the building overload; the icon comes from the spell kind, and a click opens
	/// the small spell popup.
	/// </summary>
	internal void AddButton (SpellKind kind, int level)
	{
		var spellButton = NGUITools.AddChild (ButtonPanel, newItemPrefab.gameObject).transform;

		ApplyDepth (spellButton);

		SetLevel (spellButton.FindChild ("ItemPanel").FindChild ("QtyPanel").FindChild ("LabelCount").GetComponent<UILabel> (), level);
		Utils.SetSpriteName (spellButton.FindChild ("ItemPanel").FindChild ("Sprite"), Utils.GetSpriteName (kind, "icon90"));
		spellButton.FindChild ("Label").GetComponent<UILabel> ().text = Localization.Localize (kind.ToString ());

		UIEventListener.Get (spellButton.gameObject).onClick = (a => {
			GuiBase.ShowSmallSpellPopup (kind, Session.sessionPlayer);
		});

		var timeOutPanel = spellButton.FindChild ("ItemPanel").FindChild ("TimeoutPanel");
		NGUITools.SetActive (timeOutPanel.gameObject, false);

		allButtons.Add (spellButton);

		var lastOffset = (float)(allButtons.Count - 1);
		var w = Math.Max (511, (lastOffset + 1) * 120 - ButtonGap + 75f);
		TweenWidth.Begin (ButtonPanel.transform.FindChild ("PanelBackground").GetComponent<UISprite> (), 0.3f, (int)w);

		int i = 0;
		foreach (var button in allButtons) {
			SetButtonPosition (button, new Vector2 ((i - lastOffset / 2) * 120f - 5f * lastOffset % 2, -24), false);
			i++;
		}
	}

	/// <summary>
	/// Same layout as the building overload; the icon comes from the unit kind, and a click opens
	/// the small unit popup.
	/// </summary>
	internal void AddButton (MonsterKind kind, int level)
	{
		var unitButton = NGUITools.AddChild (ButtonPanel, newItemPrefab.gameObject).transform;

		ApplyDepth (unitButton);

		SetLevel (unitButton.FindChild ("ItemPanel").FindChild ("QtyPanel").FindChild ("LabelCount").GetComponent<UILabel> (), level);
		Utils.SetSpriteName (unitButton.FindChild ("ItemPanel").FindChild ("Sprite"), Utils.GetSpriteName (kind, "icon90"));
		unitButton.FindChild ("Label").GetComponent<UILabel> ().text = Localization.Localize (kind.ToString ());

		UIEventListener.Get (unitButton.gameObject).onClick = (a => {
			GuiBase.ShowSmallUnitPopup (kind, Session.sessionPlayer);
		});

		var timeOutPanel = unitButton.FindChild ("ItemPanel").FindChild ("TimeoutPanel");
		NGUITools.SetActive (timeOutPanel.gameObject, false);

		allButtons.Add (unitButton);

		var lastOffset = (float)(allButtons.Count - 1);
		var w = Math.Max (511, (lastOffset + 1) * 120 - ButtonGap + 75f);
		TweenWidth.Begin (ButtonPanel.transform.FindChild ("PanelBackground").GetComponent<UISprite> (), 0.3f, (int)w);

		int i = 0;
		foreach (var button in allButtons) {
			SetButtonPosition (button, new Vector2 ((i - lastOffset / 2) * 120f - 5f * lastOffset % 2, -24), false);
			i++;
		}
	}

	/// <summary>
	/// Unlike the other overloads, this one names the icon sprite directly after the artifact kind,
	/// checks the timeout panel for null, and shows that panel only for artifacts that expire.
	/// </summary>
	internal void AddButton (Artifact artifact, int level)
	{
		var artifactButton = NGUITools.AddChild (ButtonPanel, newItemPrefab.gameObject).transform;

		ApplyDepth (artifactButton);

		SetLevel (artifactButton.FindChild ("ItemPanel").FindChild ("QtyPanel").FindChild ("LabelCount").GetComponent<UILabel> (), level);
		Utils.SetSpriteName (artifactButton.FindChild ("ItemPanel").FindChild ("Sprite"), artifact.ArtifactKind.ToString ());
		artifactButton.FindChild ("Label").GetComponent<UILabel> ().text = Localization.Localize (artifact.ArtifactKind.ToString ());

		var timeOutPanel = artifactButton.FindChild ("ItemPanel").FindChild ("TimeoutPanel");

		if (timeOutPanel != null) {
			// A positive ExpireAfter starts the countdown from that value, and when it runs out
			// the timer calls the artifact's Destroy.
			if (artifact.ExpireAfter () > 0) {
				NGUITools.SetActive (timeOutPanel.gameObject, true);
				var timer = timeOutPanel.FindChild ("Timer").GetComponent<CountDown> ();
				timer.SetTimer (artifact.ExpireAfter ());
				timer.action = new System.Action (artifact.Destroy);
			} else {
				NGUITools.SetActive (timeOutPanel.gameObject, false);
			}
		}

		UIEventListener.Get (artifactButton.gameObject).onClick = (a => {
			GuiBase.ShowArtifactMenuPopup (artifact);
		});

		allButtons.Add (artifactButton);

		var lastOffset = (float)(allButtons.Count - 1);
		var w = Math.Max (511, (lastOffset + 1) * 120 - ButtonGap + 75f);
		TweenWidth.Begin (ButtonPanel.transform.FindChild ("PanelBackground").GetComponent<UISprite> (), 0.3f, (int)w);

		int i = 0;
		foreach (var button in allButtons) {
			SetButtonPosition (button, new Vector2 ((i - lastOffset / 2) * 120f - 5f * lastOffset % 2, -24), false);
			i++;
		}
	}

	/// <summary>
	/// Adds the button's child panel to the inherited panels collection. It then either snaps the
	/// button into place or tweens it down from y 0 while fading that panel in over 0.3 seconds.
	/// Every AddButton passes false, so each relayout replays the slide and fade on all buttons.
	/// </summary>
	private void SetButtonPosition (Transform button, Vector2 position, bool instant = false)
	{
		panels.Add (button.GetComponentInChildren<UIPanel> ());
		if (instant) {
			button.localPosition = position;
		} else {
			var tween = TweenPosition.Begin (button.gameObject, 0.3f, position);
			tween.from = new Vector2 (position.x, 0); // because starts from upper panel!
			var alpha = TweenAlpha.Begin (button.GetComponentInChildren<UIPanel> ().gameObject, 0.3f, 1);
			alpha.from = 0;
		}
	}
		
	/// <summary>
	/// Should run before the popup animates, because AfterStartAnimation chooses which collection
	/// to show by eventType.
	/// </summary>
	public void SetType (EventType newEventType)
	{
		eventType = newEventType;


		// Broken artifacts close with the "Close" text; every other type uses the GetBuildings
		// text key.
		if (eventType == EventType.BrokenArtifacts) CloseButtonLabel.text = Localization.Localize ("Close");
		else CloseButtonLabel.text = Localization.Localize ("GetBuildings");

		switch (eventType) {
			case EventType.NewBuildings:
				HeaderName1.text = Localization.Localize ("NewBuildingsAvailable1");
				break;
			case EventType.UpgradedBuildings:
				HeaderName1.text = Localization.Localize ("NewBuildingsUpgradesAvailable1");
				break;
			case EventType.NewArtifacts:
				HeaderName1.text = Localization.Localize ("NewArtifactsAvailable1");
				break;
			case EventType.BrokenArtifacts:
				HeaderName1.text = Localization.Localize ("BrokenArtifactsAvailable1");
				break;
			case EventType.NewUnits:
				HeaderName1.text = Localization.Localize ("NewUnitsAvailable1");
				break;
			case EventType.UpgradedUnits:
				HeaderName1.text = Localization.Localize ("NewUnitsUpgradesAvailable1");
				break;
			case EventType.NewSpells:
				HeaderName1.text = Localization.Localize ("NewSpellsAvailable1");
				break;
			case EventType.UpgradedSpells:
				HeaderName1.text = Localization.Localize ("NewSpellsUpgradesAvailable1");
				break;
		}

		// Every type except BrokenArtifacts offers sharing. When the integration service can
		// share, the share button replaces the close button and closes the popup itself after
		// posting.
		if (eventType == EventType.UpgradedBuildings
		    || eventType == EventType.UpgradedUnits
		    || eventType == EventType.UpgradedSpells
		    || eventType == EventType.NewBuildings
		    || eventType == EventType.NewUnits
		    || eventType == EventType.NewSpells
		    || eventType == EventType.NewArtifacts) {
			if (Session.IntegrationServiceExists () && Session.IntegrationService.CanShare ()) {
				NGUITools.SetActive (CloseButton.gameObject, false);
				NGUITools.SetActive (shareButton, true);
				Utils.SetEnabled (shareButton.transform, true);
				UIEventListener.Get (shareButton.gameObject).onClick = (a => {
					// The handler reads eventType and the collections at click time, not when it
					// is wired. Upgrades post each kind with its level, unlocks post only the
					// kind, and collected artifacts post each artifact object.
					switch(eventType){
					case EventType.UpgradedBuildings:
						if (buildingList != null) {
							foreach (var building in buildingList) {
								Session.IntegrationService.ShareUpgrade(building.Key, building.Value);
							}
						}
						break;
					case EventType.UpgradedUnits:
						if (unitList != null) {
							foreach (var unit in unitList) {
								Session.IntegrationService.ShareUpgrade(unit.Key, unit.Value);
							}
						}
						break;
					case EventType.UpgradedSpells:
						if (spellList != null) {
							foreach (var spell in spellList) {
								Session.IntegrationService.ShareUpgrade(spell.Key, spell.Value);
							}
						}
						break;
					case EventType.NewBuildings:
						if (buildingList != null) {
							foreach (var building in buildingList) {
								Session.IntegrationService.ShareUnlock(building.Key);
							}
						}
						break;
					case EventType.NewUnits:
						if (unitList != null) {
							foreach (var unit in unitList) {
								Session.IntegrationService.ShareUnlock(unit.Key);
							}
						}
						break;
					case EventType.NewSpells:
						if (spellList != null) {
							foreach (var spell in spellList) {
								Session.IntegrationService.ShareUnlock(spell.Key);
							}
						}
						break;
					case EventType.NewArtifacts:
						if (artifactList != null) {
							foreach (var artifact in artifactList) {
								Session.IntegrationService.ShareCollectArtifact(artifact);
							}
						}
						break;

					}
					Close();
				});
			}
		}
	}
}
