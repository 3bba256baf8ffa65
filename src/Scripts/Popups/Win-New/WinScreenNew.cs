/*
 * Drives a post-battle win screen. Callers pass in gold, old and new star counts, difficulty,
 * unlocked or upgraded buildings, units and spells, artifacts and a close callback through the
 * setters, then call StartAnimation. That method resets the widgets, drops the logo in, slides the
 * front panel up and chains into StartStarsAnimation, which counts up gold and experience and
 * plays each new star in turn through AnimateStar's finish callbacks. A reward or share click
 * starts the ShowPopups coroutine. It opens one item popup per non-empty category in a fixed
 * order, waits on the shared next flag between them, and finally runs the close callback.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinScreenNew : MonoBehaviour
{
	/// <summary>
	/// Duration in seconds of each star's fly-in and of the counter pulse after it; each star waits
	/// for the previous one to finish, so n new stars take about n times this.
	/// </summary>
	private const float StarAnimTime = 0.4f;

	public Transform newItemPrefab;
	public Transform goldRewardObject;
	public Transform starsRewardObject;
	public Transform starsObject;
	public UIPanel Logo;
	public UIPanel FrontPanel;

	public GameObject ButtonPanel;
	private Vector3 logoPos;


	public Transform star1;
	public Transform star2;
	public Transform star3;
	public Transform star4;
	public UILabel goldReward;
	public UILabel starsReward;
	public UISprite starsRewardStar2;
	public GameObject rewardButton;
	public GameObject rewardButtonSmall;
	public GameObject statsButton;
	public GameObject shareButton;
	public GameObject shareButtonBig;
	public Transform BottomPanel;

	/// <summary>
	/// A star starts at 20 times its slot position, far out along the same direction, and at 50
	/// times its size, then shrinks and flies into place.
	/// </summary>
	private const float PosTween = 20f;
	private const float SizeTween = 50f;
	/// <summary>
	/// Stars newly earned in this win; AnimateStar stops chaining once animatedStart reaches this
	/// value.
	/// </summary>
	private int starsCount = 0;
	public int goldCount = 0;
	/// <summary>
	/// Stars held before this win; their slots are shown half-transparent, and new stars start in
	/// the slot after them.
	/// </summary>
	private int starsCountOld = 0;
	/// <summary>
	/// Running count of new stars animated so far; it goes up before each tween starts, and the
	/// counter label shows it when that tween ends.
	/// </summary>
	private int animatedStart = 0;

	public UILabel ExpCurrentLevel;
	public UILabel ExpNextLevel;
	public UILabel ExpCurrentExp;
	public UILabel ExpNextExp;
	public UISlider ExpSlider;

	/// <summary>
	/// Index 0 is a placeholder so that slot numbers 1 to 4 map directly to star1..star4;
	/// RefreshData rebuilds both lists from the current star transforms.
	/// </summary>
	private List<Vector3> starPos = new List<Vector3> ();
	private List<Transform> stars = new List<Transform> ();
	private System.Action closeAction;
	/// <summary>
	/// Handshake between ShowPopups and the Start...Animation methods: each method clears it before
	/// opening a popup, and the popup's callback sets it, which releases the coroutine's wait loop.
	/// </summary>
	private bool next = false;

	/// <summary>
	/// SetBuildings, SetUnits and SetSpells fill these: entries with a value above 1 go to the
	/// upgraded dictionaries, the rest to the new ones.
	/// </summary>
	Dictionary<BuildingKind, int> newBuildings = new Dictionary<BuildingKind, int> ();
	Dictionary<BuildingKind, int> upgradedBuildings = new Dictionary<BuildingKind, int> ();
	Dictionary<SpellKind, int> upgradedSpells = new Dictionary<SpellKind, int> ();
	Dictionary<MonsterKind, int> upgradedUnits = new Dictionary<MonsterKind, int> ();
	Dictionary<SpellKind, int> newSpells = new Dictionary<SpellKind, int> ();
	Dictionary<MonsterKind, int> newUnits = new Dictionary<MonsterKind, int> ();

	List<Artifact> collectedArtifacts = new List<Artifact> ();
	List<Artifact> brokenArtifacts = new List<Artifact> ();

	GameInfo gameInfo;
	private DifficultyLevel difficultyLevel;

	/// <summary>
	/// Shows the number of stars counted so far. For any count above 0 it also pulses the overlay
	/// star, growing it to double size while fading it from opaque to invisible; a count of 0 only
	/// resets the label.
	/// </summary>
	void AddStar (int currentStars)
	{
		
		starsReward.text = currentStars.ToString ();

		if (currentStars > 0) {

			var tweenScale = TweenScale.Begin (starsRewardStar2.gameObject, StarAnimTime, new Vector3 (2f, 2f, 1f));
			tweenScale.from = Vector3.one;
			var tweenAlpha = TweenAlpha.Begin (starsRewardStar2.gameObject, StarAnimTime, 0f);
			tweenAlpha.from = 1f;

		}

	}

	void Start ()
	{
		UIEventListener.Get (statsButton.gameObject).onClick = ShowStats;
	}

	void ShowStats (GameObject go)
	{
		GuiBase.ShowStatisticsPopup (null, null, "Stats from new screen win");
	}

	/// <summary>
	/// Shows the statistics button only when the session player has game info, and caches that info
	/// in gameInfo.
	/// </summary>
	void GenerateStats ()
	{
		gameInfo	= Session.sessionPlayer.gameInfo;

		if(gameInfo == null)
		{
			NGUITools.SetActive(statsButton, false);
		}
		else
		{
			NGUITools.SetActive(statsButton, true);
		}
	}

	/// <summary>
	/// RefreshData must run first: it records the logo's laid-out position in logoPos before the
	/// logo is moved to the centre, so the second stage can slide it back there.
	/// </summary>
	internal void StartAnimation ()
	{
		RefreshData ();

		Logo.transform.localPosition = new Vector3 (0, 0, 0);
		var logoAlpha = TweenAlpha.Begin (Logo.gameObject, 0.5f, 1f);
		logoAlpha.from = 0f;

		// The logo shrinks from 30 times to normal size in half a second. Only when that ends does
		// the second stage start, and the final true flag drops the callback after it fires once.
		var tween = TweenScale.Begin (Logo.gameObject, .5f, Vector3.one);
		tween.from = new Vector3 (30, 30, 1);
		tween.method = UITweener.Method.EaseIn;
		EventDelegate.Add (tween.onFinished, delegate {
			var tween2 = TweenPosition.Begin (Logo.gameObject, 0.3f, logoPos);
			
			tween2.delay = 0.3f;

			var tweenFrontPanel = TweenAlpha.Begin (FrontPanel.gameObject, 0.3f, 1);
			tweenFrontPanel.from = 0;
			tweenFrontPanel.delay = 0.3f;

			var tweenFrontPanelPosition = TweenPosition.Begin (FrontPanel.gameObject, 0.3f, new Vector3 (0, 0, 0));
			tweenFrontPanelPosition.delay = 0.3f;

			// Set replaces any earlier finish handler, so the stars start once, after the front
			// panel arrives.
			EventDelegate.Set (tweenFrontPanelPosition.onFinished, StartStarsAnimation, true);
		}, true);


	}

	

	/// <summary>
	/// Flies in the star in the given slot. When its position tween ends, it updates the counter
	/// and starts the next slot, until starsCount stars have played. Example: with 1 old and 2 new
	/// stars, slot 2 plays (counter 1), then slot 3 plays (counter 2), and the chain stops because
	/// 2 is not below 2.
	/// </summary>
	void AnimateStar (int starSlotNr)
	{
		var star = stars [starSlotNr];

		animatedStart++;

		var tweenScale = TweenScale.Begin (star.gameObject, StarAnimTime, Vector3.one);
		tweenScale.from = Vector3.one * SizeTween;

		var tweenAlpha = TweenAlpha.Begin (star.gameObject, StarAnimTime, 1f);
		tweenAlpha.from = 0f;

		var tweenPosition = TweenPosition.Begin (star.gameObject, StarAnimTime, starPos [starSlotNr]);
		// The start point is the slot position scaled by PosTween, so each star arrives from far
		// out along its own direction, with z forced to 0.
		tweenPosition.from = new Vector3 (starPos [starSlotNr].x * PosTween, starPos [starSlotNr].y * PosTween, 0f);

		EventDelegate.Set (tweenPosition.onFinished, () => {

			AddStar (animatedStart);

			if (animatedStart < starsCount) {
				AnimateStar (starSlotNr + 1);
			}

		}, true);
	}

	/// <summary>
	/// Second stage of StartAnimation, triggered when the front panel reaches its place.
	/// </summary>
	internal void StartStarsAnimation ()
	{
		BottomPanel.localPosition	= new Vector3(0, -170, 0);

		NGUITools.SetActive(shareButton, false);
		// When sharing is available, the big share button takes the reward button's place; sharing
		// reports the total stars (old plus new) and then runs the same popup sequence as the
		// reward buttons.
		if(Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
		{
			NGUITools.SetActive(rewardButton, false);
			NGUITools.SetActive(shareButtonBig, true);
			Utils.SetEnabled(shareButtonBig.transform, true);
			UIEventListener.Get (shareButtonBig.gameObject).onClick = (a => {
				Session.IntegrationService.ShareWin (starsCountOld + starsCount, difficultyLevel);
				StartCoroutine ("ShowPopups");
			});
		}


		TweenLabelText.Begin (goldReward.gameObject, 1f, goldCount);
		UpdateExp ();

		// Resets the counter label without a pulse before the new stars count up from 1.
		AddStar (0);

		// Stars already owned stay visible at half alpha; RefreshData had made all four invisible.
		if (starsCountOld >= 1) {
			star1.GetComponent<UISprite> ().alpha = 0.5f;
		}
		if (starsCountOld >= 2) {
			star2.GetComponent<UISprite> ().alpha = 0.5f;
		}
		if (starsCountOld >= 3) {
			star3.GetComponent<UISprite> ().alpha = 0.5f;
		}
		if (starsCountOld >= 4) {
			star4.GetComponent<UISprite> ().alpha = 0.5f;
		}

		// New stars start in the first free slot, so with 2 stars already owned the first new star
		// animates in slot 3.
		if (starsCount > 0) {
			AnimateStar (starsCountOld + 1);
		}
	}

	/// <summary>
	/// Fills the experience bar from empty up to the player's progress through the current level.
	/// Example: a total of 150 with a previous threshold of 100 and a next threshold of 200 gives
	/// (150-100)/(200-100) = 0.5.
	/// </summary>
	void UpdateExp ()
	{
		float totalExp = Session.sessionPlayer.CurrentExperience;
		float prevExp = Session.sessionPlayer.GetExpForPrevLevel ();
		float nextExp = Session.sessionPlayer.GetExpForNextLevel ();
		float level = Session.sessionPlayer.CurrentHeroLevel;

		// Clamping the previous threshold to the total keeps the fraction from going negative when
		// the total is below it.
		prevExp = Mathf.Min (prevExp, totalExp);

		var sliderStart = (totalExp - prevExp) / (nextExp - prevExp);

		var tweenSlider = TweenSliderValue.Begin (ExpSlider.gameObject, 1f, sliderStart);
		tweenSlider.from = 0f;

		TweenLabelText.Begin (ExpCurrentExp.gameObject, 1f, (int)totalExp);

		ExpNextExp.text = "/ " + nextExp;
		ExpCurrentLevel.text = level.ToString ();
		ExpNextLevel.text = (level + 1).ToString ();
	}

	/// <summary>
	/// Puts every widget in its pre-animation state: counters at 0, logo and all stars invisible,
	/// and the front panel one screen height (scaled by GuiBase.resizeKoef) below its place.
	/// </summary>
	void RefreshData ()
	{
		goldReward.text = "0";
		starsReward.text = "0";

		Logo.alpha = 0;
		FrontPanel.transform.localPosition = new Vector3 (0, -Screen.height * GuiBase.resizeKoef, 0);

		starsRewardStar2.GetComponent<UISprite> ().alpha = 0;

		star1.GetComponent<UISprite> ().alpha = 0f;
		star2.GetComponent<UISprite> ().alpha = 0f;
		star3.GetComponent<UISprite> ().alpha = 0f;
		star4.GetComponent<UISprite> ().alpha = 0f;

		starPos = new List<Vector3> {
			Vector3.zero,
			star1.localPosition,
			star2.localPosition,
			star3.localPosition,
			star4.localPosition,
		};

		stars = new List<Transform> {
			null,
			star1,
			star2,
			star3,
			star4,
		};

		logoPos = Logo.transform.localPosition;

		GenerateStats ();
	}

	/// <summary>
	/// Runs one popup per non-empty category in this fixed order, and each wait loop yields one
	/// frame at a time until that popup's callback sets next. Empty categories are skipped.
	/// closeAction runs after the last popup is dismissed, so SetAction must have been called
	/// before this coroutine starts.
	/// </summary>
	protected IEnumerator ShowPopups ()
	{
		if (newBuildings.Count > 0)
		{
			StartBuildingsAnimation ();
			while(!next) yield return null;
		}
		if (upgradedBuildings.Count > 0)
		{
			StartUpgradeBuildingsAnimation ();
			while(!next) yield return null;
		}

		if (newUnits.Count > 0)
		{
			StartNewUnitsAnimation ();
			while(!next) yield return null;
		}

		if (newSpells.Count > 0)
		{
			StartNewSpellsAnimation ();
			while(!next) yield return null;
		}

		if (upgradedUnits.Count > 0)
		{
			StartUpgradedUnitsAnimation ();
			while(!next) yield return null;
		}

		if (upgradedSpells.Count > 0)
		{
			StartUpgradedSpellsAnimation ();
			while(!next) yield return null;
		}

		if (collectedArtifacts.Count > 0)
		{
			StartNewArtifactsAnimation ();
			while(!next) yield return null;
		}

		if (brokenArtifacts.Count > 0)
		{
			StartBrokenArtifactsAnimation ();
			while(!next) yield return null;
		}

		closeAction ();
	}

	/// <summary>
	/// Stores the close callback and wires both reward buttons to start the popup sequence by
	/// coroutine name.
	/// </summary>
	internal void SetAction (System.Action action)
	{
		closeAction = action;
		UIEventListener.Get (rewardButton.gameObject).onClick = (a => {
			StartCoroutine ("ShowPopups");
		});

		UIEventListener.Get (rewardButtonSmall.gameObject).onClick = (a => {
			StartCoroutine ("ShowPopups");
		});
	}

	void Awake ()
	{

	}

	internal void SetGold (int totalGold)
	{

		goldCount = totalGold;

	}

	/// <summary>
	/// Takes the new count first and the previous count second.
	/// </summary>
	public void SetStars (int newStarCount, int oldStarsCount)
	{
		Debug.Log ("New stars:" + newStarCount + "/" + oldStarsCount);
		starsCount = newStarCount;
		starsCountOld = oldStarsCount;
	}

	public void SetDifficulty (DifficultyLevel dlevel)
	{
		difficultyLevel = dlevel;
	}

	/// <summary>
	/// Each Start...Animation method clears next, passes its one collection in the argument slot
	/// for its kind (buildings, spells, units or artifacts, in that order), and sets next again
	/// from the popup's callback.
	/// </summary>
	public void StartBuildingsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.NewBuildings, newBuildings, null, null, null, () => {
			next = true;
		});
	}

	public void StartUpgradeBuildingsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.UpgradedBuildings, upgradedBuildings, null, null, null, () => {
			next = true;
		});
	}

	public void StartNewArtifactsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.NewArtifacts, null, null, null, collectedArtifacts, () => {
			next = true;
		});
	}

	public void StartNewUnitsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.NewUnits, null, null, newUnits, null, () => {
			next = true;
		});
	}

	public void StartNewSpellsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.NewSpells, null, newSpells, null, null, () => {
			next = true;
		});
	}

	public void StartUpgradedUnitsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.UpgradedUnits, null, null, upgradedUnits, null, () => {
			next = true;
		});
	}

	public void StartUpgradedSpellsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.UpgradedSpells, null, upgradedSpells, null, null, () => {
			next = true;
		});
	}

	public void StartBrokenArtifactsAnimation ()
	{
		next = false;
		GuiBase.ShowWinScreenNewBuildingsAvailable (WinScreenNewBuildings.EventType.BrokenArtifacts, null, null, null, brokenArtifacts, () => {
			next = true;
		});
	}

	/// <summary>
	/// A value above 1 counts as an upgrade, and 1 or less as a new item. Entries are added to what
	/// is already stored, and Dictionary.Add throws if a kind is already present from an earlier
	/// call.
	/// </summary>
	public void SetBuildings (Dictionary<BuildingKind, int> newBuildingsList)
	{
		foreach (var building in newBuildingsList) {
			if (building.Value > 1) {
				upgradedBuildings.Add (building.Key, building.Value);
			}
			else {
				newBuildings.Add (building.Key, building.Value);
			}
		}
	}

	/// <summary>
	/// Keeps the caller's list object itself, so later changes to it show up in the popup.
	/// </summary>
	public void SetArtifacts (List<Artifact> newCollectedArtifacts)
	{
		collectedArtifacts	= newCollectedArtifacts;
	}

	public void SetBrokenArtifacts (List<Artifact> newBrokenArtifacts)
	{
		brokenArtifacts = newBrokenArtifacts;
	}

	/// <summary>
	/// Same upgrade-or-new split as SetBuildings, applied to units.
	/// </summary>
	public void SetUnits (Dictionary<MonsterKind, int> newMonsters)
	{
		foreach (var unit in newMonsters) {
			if (unit.Value > 1) {
				upgradedUnits.Add (unit.Key, unit.Value);
			}
			else {
				newUnits.Add (unit.Key, unit.Value);
			}
		}
	}

	public void SetSpells (Dictionary<SpellKind, int> spells)
	{
		foreach (var spell in spells) {
			if (spell.Value > 1) {
				upgradedSpells.Add (spell.Key, spell.Value);
			} else {
				newSpells.Add (spell.Key, spell.Value);
			}
		}
	}
		
}
