/*
 * Keeps one profile's campaign progress and turns it into save text and back. The hero, unit,
 * spell, building, skill and artifact data lives in one SessionProgress per campaign group, which
 * the Progress getter picks by CurrentCampaignGroup and creates on first read; gold, stars,
 * endless levels and completed levels are kept per campaign or level name. Level wins go through
 * CompleteLevel and ApplyBattleResults, which share the gameInfo record, and both can raise the
 * hero's level through AddExperience. Saving goes ToSaveData, then JSON, then a hash, then a
 * versioned container, then PlayerPrefs and the IntegrationService. Loading runs ParseSave's
 * checks and then FromSaveData, with the static JsonHelper flags set around each JSON read or
 * write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using JsonFx.Json;
using UnityEngine;

// The saved progress of one profile: campaigns, levels and stars, gold, hero experience and skills,
// unit/spell/building levels and artifacts; its save text (hash checked, format versioned) lives in
// PlayerPrefs with a few backups and is sent to the server by the IntegrationService.
public class SessionPlayer
{
	/// <summary>
	/// Read lets SaveFileName fall back to the legacy key when the current key is missing; Write
	/// always gives the current key.
	/// </summary>
	public enum RWMode
	{
		Read,
		Write
	}

	/// <summary>
	/// Key of the main save in PlayerPrefs. Backups use this key with a suffix appended.
	/// </summary>
	private const string SaveKey = "progress";

	/// <summary>
	/// Read only when no save exists under SaveKey with the same suffix.
	/// </summary>
	private const string LegacySaveKey = "save";

	private const string DescriptionKey = "progressDescription";

	/// <summary>
	/// Holds the backup suffixes joined by '|', oldest first, because MakeBackup appends new ones
	/// at the end.
	/// </summary>
	private const string BackupListKey = "progressBackups";

	private const string BackupPrefix = "_backup_";

	/// <summary>
	/// MakeBackup deletes the oldest backups until at most this many remain.
	/// </summary>
	private const int MaxBackups = 5;

	/// <summary>
	/// Mandatory level-up skills are added first and count toward this number, so more mandatory
	/// skills than this give a longer list with no random picks.
	/// </summary>
	private const int SkillsOfferedPerLevel = 3;

	public string Name = string.Empty;

	public Race Race = Race.None;

	public MonsterKind HeroMonster = MonsterKind.None;

	public Campaign CurrentCampaign = Campaign.None;

	public CampaignGroup CurrentCampaignGroup = CampaignGroup.None;

	public DifficultyLevel DifficultyLevel = DifficultyLevel.Normal;

	/// <summary>
	/// Gold per campaign. ConsumeGold refuses to go below zero, and ApplyBattleResults clamps the
	/// result at zero, but AddValue itself does no clamping.
	/// </summary>
	public Dictionary<Campaign, pint> Gold = new Dictionary<Campaign, pint>();

	/// <summary>
	/// Stars bought with money, added to the earned stars whenever a level's star requirement is
	/// checked.
	/// </summary>
	private Dictionary<Campaign, pint> BoughtStars = new Dictionary<Campaign, pint>();

	/// <summary>
	/// The next endless index to play per campaign. A missing entry reads as 0, and
	/// GetNextEndlessLevel raises that to 1.
	/// </summary>
	private Dictionary<Campaign, pint> EndlessLevel = new Dictionary<Campaign, pint>();

	/// <summary>
	/// Level name mapped to the best difficulty won. CompleteLevel only ever raises the stored
	/// value.
	/// </summary>
	public Dictionary<string, DifficultyLevel> CompletedLevels = new Dictionary<string, DifficultyLevel>();

	// level scene -> level name
	public Dictionary<string, string> UnlockedLevels = new Dictionary<string, string>();

	/// <summary>
	/// One-time gold already paid per level name, subtracted by GetLeftWinGoldOnce. If a level's
	/// one-time reward is 100 at Easy and 150 at Hard, winning Easy and then Hard pays 100 and then
	/// 50.
	/// </summary>
	private Dictionary<string, pint> GoldOnceReceived = new Dictionary<string, pint>();

	/// <summary>
	/// Same bookkeeping as GoldOnceReceived, for the one-time experience.
	/// </summary>
	private Dictionary<string, pint> ExpOnceReceived = new Dictionary<string, pint>();

	/// <summary>
	/// One progress record per campaign group. GroupOf maps every campaign except None and the demo
	/// to the same group, so those campaigns share their hero, units and artifacts.
	/// </summary>
	public Dictionary<CampaignGroup, SessionProgress> SessionProgress = new Dictionary<CampaignGroup, SessionProgress>();

	private Dictionary<OfferEvent, List<OfferId>> ShownOffers = new Dictionary<OfferEvent, List<OfferId>>();

	/// <summary>
	/// Bonus gold received while no campaign profile is active. ApplyGoldBonus moves it into the
	/// current campaign once one is active.
	/// </summary>
	private pint PendingBonusGold = 0;

	/// <summary>
	/// Only accumulated here and written to the save.
	/// </summary>
	private pint RubiesSpent = 0;

	/// <summary>
	/// The current or last battle's record. CompleteLevel creates it when it is missing, while
	/// ApplyBattleResults does nothing without it.
	/// </summary>
	internal GameInfo gameInfo;

	internal PlayerClass player;

	/// <summary>
	/// When set, UpdateExpirience pushes experience, level thresholds, hero level and skill points
	/// to it.
	/// </summary>
	internal ExpProgressListener expListener;

	/// <summary>
	/// AutoUpgradeBuildings appends to this list; nothing in this class clears it.
	/// </summary>
	internal List<BuildingKind> autoUpgradedBuildingList = new List<BuildingKind>();

	// set by Session.SessionWin so the level's rewards are given once
	internal bool levelWon;

	/// <summary>
	/// Set by CompleteLevel when a campaign becomes completed. LoadUpgradeScreenOrNextLevel
	/// consumes it once to show the final comix instead of loading a scene.
	/// </summary>
	private bool finalComixPending;

	#region Progress of the current campaign group

	/// <summary>
	/// Creates and stores an empty record on first read, so callers never see null. Because of
	/// this, merely reading it adds an entry for the current group.
	/// </summary>
	private SessionProgress Progress
	{
		get
		{
			SessionProgress progress;
			if (!SessionProgress.TryGetValue(CurrentCampaignGroup, out progress))
			{
				progress = new SessionProgress();
				SessionProgress[CurrentCampaignGroup] = progress;
			}
			return progress;
		}
	}

	/// <summary>
	/// This and the following views read through Progress, so they switch data whenever
	/// CurrentCampaignGroup changes.
	/// </summary>
	public Dictionary<MonsterKind, pint> HeroLevel
	{
		get { return Progress.HeroLevel; }
	}

	public Dictionary<MonsterKind, pint> SkillPoints
	{
		get { return Progress.SkillPoints; }
	}

	public Dictionary<MonsterKind, pint> Experience
	{
		get { return Progress.Experience; }
	}

	public Dictionary<MonsterKind, pint> MonsterLevel
	{
		get { return Progress.MonsterLevel; }
	}

	public Dictionary<BuildingKind, pint> BuildingLevel
	{
		get { return Progress.BuildingLevel; }
	}

	public Dictionary<SpellKind, pint> HeroSpellLevel
	{
		get { return Progress.HeroSpellLevel; }
	}

	public Dictionary<int, Artifact> Artifacts
	{
		get { return Progress.Artifacts; }
	}

	/// <summary>
	/// The current hero's skill levels, created empty and stored on first access.
	/// </summary>
	public Dictionary<SkillKind, pint> CurrentHeroSkillLevel
	{
		get
		{
			Dictionary<SkillKind, pint> skills;
			if (!Progress.HeroSkillLevel.TryGetValue(HeroMonster, out skills))
			{
				skills = new Dictionary<SkillKind, pint>();
				Progress.HeroSkillLevel[HeroMonster] = skills;
			}
			return skills;
		}
	}

	/// <summary>
	/// Reads 0 for a hero with no entry; CheckHero raises it to at least 1.
	/// </summary>
	public int CurrentHeroLevel
	{
		get { return GetValue(HeroLevel, HeroMonster); }
	}

	public int CurrentSkillPoints
	{
		get { return GetValue(SkillPoints, HeroMonster); }
	}

	public int CurrentExperience
	{
		get { return GetValue(Experience, HeroMonster); }
	}

	public int CurrentGold
	{
		get { return GetValue(Gold, CurrentCampaign); }
	}

	/// <summary>
	/// Null when the current campaign has no configuration, for example Campaign.None.
	/// </summary>
	public CampaignConfig CurrentCampaignConfig
	{
		get
		{
			CampaignConfig config;
			CampaignSetup.Campaigns.TryGetValue(CurrentCampaign, out config);
			return config;
		}
	}

	/// <summary>
	/// A missing key reads as 0, so every counter starts from zero without being initialised.
	/// </summary>
	private static int GetValue<T>(Dictionary<T, pint> values, T key)
	{
		pint value;
		return values.TryGetValue(key, out value) ? value.GetValue() : 0;
	}

	/// <summary>
	/// Writes back the sum; a negative amount subtracts, and nothing clamps the result. For
	/// example, 10 plus -15 stores -5.
	/// </summary>
	private static void AddValue<T>(Dictionary<T, pint> values, T key, int amount)
	{
		values[key] = GetValue(values, key) + amount;
	}

	/// <summary>
	/// True only for a campaign that has a configuration in CampaignSetup.
	/// </summary>
	internal bool IsCampaignProfile()
	{
		return CurrentCampaign != Campaign.None && CampaignSetup.Campaigns.ContainsKey(CurrentCampaign);
	}

	#endregion

	#region Campaign setup

	/// <summary>
	/// Returns a new profile already set up for the campaign, with its initial progress merged and
	/// its first level unlocked.
	/// </summary>
	public static SessionPlayer CreateDefaultSave(Campaign campaign)
	{
		SessionPlayer player = new SessionPlayer();
		player.SetupForCampaign(campaign);
		return player;
	}

	/// <summary>
	/// None maps to None and DemoCampaign to Demo; every other campaign maps to SteamDefense.
	/// </summary>
	private static CampaignGroup GroupOf(Campaign campaign)
	{
		switch (campaign)
		{
			case Campaign.None:
				return CampaignGroup.None;
			case Campaign.DemoCampaign:
				return CampaignGroup.Demo;
			default:
				return CampaignGroup.SteamDefense;
		}
	}

	/// <summary>
	/// Makes the campaign current and prepares its group: it merges the campaign's initial progress
	/// when needed, ensures the hero's entries, starts the campaign's gold at 0 and unlocks level
	/// index 1.
	/// </summary>
	public void SetupForCampaign(Campaign campaign)
	{
		CurrentCampaign = campaign;
		CurrentCampaignGroup = GroupOf(campaign);
		// Must be read before the Progress getter below runs, because that getter inserts the
		// group and would make every group look existing.
		bool newProgress = !SessionProgress.ContainsKey(CurrentCampaignGroup);
		SessionProgress progress = Progress;
		CampaignConfig config = CurrentCampaignConfig;
		if (config == null)
		{
			// Without a configuration, the group entry created above stays, but no initial
			// progress, hero or first level is set.
			return;
		}
		InitialProgress initial = config.InitialHumanPlayer;
		if (initial != null)
		{
			bool newHero = !progress.HeroLevel.ContainsKey(initial.HeroMonster);
			// Initial progress is merged into a new group, or when the group has never had this
			// campaign's hero; otherwise existing progress is left as it is.
			if (newProgress || newHero)
			{
				Merge(initial);
			}
			Race = initial.Race;
			HeroMonster = initial.HeroMonster;
		}
		CheckHero();
		if (!Gold.ContainsKey(campaign))
		{
			Gold[campaign] = 0;
		}
		LevelConfig first = config.GetLevelByIndex(1);
		if (first != null)
		{
			UnlockLevel(first);
		}
	}

	/// <summary>
	/// Does nothing when the campaign is already current and its group exists. Otherwise it runs
	/// the full setup.
	/// </summary>
	public void ChangeCampaign(Campaign campaign)
	{
		if (campaign == CurrentCampaign && SessionProgress.ContainsKey(CurrentCampaignGroup))
		{
			return;
		}
		SetupForCampaign(campaign);
	}

	/// <summary>
	/// Clears the campaign's level records, gold, bought stars and endless level. In its group it
	/// drops the initial hero's data and every unit, spell and building of that hero's race, then
	/// merges the initial progress again. Because groups are shared, this also resets those race
	/// entries for the other campaigns of the same group.
	/// </summary>
	public void ResetCampaign(Campaign campaign)
	{
		CampaignConfig config;
		if (!CampaignSetup.Campaigns.TryGetValue(campaign, out config))
		{
			return;
		}
		foreach (LevelConfig level in config.Levels)
		{
			CompletedLevels.Remove(level.Name);
			UnlockedLevels.Remove(level.Scene);
			GoldOnceReceived.Remove(level.Name);
			ExpOnceReceived.Remove(level.Name);
		}
		Gold[campaign] = 0;
		BoughtStars.Remove(campaign);
		EndlessLevel.Remove(campaign);
		SessionProgress progress;
		if (config.InitialHumanPlayer != null && SessionProgress.TryGetValue(GroupOf(campaign), out progress))
		{
			Race race = config.InitialHumanPlayer.Race;
			MonsterKind hero = config.InitialHumanPlayer.HeroMonster;
			progress.HeroLevel.Remove(hero);
			progress.SkillPoints.Remove(hero);
			progress.Experience.Remove(hero);
			progress.HeroSkillLevel.Remove(hero);
			progress.EquippedArtifacts.Remove(hero);
			progress.SkillsForUpgrade.Remove(hero);
			foreach (MonsterKind monster in TiersSetup.GetMonsters(race))
			{
				progress.MonsterLevel.Remove(monster);
			}
			foreach (SpellKind spell in TiersSetup.GetSpells(race))
			{
				progress.HeroSpellLevel.Remove(spell);
			}
			foreach (BuildingRole role in Enum.GetValues(typeof(BuildingRole)))
			{
				if (role != BuildingRole.None)
				{
					progress.BuildingLevel.Remove(BuildingsSetup.GetBuildingKind(race, role));
				}
			}
			// Restores the starting levels right after the removals, so the race does not end with
			// nothing unlocked.
			Merge(config.InitialHumanPlayer, progress);
		}
		if (campaign == CurrentCampaign)
		{
			// Only the current campaign is set up again, which re-ensures the hero entries and the
			// first unlocked level.
			SetupForCampaign(campaign);
		}
	}

	/// <summary>
	/// Race and hero are taken from the initial progress only when they are not None. The values
	/// are merged into the current group, and then CheckHero fills in any entries still missing.
	/// </summary>
	public void Merge(InitialProgress initial)
	{
		if (initial.Race != Race.None)
		{
			Race = initial.Race;
		}
		if (initial.HeroMonster != MonsterKind.None)
		{
			HeroMonster = initial.HeroMonster;
		}
		Merge(initial, Progress);
		CheckHero();
	}

	/// <summary>
	/// Merging never lowers a value. Artifacts are added only for serials the group does not
	/// already have, so an existing artifact with the same serial is kept.
	/// </summary>
	private static void Merge(InitialProgress initial, SessionProgress progress)
	{
		SessionProgress from = initial.SessionProgress;
		if (from == null)
		{
			return;
		}
		MergeMax(from.HeroLevel, progress.HeroLevel);
		MergeMax(from.SkillPoints, progress.SkillPoints);
		MergeMax(from.Experience, progress.Experience);
		MergeMax(from.MonsterLevel, progress.MonsterLevel);
		MergeMax(from.BuildingLevel, progress.BuildingLevel);
		MergeMax(from.HeroSpellLevel, progress.HeroSpellLevel);
		foreach (var hero in from.HeroSkillLevel)
		{
			Dictionary<SkillKind, pint> skills;
			if (!progress.HeroSkillLevel.TryGetValue(hero.Key, out skills))
			{
				skills = new Dictionary<SkillKind, pint>();
				progress.HeroSkillLevel[hero.Key] = skills;
			}
			MergeMax(hero.Value, skills);
		}
		foreach (var artifact in from.Artifacts)
		{
			if (!progress.Artifacts.ContainsKey(artifact.Key))
			{
				progress.Artifacts[artifact.Key] = artifact.Value;
			}
		}
	}

	/// <summary>
	/// Keeps the larger value per key. If the target has 3 and the source has 2, 3 stays; a source
	/// value of 5 replaces it; a key missing from the target is copied.
	/// </summary>
	private static void MergeMax<T>(Dictionary<T, pint> from, Dictionary<T, pint> to)
	{
		foreach (var pair in from)
		{
			pint current;
			if (!to.TryGetValue(pair.Key, out current) || current < pair.Value)
			{
				to[pair.Key] = pair.Value;
			}
		}
	}

	/// <summary>
	/// Ensures the current hero has a level of at least 1 and skill point and experience entries.
	/// In a campaign profile it also gives every campaign skill the hero lacks the initial skill
	/// level, leaving existing skills as they are.
	/// </summary>
	public void CheckHero()
	{
		if (HeroMonster == MonsterKind.None)
		{
			return;
		}
		if (!HeroLevel.ContainsKey(HeroMonster) || HeroLevel[HeroMonster] < 1)
		{
			HeroLevel[HeroMonster] = 1;
		}
		if (!SkillPoints.ContainsKey(HeroMonster))
		{
			SkillPoints[HeroMonster] = 0;
		}
		if (!Experience.ContainsKey(HeroMonster))
		{
			Experience[HeroMonster] = 0;
		}
		Dictionary<SkillKind, pint> skills = CurrentHeroSkillLevel;
		if (IsCampaignProfile())
		{
			foreach (var skill in SkillsSetup.GetSkillsForCampaign(CurrentCampaign))
			{
				if (!skills.ContainsKey(skill.Key))
				{
					skills[skill.Key] = ExpSetup.InitialSkillLevel;
				}
			}
		}
	}

	/// <summary>
	/// Also switches the hero to the one that HeroOf finds for the race. When no campaign uses that
	/// race, the current hero is kept.
	/// </summary>
	public void SetRace(Race race)
	{
		Race = race;
		MonsterKind hero = HeroOf(race);
		if (hero != MonsterKind.None)
		{
			HeroMonster = hero;
		}
		CheckHero();
	}

	/// <summary>
	/// Gives level 1 to every monster, spell and building of the race that is still locked. Higher
	/// levels already reached are kept.
	/// </summary>
	public void SetSkirmishOrMultiplayerRace(Race race)
	{
		SetRace(race);
		foreach (MonsterKind monster in TiersSetup.GetMonsters(race))
		{
			if (!IsUnlocked(monster))
			{
				MonsterLevel[monster] = 1;
			}
		}
		foreach (SpellKind spell in TiersSetup.GetSpells(race))
		{
			if (!IsUnlocked(spell))
			{
				HeroSpellLevel[spell] = 1;
			}
		}
		foreach (BuildingRole role in Enum.GetValues(typeof(BuildingRole)))
		{
			if (role == BuildingRole.None)
			{
				continue;
			}
			BuildingKind building = BuildingsSetup.GetBuildingKind(race, role);
			if (!IsUnlocked(building))
			{
				BuildingLevel[building] = 1;
			}
		}
	}

	/// <summary>
	/// Returns the hero of the first campaign, in dictionary order, whose initial player has this
	/// race, or None when there is no such campaign.
	/// </summary>
	private static MonsterKind HeroOf(Race race)
	{
		foreach (CampaignConfig config in CampaignSetup.Campaigns.Values)
		{
			if (config.InitialHumanPlayer != null && config.InitialHumanPlayer.Race == race)
			{
				return config.InitialHumanPlayer.HeroMonster;
			}
		}
		return MonsterKind.None;
	}

	/// <summary>
	/// Checks in order: a pending final comix, then the world map once any level of the campaign is
	/// completed, and only for a fresh campaign the first open level.
	/// </summary>
	public void LoadUpgradeScreenOrNextLevel()
	{
		Session.sessionPlayer = this;
		Session.GameType = GameType.Campaign;
		if (finalComixPending)
		{
			finalComixPending = false;
			Session.ShowFinalComix();
			return;
		}
		if (CanShowUpgradeScreen())
		{
			Session.LoadScene("UpgradeScreen");
			return;
		}
		// DetectNextUnlockedLevel also unlocks the level it returns.
		LevelConfig next = DetectNextUnlockedLevel();
		bool livesOk = !Session.IntegrationServiceExists() || Session.IntegrationService.IsLivesOk();
		// A campaign whose terms are not met starts no level but the map, whose level buttons ask them (GuiBase.ShowDifficultySelector).
		if (next == null || !livesOk || !IsStarsEnoughtForLevel(next.Name, CurrentCampaign) || !IsCampaignAvailable(CurrentCampaign))
		{
			Session.LoadScene("UpgradeScreen");
			return;
		}
		Session.CurrentLevel = next;
		// A level's default difficulty, when it has one, replaces the profile's chosen difficulty
		// before the level loads.
		if (next.DefaultDifficulty != DifficultyLevel.None)
		{
			DifficultyLevel = next.DefaultDifficulty;
		}
		Session.LoadCurrentGameLevelOrComix();
	}

	// The upgrade screen (world map) makes sense once a level of the campaign is done.
	public bool CanShowUpgradeScreen()
	{
		// Without a campaign configuration, false.
		CampaignConfig config = CurrentCampaignConfig;
		if (config == null)
		{
			return false;
		}
		foreach (LevelConfig level in config.Levels)
		{
			if (IsLevelCompleted(level.Name))
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Campaigns, levels, stars

	/// <summary>
	/// A coming-soon campaign or one without a configuration is never available. A campaign
	/// unlocked by default is always available. Any other campaign needs the integration service.
	/// </summary>
	public bool IsCampaignAvailable(Campaign campaign)
	{
		CampaignConfig config;
		if (!CampaignSetup.Campaigns.TryGetValue(campaign, out config) || config.ComingSoon)
		{
			return false;
		}
		if (config.IsUnlockedByDefault())
		{
			return true;
		}
		if (!Session.IntegrationServiceExists())
		{
			return false;
		}
		// CampaignUnlockPopup: a VIP account, enough friends in the game or enough rubies owned
		IntegrationService service = Session.IntegrationService;
		// A NeededFriends or NeededRuby value of 0 switches that route off, so such a campaign
		// opens only through a premium account or the other route.
		return service.IsPremiumAccount()
			|| (config.NeededFriends > 0 && service.GetFriends().Count >= config.NeededFriends)
			|| (config.NeededRuby > 0 && service.Get(WealthType.RUBIES) >= config.NeededRuby);
	}

	// A released campaign can be chosen; Session.StartSingleplayerWithCampaign asks IsCampaignAvailable's terms
	// (CampaignUnlockPopup) of one that is not available.
	public bool IsCampaignUnlocked(Campaign campaign)
	{
		CampaignConfig config;
		return CampaignSetup.Campaigns.TryGetValue(campaign, out config) && !config.ComingSoon;
	}

	/// <summary>
	/// Endless levels are ignored. A campaign with no regular level counts as not completed,
	/// because of the 'any' flag.
	/// </summary>
	public bool IsCampaignCompleted(Campaign campaign)
	{
		CampaignConfig config;
		if (!CampaignSetup.Campaigns.TryGetValue(campaign, out config))
		{
			return false;
		}
		bool any = false;
		foreach (LevelConfig level in config.Levels)
		{
			if (level.EndlessIndex > 0)
			{
				continue;
			}
			any = true;
			if (!IsLevelCompleted(level.Name))
			{
				return false;
			}
		}
		return any;
	}

	public bool AllLevelsCompleted()
	{
		return IsCampaignCompleted(CurrentCampaign);
	}

	/// <summary>
	/// Needs the campaign's endless mode enabled and all of its regular levels completed.
	/// </summary>
	public bool IsEndlessUnlocked()
	{
		CampaignConfig config = CurrentCampaignConfig;
		return config != null && config.IsEndlessEnabled() && AllLevelsCompleted();
	}

	public int GetNextEndlessLevel()
	{
		return Math.Max(1, GetValue(EndlessLevel, CurrentCampaign));
	}

	// Endless levels get stronger enemies: one level more for each endless level passed.
	public int GetMonsterAddLevel()
	{
		// Endless index 1 adds nothing; index 3 adds 2 levels to the enemies.
		if (Session.CurrentLevel != null && Session.CurrentLevel.EndlessIndex > 0)
		{
			return Session.CurrentLevel.EndlessIndex - 1;
		}
		return 0;
	}

	/// <summary>
	/// An entry stored with DifficultyLevel.None counts as not completed.
	/// </summary>
	public bool IsLevelCompleted(string levelName)
	{
		DifficultyLevel difficulty;
		return CompletedLevels.TryGetValue(levelName, out difficulty) && difficulty != DifficultyLevel.None;
	}

	/// <summary>
	/// Relies on the DifficultyLevel enum order: a level won at a higher difficulty also counts as
	/// completed at every lower one.
	/// </summary>
	public bool IsLevelCompletedAt(string levelName, DifficultyLevel difficultyLevel)
	{
		DifficultyLevel difficulty;
		return CompletedLevels.TryGetValue(levelName, out difficulty) && difficulty != DifficultyLevel.None && difficulty >= difficultyLevel;
	}

	/// <summary>
	/// UnlockedLevels is keyed by scene, so the name is looked up among the values, which is a
	/// linear scan.
	/// </summary>
	public bool IsLevelUnlocked(string levelName)
	{
		return UnlockedLevels.ContainsValue(levelName);
	}

	/// <summary>
	/// Stores one entry per scene, so a second level with the same scene replaces the first one's
	/// name.
	/// </summary>
	public void UnlockLevel(LevelConfig level)
	{
		UnlockedLevels[level.Scene] = level.Name;
	}

	/// <summary>
	/// The highest Index among regular levels that are unlocked or completed, and at least 1 even
	/// when there is no configuration.
	/// </summary>
	public int GetMaxUnlockedLevel()
	{
		int max = 1;
		CampaignConfig config = CurrentCampaignConfig;
		if (config == null)
		{
			return max;
		}
		foreach (LevelConfig level in config.Levels)
		{
			if (level.EndlessIndex == 0 && (IsLevelUnlocked(level.Name) || IsLevelCompleted(level.Name)))
			{
				max = Math.Max(max, level.Index);
			}
		}
		return max;
	}

	// The first level of the campaign not completed yet; null when all are done.
	public LevelConfig DetectNextUnlockedLevel()
	{
		// Without a campaign configuration there is no next level.
		CampaignConfig config = CurrentCampaignConfig;
		if (config == null)
		{
			return null;
		}
		LevelConfig next = null;
		foreach (LevelConfig level in config.Levels)
		{
			// Endless and completed levels are skipped; of the rest, the one with the smallest
			// Index wins, whatever order config.Levels has.
			if (level.EndlessIndex > 0 || IsLevelCompleted(level.Name))
			{
				continue;
			}
			if (next == null || level.Index < next.Index)
			{
				next = level;
			}
		}
		if (next != null)
		{
			UnlockLevel(next);
		}
		return next;
	}

	/// <summary>
	/// Counts every regular level at the star value of Insane, the maximum a level can give toward
	/// the campaign total.
	/// </summary>
	public int GetTotalStars(Campaign campaign)
	{
		CampaignConfig config;
		if (!CampaignSetup.Campaigns.TryGetValue(campaign, out config))
		{
			return 0;
		}
		int total = 0;
		foreach (LevelConfig level in config.Levels)
		{
			if (level.EndlessIndex == 0)
			{
				total += Session.ToStars(DifficultyLevel.Insane);
			}
		}
		return total;
	}

	private int GetTotalStarsEarned(Campaign campaign)
	{
		CampaignConfig config;
		if (!CampaignSetup.Campaigns.TryGetValue(campaign, out config))
		{
			return 0;
		}
		int total = 0;
		foreach (LevelConfig level in config.Levels)
		{
			DifficultyLevel difficulty;
			// Each regular level contributes the stars of its best stored difficulty; endless
			// levels are left out.
			if (level.EndlessIndex == 0 && CompletedLevels.TryGetValue(level.Name, out difficulty))
			{
				total += Session.ToStars(difficulty);
			}
		}
		return total;
	}

	public int GetTotalStarsEarnedAndBought(Campaign campaign)
	{
		return GetTotalStarsEarned(campaign) + GetValue(BoughtStars, campaign);
	}

	/// <summary>
	/// False when the campaign or the level name is unknown. Otherwise the earned and bought stars
	/// are compared with the config's needed stars for the level's Index.
	/// </summary>
	public bool IsStarsEnoughtForLevel(string levelName, Campaign campaign)
	{
		CampaignConfig config;
		if (!CampaignSetup.Campaigns.TryGetValue(campaign, out config))
		{
			return false;
		}
		foreach (LevelConfig level in config.Levels)
		{
			if (level.Name == levelName)
			{
				return GetTotalStarsEarnedAndBought(campaign) >= config.GetNeededStartForLevel(level.Index);
			}
		}
		return false;
	}

	/// <summary>
	/// Bought stars go to the current campaign only.
	/// </summary>
	public void BuyStars(int count)
	{
		AddValue(BoughtStars, CurrentCampaign, count);
		NotifyGoldAndRubies();
	}

	// Records the win of a level at the current difficulty: stars, the one-time and every-win gold,
	// the one-time experience, the next level unlocked.
	public void CompleteLevel(LevelConfig level)
	{
		// A missing battle record is created here so the reward fields below have somewhere to go.
		if (gameInfo == null)
		{
			gameInfo = new GameInfo();
		}
		// Taken before the level is recorded, so the final comix is flagged only when this very
		// win completes the campaign.
		bool campaignWasCompleted = IsCampaignCompleted(level.Campaign);
		// A profile with no difficulty set is treated as Easy.
		DifficultyLevel difficulty = DifficultyLevel == DifficultyLevel.None ? DifficultyLevel.Easy : DifficultyLevel;
		DifficultyLevel old;
		if (!CompletedLevels.TryGetValue(level.Name, out old))
		{
			old = DifficultyLevel.None;
		}
		gameInfo.RewardStarsOld = Session.ToStars(old);
		// Only the stars above the previous best count. If ToStars gives 1 for the old result and
		// 3 for the new one, RewardStars is 2; winning below the old best gives 0.
		gameInfo.RewardStars = Math.Max(0, Session.ToStars(difficulty) - Session.ToStars(old));
		// Never lowers a stored difficulty, so replaying at an easier setting keeps the better
		// record.
		if (difficulty > old)
		{
			CompletedLevels[level.Name] = difficulty;
		}

		// The one-time amounts are whatever remains of this difficulty's reward after earlier
		// wins, and they are recorded as received below so they are never paid twice.
		int goldOnce = GetLeftWinGoldOnce(difficulty, level);
		int expOnce = GetLeftWinExpOnce(difficulty, level);
		int goldEveryWin = GetWinGoldEveryWin(difficulty, level);
		AddValue(GoldOnceReceived, level.Name, goldOnce);
		AddValue(ExpOnceReceived, level.Name, expOnce);
		gameInfo.lastWinGoldOnce = goldOnce;
		gameInfo.lastWinExpOnce = expOnce;
		gameInfo.lastWinGoldEveryWin = goldEveryWin;
		// Gold goes to the level's own campaign, which may differ from CurrentCampaign.
		AddValue(Gold, level.Campaign, goldOnce + goldEveryWin);
		AddExperience(expOnce);

		UnlockLevel(level);
		CampaignConfig config;
		if (CampaignSetup.Campaigns.TryGetValue(level.Campaign, out config))
		{
			// The next level is the one at Index + 1. After the last level GetLevelByIndex returns
			// null and nothing more is unlocked.
			LevelConfig next = config.GetLevelByIndex(level.Index + 1);
			if (next != null)
			{
				UnlockLevel(next);
			}
		}
		if (level.EndlessIndex > 0)
		{
			// Stores the index after the one just won, never lowering it. Winning endless index 2
			// stores at least 3.
			EndlessLevel[level.Campaign] = Math.Max(GetValue(EndlessLevel, level.Campaign), level.EndlessIndex + 1);
		}
		if (!campaignWasCompleted && IsCampaignCompleted(level.Campaign))
		{
			finalComixPending = true;
		}
	}

	public int GetWinGoldEveryWin(DifficultyLevel difficultyLevel, LevelConfig level)
	{
		// Paid on every win, unlike the one-time rewards.
		return GetReward(GoldSetup.GoldRewardForMissionEveryWin, difficultyLevel, level);
	}

	public int GetLeftWinGoldOnce(DifficultyLevel difficultyLevel, LevelConfig level)
	{
		// Clamped at 0, so a level whose one-time gold was fully paid at a higher difficulty gives
		// nothing at a lower one.
		return Math.Max(0, GetReward(GoldSetup.GoldRewardForMissionOnce, difficultyLevel, level) - GetValue(GoldOnceReceived, level.Name));
	}

	public int GetLeftWinExpOnce(DifficultyLevel difficultyLevel, LevelConfig level)
	{
		return Math.Max(0, GetReward(ExpSetup.ExpRewardForMissionOnce, difficultyLevel, level) - GetValue(ExpOnceReceived, level.Name));
	}

	/// <summary>
	/// With no table or level, or no entry for the campaign under either its own name or its reward
	/// name, the reward is 0. Negative table values are also reduced to 0.
	/// </summary>
	private static int GetReward(Dictionary<Campaign, lfloat> rewards, DifficultyLevel difficultyLevel, LevelConfig level)
	{
		lfloat reward;
		if (rewards == null || level == null)
		{
			return 0;
		}
		if (!rewards.TryGetValue(level.Campaign, out reward) && !rewards.TryGetValue(RewardCampaignOf(level.Campaign), out reward))
		{
			return 0;
		}
		return Math.Max(0, reward.GetIntValue(level.Index, difficultyLevel));
	}

	// GoldSetup keys its campaign rewards by the older campaign names.
	private static Campaign RewardCampaignOf(Campaign campaign)
	{
		switch (campaign)
		{
			case Campaign.HumanCampaign:
				return Campaign.TraderCampaign1;
			case Campaign.NatureCampaign:
				return Campaign.TraderCampaign2;
			case Campaign.AliensCampaign:
				return Campaign.PlayerCampaign3;
			default:
				return campaign;
		}
	}

	#endregion

	#region Gold

	/// <summary>
	/// Does no check on the amount; ConsumeGold is the checked way to spend.
	/// </summary>
	public void AddGold(int amount)
	{
		AddValue(Gold, CurrentCampaign, amount);
		NotifyGoldAndRubies();
	}

	// Gold from a server bonus: into the current campaign, or kept until a campaign is chosen.
	public void AddBonusGold(int amount)
	{
		// Outside a campaign profile there is no campaign gold entry to credit, so the gold waits
		// in PendingBonusGold.
		if (IsCampaignProfile())
		{
			AddGold(amount);
		}
		else
		{
			PendingBonusGold = PendingBonusGold + amount;
		}
	}

	public void ApplyGoldBonus()
	{
		// The pending amount is set to zero before it is credited, so a second call adds nothing.
		if (PendingBonusGold > 0 && IsCampaignProfile())
		{
			int bonus = PendingBonusGold;
			PendingBonusGold = 0;
			AddGold(bonus);
		}
	}

	public bool EnoughGold(int amount)
	{
		// A negative amount is refused, which stops ConsumeGold from being used to add gold.
		return amount >= 0 && CurrentGold >= amount;
	}

	public bool ConsumeGold(int amount)
	{
		if (!EnoughGold(amount))
		{
			return false;
		}
		AddValue(Gold, CurrentCampaign, -amount);
		NotifyGoldAndRubies();
		return true;
	}

	/// <summary>
	/// The rubies themselves are spent through the integration service; here only the profile's
	/// total and the resource displays are updated.
	/// </summary>
	public void OnRubiesConsumed(int value)
	{
		RubiesSpent = RubiesSpent + value;
		NotifyGoldAndRubies();
	}

	public void NotifyGoldAndRubies()
	{
		GuiBase.UpdateResourceListeners();
	}

	// Pays an upgrade: with rubies when a ruby price is given, otherwise with gold.
	private bool Pay(int goldCost, int rubies, TransactionType transactionType)
	{
		// A positive ruby price takes only the rubies path and leaves gold untouched. Without the
		// integration service it fails.
		if (rubies > 0)
		{
			return Session.IntegrationServiceExists() && Session.IntegrationService.Consume(WealthType.RUBIES, rubies, transactionType);
		}
		return ConsumeGold(goldCost);
	}

	#endregion

	#region Units, spells, buildings

	/// <summary>
	/// A level above 0 means unlocked, so these dictionaries hold both unlock state and upgrade
	/// level.
	/// </summary>
	public bool IsUnlocked(MonsterKind monsterKind)
	{
		return GetValue(MonsterLevel, monsterKind) > 0;
	}

	public bool IsUnlocked(SpellKind spellKind)
	{
		return GetValue(HeroSpellLevel, spellKind) > 0;
	}

	public bool IsUnlocked(BuildingKind buildingKind)
	{
		return GetValue(BuildingLevel, buildingKind) > 0;
	}

	/// <summary>
	/// A locked monster returns 1, so unlocking is the same step as upgrading to level 1.
	/// </summary>
	public int GetNextUpgradeLevel(MonsterKind monsterKind)
	{
		return GetValue(MonsterLevel, monsterKind) + 1;
	}

	public int GetNextUpgradeLevel(SpellKind spellKind)
	{
		return GetValue(HeroSpellLevel, spellKind) + 1;
	}

	public int GetNextUpgradeLevel(BuildingKind buildingKind)
	{
		return GetValue(BuildingLevel, buildingKind) + 1;
	}

	public int GetBuildingUnlockedLevel(BuildingKind buildingKind)
	{
		return GetValue(BuildingLevel, buildingKind);
	}

	public int GetNextMonsterUpgradeCost(MonsterKind monsterKind, int level)
	{
		return MonstersSetup.GetMonsterUpgradeCost(monsterKind, level);
	}

	public int GetNextSpellUpgradeCost(SpellKind spellKind, int level = 0)
	{
		// A level of 0 or below asks for the cost of the next upgrade.
		if (level <= 0)
		{
			level = GetNextUpgradeLevel(spellKind);
		}
		return SpellsSetup.GetSpellConfig(spellKind).GetUpgradeCost(level);
	}

	public bool CanUnlockMonster(MonsterKind monsterKind)
	{
		// The monster must belong to the current race and still be locked.
		return !IsUnlocked(monsterKind) && new List<MonsterKind>(TiersSetup.GetMonsters(Race)).Contains(monsterKind);
	}

	public bool CanUnlockSpell(SpellKind spellKind)
	{
		return !IsUnlocked(spellKind) && new List<SpellKind>(TiersSetup.GetSpells(Race)).Contains(spellKind);
	}

	public bool CanUnlockBuilding(BuildingKind buildingKind)
	{
		// The building must be the current race's building for its own role and still be locked.
		return !IsUnlocked(buildingKind) && BuildingsSetup.GetBuildingKind(Race, BuildingsSetup.GetBuildingRole(buildingKind)) == buildingKind;
	}

	public bool UpgradeMonster(MonsterKind monsterKind, int rubies)
	{
		int level = GetNextUpgradeLevel(monsterKind);
		// Once endless mode is unlocked, upgrades may go past the configured max level.
		if (level > MonstersSetup.GetMaxLevel(monsterKind) && !IsEndlessUnlocked())
		{
			return false;
		}
		// The level is written only after payment succeeds, so a failed payment leaves everything
		// unchanged.
		if (!Pay(GetNextMonsterUpgradeCost(monsterKind, level), rubies, TransactionType.UpgradeUnit))
		{
			return false;
		}
		MonsterLevel[monsterKind] = level;
		return true;
	}

	public bool UpgradeSpell(SpellKind spellKind, int rubies = 0)
	{
		int level = GetNextUpgradeLevel(spellKind);
		if (level > SpellsSetup.GetMaxLevel(spellKind) && !IsEndlessUnlocked())
		{
			return false;
		}
		if (!Pay(GetNextSpellUpgradeCost(spellKind, level), rubies, TransactionType.UpgradeSpell))
		{
			return false;
		}
		HeroSpellLevel[spellKind] = level;
		return true;
	}

	public bool UpgradeBuilding(BuildingRole buildingRole, int rubies)
	{
		// Buildings are upgraded by role, resolved to the current race's building. Unlike units
		// and spells, there is no endless exception to the max level.
		BuildingKind buildingKind = BuildingsSetup.GetBuildingKind(Race, buildingRole);
		int level = GetNextUpgradeLevel(buildingKind);
		if (level > BuildingsSetup.GetMaxLevel(buildingKind))
		{
			return false;
		}
		int cost = BuildingsSetup.GetBuildingLevelConfig(buildingKind, level).ResearchUnlockCost;
		if (!Pay(cost, rubies, TransactionType.UpgradeBuilding))
		{
			return false;
		}
		BuildingLevel[buildingKind] = level;
		return true;
	}

	// Free unlocks (scenario rewards, initial progress): the level given unless it is already higher.
	public void UnlockMonsterRaw(MonsterKind monsterKind, int level = 1)
	{
		// Keeps the higher level: granting level 1 to a monster at level 3 leaves it at 3.
		MonsterLevel[monsterKind] = Math.Max(level, GetValue(MonsterLevel, monsterKind));
	}

	public void UnlockSpellRaw(SpellKind spellKind, int level = 1)
	{
		HeroSpellLevel[spellKind] = Math.Max(level, GetValue(HeroSpellLevel, spellKind));
	}

	public void UpgradeBuildingRaw(BuildingKind buildingKind, int level)
	{
		BuildingLevel[buildingKind] = Math.Max(level, GetValue(BuildingLevel, buildingKind));
	}

	// Buildings that cost nothing to research are given at the start of a level.
	public void AutoUpgradeBuildings(LevelConfig level)
	{
		// Skips buildings that are already unlocked or that have no levels. Of the rest, every one
		// whose level-1 research costs 0 or less is unlocked and listed in
		// autoUpgradedBuildingList.
		foreach (BuildingRole role in Enum.GetValues(typeof(BuildingRole)))
		{
			if (role == BuildingRole.None)
			{
				continue;
			}
			BuildingKind buildingKind = BuildingsSetup.GetBuildingKind(Race, role);
			if (IsUnlocked(buildingKind) || BuildingsSetup.GetMaxLevel(buildingKind) < 1)
			{
				continue;
			}
			if (BuildingsSetup.GetBuildingLevelConfig(buildingKind, 1).ResearchUnlockCost <= 0)
			{
				BuildingLevel[buildingKind] = 1;
				autoUpgradedBuildingList.Add(buildingKind);
			}
		}
	}

	#endregion

	#region Hero: experience and skills

	public int GetExpForNextLevel()
	{
		// Experience is cumulative and never reduced on level-up, so these thresholds are totals.
		// With a threshold of 100 for level 2, a hero with 120 experience is level 2 and 20 into
		// it.
		return ExpSetup.ExpForLevel.GetIntValue(CurrentHeroLevel + 1, DifficultyLevel.None);
	}

	public int GetExpForPrevLevel()
	{
		return ExpSetup.ExpForLevel.GetIntValue(CurrentHeroLevel, DifficultyLevel.None);
	}

	internal void AddExperience(int amount)
	{
		// Zero or negative experience, or no hero, leaves everything unchanged.
		if (amount <= 0 || HeroMonster == MonsterKind.None)
		{
			return;
		}
		CheckHero();
		AddValue(Experience, HeroMonster, amount);
		// One gain can pass several thresholds; each level reached adds one skill point and
		// reports the level-up. The loop stops at MaxHeroLevel, and experience beyond that still
		// accumulates.
		while (CurrentHeroLevel < ExpSetup.MaxHeroLevel && CurrentExperience >= GetExpForNextLevel())
		{
			SetCurrentHeroLevel(CurrentHeroLevel + 1);
			AddValue(SkillPoints, HeroMonster, 1);
			if (Session.IntegrationServiceExists())
			{
				Session.IntegrationService.OnLevelUp(CurrentHeroLevel);
			}
		}
		UpdateExpirience();
	}

	// The battle's results for the profile: the gold found minus the gold spent in the level, and the
	// experience for kills (up to the mission's limit) with the Wisdom bonuses of the hero and the artifacts.
	internal void ApplyBattleResults(LevelConfig level)
	{
		// Without a battle record there is nothing to apply.
		if (gameInfo == null)
		{
			return;
		}
		// Net gold of the battle. If spending exceeds the current gold plus what was collected,
		// the balance is clamped to 0.
		AddValue(Gold, CurrentCampaign, gameInfo.CollectedGold - gameInfo.SpentGold);
		if (CurrentGold < 0)
		{
			Gold[CurrentCampaign] = 0;
		}

		int kills = 0;
		foreach (var pair in gameInfo.monstersKilled)
		{
			lfloat reward;
			if (ExpSetup.RewardForKillMonster.TryGetValue(pair.Key, out reward))
			{
				int monsterLevel;
				// A kind missing from the level table leaves the level at 0, which Math.Max raises
				// to 1 for the reward lookup.
				gameInfo.MonsterLevelKilled.TryGetValue(pair.Key, out monsterLevel);
				kills += pair.Value * Math.Max(0, reward.GetIntValue(Math.Max(1, monsterLevel)));
			}
		}
		foreach (var pair in gameInfo.buildingsKilled)
		{
			lfloat reward;
			if (ExpSetup.RewardForKillBuilding.TryGetValue(pair.Key, out reward))
			{
				int buildingLevel;
				gameInfo.BuildingsLevelKilled.TryGetValue(pair.Key, out buildingLevel);
				kills += pair.Value * Math.Max(0, reward.GetIntValue(Math.Max(1, buildingLevel)));
			}
		}
		lfloat limit;
		// The mission's limit caps the base kill experience before any bonus, so the Wisdom
		// bonuses can still take the total above the limit.
		if (level != null && ExpSetup.ExpDropLimitPerMission.TryGetValue(level.Campaign, out limit))
		{
			kills = Math.Min(kills, Math.Max(0, limit.GetIntValue(level.Index, DifficultyLevel)));
		}
		gameInfo.ExpForKillsWithoutBonusses = kills;
		// Wisdom is a percentage: 200 kill experience with a Wisdom value of 10 adds 20.
		gameInfo.AddExpByHeroSkill = Mathf.RoundToInt(kills * GetHeroSkillValue(SkillKind.Wisdom) / 100f);
		gameInfo.AddExpByArtifact = Mathf.RoundToInt(kills * GetSkillModifierFromArtifacts(SkillKind.Wisdom) / 100f);
		int battleExp = kills + gameInfo.AddExpByHeroSkill + gameInfo.AddExpByArtifact;
		// Includes lastWinExpOnce, which CompleteLevel sets on the same record; that one-time
		// experience was already given there, so it is only reported here, not added again.
		gameInfo.TotalAddedExp = battleExp + gameInfo.lastWinExpOnce;
		AddExperience(battleExp);

		// The equipped artifacts wear by the time played over their life time; a broken one stops counting as worn.
		float played = The.gameLogic != null ? The.gameLogic.GetGameDuration() : 0f;
		// Broken artifacts are left out, so a broken one takes no further wear. Example: 300
		// seconds played against a 3000-second life time takes 0.1 off the durability.
		foreach (Artifact artifact in GetEquippedArtifacts(false))
		{
			artifact.Durability = Mathf.Max(0f, artifact.Durability - played / artifact.Config.DurabilityLifeTime);
			if (artifact.Durability <= 0.0001f)
			{
				gameInfo.BrokenArtifacts.Add(artifact);
			}
		}
		NotifyGoldAndRubies();
	}

	public void UpdateExpirience()
	{
		if (expListener != null)
		{
			expListener.UpdateData(CurrentExperience, GetExpForPrevLevel(), GetExpForNextLevel(), CurrentHeroLevel, CurrentSkillPoints);
		}
	}

	/// <summary>
	/// Sets the level directly, with no skill points and no check against the experience.
	/// </summary>
	public void SetCurrentHeroLevel(int level)
	{
		HeroLevel[HeroMonster] = level;
	}

	public void SetCurrentHeroSkillLevel(SkillKind skillKind, int level)
	{
		CurrentHeroSkillLevel[skillKind] = level;
	}

	public MonsterLevelConfig GetHeroConfigRaw()
	{
		return MonstersSetup.GetMonsterLevelConfig(HeroMonster, Math.Max(1, CurrentHeroLevel));
	}

	private float GetSkillValueAt(SkillKind skillKind, int level)
	{
		// A skill with no configuration or no value table counts as 0.
		SkillConfig config = SkillsSetup.GetSkillConfig(CurrentCampaign, skillKind);
		if (config == null || config.InitialVal == null)
		{
			return 0f;
		}
		return config.InitialVal.GetValue(level);
	}

	private float GetHeroSkillValue(SkillKind skillKind)
	{
		return GetSkillValueAt(skillKind, GetValue(CurrentHeroSkillLevel, skillKind));
	}

	public float GetSkillValue(SkillKind skillKind)
	{
		return GetHeroSkillValue(skillKind) + GetSkillModifierFromArtifacts(skillKind);
	}

	public string GetSkillValueFromHeroVisual(SkillKind skillKind)
	{
		return GetHeroSkillValue(skillKind).ToString("0.##", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Percentage gain of the next skill level over the current one. From 10 to 12 gives 20. When
	/// the current value is about 0, the next value is shown times 100, so 0.05 gives 5.
	/// </summary>
	public int GetSkillVisualUpgradePercent(SkillKind skillKind)
	{
		int level = GetValue(CurrentHeroSkillLevel, skillKind);
		float current = GetSkillValueAt(skillKind, level);
		float next = GetSkillValueAt(skillKind, level + 1);
		if (Mathf.Abs(current) < 0.0001f)
		{
			return Mathf.RoundToInt(next * 100f);
		}
		return Mathf.RoundToInt((next - current) / Mathf.Abs(current) * 100f);
	}

	public float GetDropMultiplier()
	{
		// Luck is a percentage: a Luck value of 25 gives a multiplier of 1.25.
		return 1f + GetSkillValue(SkillKind.Luck) / 100f;
	}

	public void UpgradeSkill(SkillKind skillKind)
	{
		// Nothing happens without a skill point or when the skill has no configuration or is at
		// its max level.
		if (CurrentSkillPoints <= 0)
		{
			return;
		}
		SkillConfig config = SkillsSetup.GetSkillConfig(CurrentCampaign, skillKind);
		int level = GetValue(CurrentHeroSkillLevel, skillKind);
		if (config == null || level >= config.MaxLevel)
		{
			return;
		}
		CurrentHeroSkillLevel[skillKind] = level + 1;
		AddValue(SkillPoints, HeroMonster, -1);
		// Clears the stored offer, so the next GetSkillsForUpgrade call draws a new one.
		Progress.SkillsForUpgrade.Remove(HeroMonster);
		UpdateExpirience();
	}

	// The skills offered at the hero's level-up: kept in the save until one is taken.
	public IEnumerable<SkillKind> GetSkillsForUpgrade()
	{
		// The offer is stored as ints so the save can hold it, and it is reused until a skill is
		// taken. Reopening the screen therefore cannot reroll the random picks.
		int[] offered;
		if (!Progress.SkillsForUpgrade.TryGetValue(HeroMonster, out offered))
		{
			List<SkillKind> candidates = new List<SkillKind>();
			List<SkillKind> chosen = new List<SkillKind>();
			foreach (var skill in SkillsSetup.GetSkillsForCampaign(CurrentCampaign))
			{
				SkillConfig config = SkillsSetup.GetSkillConfig(CurrentCampaign, skill.Key);
				// Skills already at their max level are never offered.
				if (config == null || GetValue(CurrentHeroSkillLevel, skill.Key) >= config.MaxLevel)
				{
					continue;
				}
				if (ExpSetup.MandatorySkillsForLevelup.ContainsKey(skill.Key))
				{
					chosen.Add(skill.Key);
				}
				else
				{
					candidates.Add(skill.Key);
				}
			}
			while (chosen.Count < SkillsOfferedPerLevel && candidates.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, candidates.Count);
				chosen.Add(candidates[index]);
				candidates.RemoveAt(index);
			}
			offered = new int[chosen.Count];
			for (int i = 0; i < chosen.Count; i++)
			{
				offered[i] = (int)chosen[i];
			}
			Progress.SkillsForUpgrade[HeroMonster] = offered;
		}
		List<SkillKind> result = new List<SkillKind>();
		foreach (int skill in offered)
		{
			result.Add((SkillKind)skill);
		}
		return result;
	}

	#endregion

	#region Artifacts

	public Artifact CreateArtifact(ArtifactKind artifactKind, int level, DateTime? expireDate = null)
	{
		// Serial is one more than the highest key in the current group, and at least 1. The
		// artifact is not stored; CollectArtifact or CollectArtifactRaw does that.
		int serial = 1;
		foreach (int key in Artifacts.Keys)
		{
			serial = Math.Max(serial, key + 1);
		}
		Artifact artifact = new Artifact(artifactKind, level, serial);
		artifact.Durability = 1f;
		ArtifactsConfig config;
		// A given expiry date is kept. Otherwise the config's ExpireSeconds, when set, counts from
		// the local time now.
		if (expireDate == null && ArtifactsSetup.Artifacts.TryGetValue(artifactKind, out config) && config.ExpireSeconds != null)
		{
			expireDate = DateTime.Now.AddSeconds(config.ExpireSeconds.Value);
		}
		artifact.expireDate = expireDate;
		return artifact;
	}

	public void CollectArtifactRaw(Artifact artifact)
	{
		// Stored by serial, so an artifact with the same serial replaces the older one.
		Artifacts[artifact.Serial] = artifact;
	}

	public void CollectArtifact(Artifact artifact)
	{
		CollectArtifactRaw(artifact);
		// Listed as loot only while a level is running.
		if (gameInfo != null && The.gameLogic != null && !The.gameLogic.GameEnded)
		{
			gameInfo.CollectedArtifacts.Add(artifact);
		}
		ArtifactsConfig config;
		if (ArtifactsSetup.Artifacts.TryGetValue(artifact.ArtifactKind, out config) && config.OnCollectCallback != null)
		{
			config.OnCollectCallback(artifact);
		}
	}

	public bool HasArtifact(ArtifactKind artifactKind)
	{
		foreach (Artifact artifact in Artifacts.Values)
		{
			// Artifacts with a negative serial or ones that have expired do not count.
			if (artifact.ArtifactKind == artifactKind && artifact.Serial >= 0 && !(artifact.CanExpire() && artifact.IsExpired()))
			{
				return true;
			}
		}
		return false;
	}

	private Dictionary<ArtifactSlot, int[]> EquippedSlots
	{
		// Equipped serials per slot, kept per hero in the current group and created empty on first
		// use.
		get
		{
			Dictionary<ArtifactSlot, int[]> slots;
			if (!Progress.EquippedArtifacts.TryGetValue(HeroMonster, out slots))
			{
				slots = new Dictionary<ArtifactSlot, int[]>();
				Progress.EquippedArtifacts[HeroMonster] = slots;
			}
			return slots;
		}
	}

	public bool IsEquipped(Artifact artifact)
	{
		foreach (int[] serials in EquippedSlots.Values)
		{
			if (Array.IndexOf(serials, artifact.Serial) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsArtifactsFitsRace(Artifact artifact)
	{
		Race race = artifact.Config.Race;
		return race == Race.Neutral || race == Race.None || race == Race;
	}

	public bool EquipArtifact(Artifact artifact)
	{
		// Refused when the artifact's own check fails or its config race is neither neutral, None
		// nor the current race.
		if (!artifact.CanBeEquipped(this) || !IsArtifactsFitsRace(artifact))
		{
			return false;
		}
		ArtifactSlot slot = artifact.GetSlot();
		// Replaces the whole slot with this one serial. A previously equipped artifact stays in
		// Artifacts but is no longer worn.
		EquippedSlots[slot] = new int[] { artifact.Serial };
		return true;
	}

	public void UnequipArtifact(Artifact artifact)
	{
		// The slots are collected first because assigning to a Dictionary while enumerating it
		// would invalidate the enumerator.
		List<ArtifactSlot> emptied = new List<ArtifactSlot>();
		foreach (var slot in EquippedSlots)
		{
			if (Array.IndexOf(slot.Value, artifact.Serial) >= 0)
			{
				emptied.Add(slot.Key);
			}
		}
		foreach (ArtifactSlot slot in emptied)
		{
			// Every occurrence of the serial is removed from the slot, leaving an empty array when
			// it was the only one.
			List<int> rest = new List<int>(EquippedSlots[slot]);
			rest.Remove(artifact.Serial);
			EquippedSlots[slot] = rest.ToArray();
		}
	}

	public List<Artifact> GetEquippedArtifacts(bool includeBroken)
	{
		List<Artifact> result = new List<Artifact>();
		// Serials with no artifact in Artifacts are skipped. Without includeBroken, artifacts with
		// durability of about 0 or that have expired are skipped too.
		foreach (int[] serials in EquippedSlots.Values)
		{
			foreach (int serial in serials)
			{
				Artifact artifact;
				if (!Artifacts.TryGetValue(serial, out artifact))
				{
					continue;
				}
				if (!includeBroken && (artifact.Durability <= 0.0001f || (artifact.CanExpire() && artifact.IsExpired())))
				{
					continue;
				}
				result.Add(artifact);
			}
		}
		return result;
	}

	public float GetSkillModifierFromArtifacts(SkillKind skillKind)
	{
		float result = 0f;
		// Sums each worn artifact's AddSkills value for the skill at that artifact's level;
		// artifacts without the skill add nothing.
		foreach (Artifact artifact in GetEquippedArtifacts(false))
		{
			ArtifactsConfig config = artifact.Config;
			lfloat value;
			if (config.AddSkills != null && config.AddSkills.TryGetValue(skillKind, out value))
			{
				result += value.GetValue(artifact.Level);
			}
		}
		return result;
	}

	public void DestroyArtifact(Artifact artifact)
	{
		// Unequipped first, so no slot keeps a serial that no longer exists.
		UnequipArtifact(artifact);
		Artifacts.Remove(artifact.Serial);
		artifact.Destroy();
	}

	public bool SellArtifact(Artifact artifact)
	{
		if (!artifact.CanSell(this))
		{
			return false;
		}
		// The price is read before the artifact is destroyed.
		int price = artifact.GetSellPrice();
		DestroyArtifact(artifact);
		AddGold(price);
		return true;
	}

	public float GetArtifactUpgradeProbability(Artifact artifact)
	{
		// UpgradeChance is a percentage on top of the artifact's own chance. 0.5 with a value of
		// 20 gives 0.6; 0.9 with 50 gives 1.35, which is clamped to 1.
		float probability = artifact.GetUpgradeProbability() * (1f + GetSkillValue(SkillKind.UpgradeChance) / 100f);
		return Mathf.Clamp01(probability);
	}

	// Pays for the try (gold, or its price in rubies); the artifact gets a level with the upgrade probability.
	public bool TryToUpgradeArtifact(Artifact artifact, bool forRubies)
	{
		if (!artifact.CanUpgrade(this))
		{
			return false;
		}
		int cost = artifact.GetUpgradeCost();
		// With rubies, the gold cost is converted to its ruby price, and Pay then takes only
		// rubies.
		int rubies = forRubies ? IntegrationService.GetGoldCostInRubies(cost) : 0;
		if (!Pay(cost, rubies, TransactionType.UpgradeArtifact))
		{
			return false;
		}
		// The payment is kept even when the roll fails. A failed roll and a failed payment both
		// return false.
		if (UnityEngine.Random.value < GetArtifactUpgradeProbability(artifact))
		{
			artifact.IncreaseLevel();
			return true;
		}
		return false;
	}

	#endregion

	#region Offers

	public bool ShowedOffer(OfferEvent offerEvent, OfferId offerId)
	{
		List<OfferId> shown;
		return ShownOffers.TryGetValue(offerEvent, out shown) && shown.Contains(offerId);
	}

	public void SetOfferShown(OfferEvent offerEvent, OfferId offerId)
	{
		List<OfferId> shown;
		if (!ShownOffers.TryGetValue(offerEvent, out shown))
		{
			shown = new List<OfferId>();
			ShownOffers[offerEvent] = shown;
		}
		// No duplicates are added, so CancelShowOffer's single Remove clears the offer fully.
		if (!shown.Contains(offerId))
		{
			shown.Add(offerId);
		}
	}

	public void CancelShowOffer(OfferEvent offerEvent, OfferId offerId)
	{
		List<OfferId> shown;
		if (ShownOffers.TryGetValue(offerEvent, out shown))
		{
			shown.Remove(offerId);
		}
	}

	#endregion

	#region Save text

	// What the save holds, in the form the JSON writer and reader handle.
	private class SaveContainer
	{
		/// <summary>
		/// Must equal CurrentSaveFormatVersion on load; Hash is computed over the Data string
		/// exactly as stored.
		/// </summary>
		public int Format;

		public string Hash;

		public string Data;
	}

	private class ArtifactData
	{
		/// <summary>
		/// Artifacts are stored flat in this form; the expiry date is an invariant round-trip
		/// string so it reads back with its kind.
		/// </summary>
		public ArtifactKind Kind;

		public pint Level;

		public int Serial;

		public float Durability;

		public string ExpireDate;
	}

	private class ProgressData
	{
		/// <summary>
		/// Mirrors SessionProgress, except that artifacts are a list instead of a dictionary keyed
		/// by serial.
		/// </summary>
		public Dictionary<MonsterKind, pint> HeroLevel = new Dictionary<MonsterKind, pint>();

		public Dictionary<MonsterKind, pint> SkillPoints = new Dictionary<MonsterKind, pint>();

		public Dictionary<MonsterKind, pint> Experience = new Dictionary<MonsterKind, pint>();

		public Dictionary<MonsterKind, pint> MonsterLevel = new Dictionary<MonsterKind, pint>();

		public Dictionary<BuildingKind, pint> BuildingLevel = new Dictionary<BuildingKind, pint>();

		public Dictionary<SpellKind, pint> HeroSpellLevel = new Dictionary<SpellKind, pint>();

		public Dictionary<MonsterKind, Dictionary<SkillKind, pint>> HeroSkillLevel = new Dictionary<MonsterKind, Dictionary<SkillKind, pint>>();

		public List<ArtifactData> Artifacts = new List<ArtifactData>();

		public Dictionary<MonsterKind, Dictionary<ArtifactSlot, int[]>> EquippedArtifacts = new Dictionary<MonsterKind, Dictionary<ArtifactSlot, int[]>>();

		public Dictionary<MonsterKind, int[]> SkillsForUpgrade = new Dictionary<MonsterKind, int[]>();
	}

	private class SaveData
	{
		/// <summary>
		/// Fields missing from a save stay null when read, and FromSaveData falls back to empty
		/// defaults for them.
		/// </summary>
		public string Name;

		public Race Race;

		public MonsterKind HeroMonster;

		public Campaign CurrentCampaign;

		public CampaignGroup CurrentCampaignGroup;

		public DifficultyLevel DifficultyLevel;

		public Dictionary<Campaign, pint> Gold;

		public Dictionary<Campaign, pint> BoughtStars;

		public Dictionary<Campaign, pint> EndlessLevel;

		public Dictionary<string, DifficultyLevel> CompletedLevels;

		public Dictionary<string, string> UnlockedLevels;

		public Dictionary<string, pint> GoldOnceReceived;

		public Dictionary<string, pint> ExpOnceReceived;

		public Dictionary<CampaignGroup, ProgressData> Progress = new Dictionary<CampaignGroup, ProgressData>();

		public Dictionary<OfferEvent, List<OfferId>> ShownOffers;

		public pint PendingBonusGold;

		public pint RubiesSpent;
	}

	private SaveData ToSaveData()
	{
		// The dictionaries are assigned by reference, not copied, so the save holds the live
		// collections at the moment it is serialized.
		SaveData data = new SaveData();
		data.Name = Name;
		data.Race = Race;
		data.HeroMonster = HeroMonster;
		data.CurrentCampaign = CurrentCampaign;
		data.CurrentCampaignGroup = CurrentCampaignGroup;
		data.DifficultyLevel = DifficultyLevel;
		data.Gold = Gold;
		data.BoughtStars = BoughtStars;
		data.EndlessLevel = EndlessLevel;
		data.CompletedLevels = CompletedLevels;
		data.UnlockedLevels = UnlockedLevels;
		data.GoldOnceReceived = GoldOnceReceived;
		data.ExpOnceReceived = ExpOnceReceived;
		data.ShownOffers = ShownOffers;
		data.PendingBonusGold = PendingBonusGold;
		data.RubiesSpent = RubiesSpent;
		foreach (var group in SessionProgress)
		{
			SessionProgress progress = group.Value;
			ProgressData saved = new ProgressData();
			saved.HeroLevel = progress.HeroLevel;
			saved.SkillPoints = progress.SkillPoints;
			saved.Experience = progress.Experience;
			saved.MonsterLevel = progress.MonsterLevel;
			saved.BuildingLevel = progress.BuildingLevel;
			saved.HeroSpellLevel = progress.HeroSpellLevel;
			saved.HeroSkillLevel = progress.HeroSkillLevel;
			saved.EquippedArtifacts = progress.EquippedArtifacts;
			saved.SkillsForUpgrade = progress.SkillsForUpgrade;
			// Only the artifacts' fields are copied; the Artifact objects themselves are not
			// serialized.
			foreach (Artifact artifact in progress.Artifacts.Values)
			{
				ArtifactData a = new ArtifactData();
				a.Kind = artifact.ArtifactKind;
				a.Level = artifact.Level;
				a.Serial = artifact.Serial;
				a.Durability = artifact.Durability;
				a.ExpireDate = artifact.expireDate == null ? null : artifact.expireDate.Value.ToString("o", CultureInfo.InvariantCulture);
				saved.Artifacts.Add(a);
			}
			data.Progress[group.Key] = saved;
		}
		return data;
	}

	private static SessionPlayer FromSaveData(SaveData data)
	{
		// Every dictionary the save lacks keeps the new profile's empty one, so an older save with
		// fewer fields still loads.
		SessionPlayer player = new SessionPlayer();
		player.Name = data.Name ?? string.Empty;
		player.Race = data.Race;
		player.HeroMonster = data.HeroMonster;
		player.CurrentCampaign = data.CurrentCampaign;
		player.CurrentCampaignGroup = data.CurrentCampaignGroup;
		player.DifficultyLevel = data.DifficultyLevel;
		player.Gold = data.Gold ?? player.Gold;
		player.BoughtStars = data.BoughtStars ?? player.BoughtStars;
		player.EndlessLevel = data.EndlessLevel ?? player.EndlessLevel;
		player.CompletedLevels = data.CompletedLevels ?? player.CompletedLevels;
		player.UnlockedLevels = data.UnlockedLevels ?? player.UnlockedLevels;
		player.GoldOnceReceived = data.GoldOnceReceived ?? player.GoldOnceReceived;
		player.ExpOnceReceived = data.ExpOnceReceived ?? player.ExpOnceReceived;
		player.ShownOffers = data.ShownOffers ?? player.ShownOffers;
		player.PendingBonusGold = data.PendingBonusGold;
		player.RubiesSpent = data.RubiesSpent;
		if (data.Progress != null)
		{
			foreach (var group in data.Progress)
			{
				ProgressData saved = group.Value;
				SessionProgress progress = new SessionProgress();
				progress.HeroLevel = saved.HeroLevel ?? progress.HeroLevel;
				progress.SkillPoints = saved.SkillPoints ?? progress.SkillPoints;
				progress.Experience = saved.Experience ?? progress.Experience;
				progress.MonsterLevel = saved.MonsterLevel ?? progress.MonsterLevel;
				progress.BuildingLevel = saved.BuildingLevel ?? progress.BuildingLevel;
				progress.HeroSpellLevel = saved.HeroSpellLevel ?? progress.HeroSpellLevel;
				progress.HeroSkillLevel = saved.HeroSkillLevel ?? progress.HeroSkillLevel;
				progress.EquippedArtifacts = saved.EquippedArtifacts ?? progress.EquippedArtifacts;
				progress.SkillsForUpgrade = saved.SkillsForUpgrade ?? progress.SkillsForUpgrade;
				if (saved.Artifacts != null)
				{
					foreach (ArtifactData a in saved.Artifacts)
					{
						// Artifacts are rebuilt and keyed by serial, so with duplicate serials the
						// last one read wins.
						Artifact artifact = new Artifact(a.Kind, a.Level, a.Serial);
						artifact.Durability = a.Durability;
						if (!string.IsNullOrEmpty(a.ExpireDate))
						{
							artifact.expireDate = DateTime.Parse(a.ExpireDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
						}
						progress.Artifacts[artifact.Serial] = artifact;
					}
				}
				player.SessionProgress[group.Key] = progress;
			}
		}
		return player;
	}

	private static string ComputeHash(string plainText)
	{
		// MD5 of the plain text with a key appended, written as 32 lowercase hex characters. Any
		// change to the text or the key gives a different hash.
		byte[] hash = Encryption.Md5(plainText + GlobalSetup.WealthKey);
		StringBuilder text = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			text.Append(b.ToString("x2"));
		}
		return text.ToString();
	}

	// The progress as plain JSON (protected values sealed).
	public string GetPlainSaceText()
	{
		// The JSON writer's protected values depend on this static setting, so it is set before
		// every serialization.
		JsonHelper.SaveRandom = GlobalSetup.WealthKey;
		return JsonWriter.Serialize(ToSaveData());
	}

	// The save text (format, hash and progress) as stored and sent to the server.
	public string GetSaveTextAndHash(out string hash)
	{
		// The hash covers the inner JSON only, and the inner JSON is stored as one string inside
		// the container, so loading can recompute the hash over exactly the same characters.
		string plain = GetPlainSaceText();
		hash = ComputeHash(plain);
		SaveContainer container = new SaveContainer();
		container.Format = GlobalSetup.CurrentSaveFormatVersion;
		container.Hash = hash;
		container.Data = plain;
		return JsonWriter.Serialize(container);
	}

	public static bool IsValidSaveVersion(int format, out string message)
	{
		// Only the exact current format is accepted; newer and older formats each get their own
		// message key.
		if (format > GlobalSetup.CurrentSaveFormatVersion)
		{
			message = "SaveFromNewerVersion";
			return false;
		}
		if (format < GlobalSetup.CurrentSaveFormatVersion)
		{
			message = "SaveFormatOutdated";
			return false;
		}
		message = string.Empty;
		return true;
	}

	// Reads a save text; throws InvalidSaveException when it is broken, of another format, its hash
	// does not match or its protected values were changed.
	private static SessionPlayer ParseSave(string text, string expectedHash)
	{
		// An empty text is no save, not an error, so callers get null instead of an exception.
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		SaveContainer container;
		try
		{
			// SaveProgress may store the text encrypted, so it goes through AutoDecryptJson before
			// the container is parsed.
			string json = Encryption.AutoDecryptJson(text);
			container = JsonReader.Deserialize<SaveContainer>(json);
		}
		catch (Exception e)
		{
			throw new InvalidSaveException("SaveBroken", e.Message);
		}
		if (container == null || container.Data == null)
		{
			throw new InvalidSaveException("SaveBroken", "No progress in save");
		}
		string message;
		if (!IsValidSaveVersion(container.Format, out message))
		{
			throw new InvalidSaveException(message, "Save format " + container.Format + ", expected " + GlobalSetup.CurrentSaveFormatVersion);
		}
		string hash = ComputeHash(container.Data);
		// With CheckHash off, a wrong hash is accepted.
		if (GlobalSetup.CheckHash && hash != container.Hash)
		{
			throw new InvalidSaveException("SaveHashWrong", "Save hash " + container.Hash + " does not match its progress");
		}
		// A hash that differs from the caller's known hash is only logged; the save still loads.
		if (!string.IsNullOrEmpty(expectedHash) && expectedHash != hash)
		{
			Debug.LogWarning("Save hash " + hash + " differs from the known hash " + expectedHash);
		}

		SaveData data;
		// These static settings govern how protected values are read and checked. CheckSave is
		// reset in finally so later JSON reads are not checked as saves.
		JsonHelper.SaveRandom = GlobalSetup.WealthKey;
		JsonHelper.ClearPath();
		JsonHelper.CheckSave = GlobalSetup.CheckHash;
		try
		{
			data = JsonReader.Deserialize<SaveData>(container.Data);
		}
		catch (Exception e)
		{
			throw new InvalidSaveException("SaveBroken", e.Message);
		}
		finally
		{
			JsonHelper.CheckSave = false;
		}
		// Set while reading when a protected value does not match its seal.
		if (JsonHelper.WasHacked)
		{
			throw new InvalidSaveException("SaveHacked", "Protected values of the save were changed");
		}
		if (data == null)
		{
			throw new InvalidSaveException("SaveBroken", "Empty progress");
		}
		return FromSaveData(data);
	}

	private SaveNiceDescription GetNiceDescriptionData()
	{
		SaveNiceDescription description = new SaveNiceDescription();
		// Local time of the device, in invariant form.
		description.DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
		description.Device = SystemInfo.deviceName + " (" + Application.platform + ")";
		return description;
	}

	public string GetPackedNiceDescription()
	{
		return JsonWriter.Serialize(GetNiceDescriptionData());
	}

	public static SaveNiceDescription GetDescriptionFromText(string text)
	{
		// An empty text gives an empty description.
		if (string.IsNullOrEmpty(text))
		{
			return new SaveNiceDescription();
		}
		try
		{
			SaveNiceDescription description = JsonReader.Deserialize<SaveNiceDescription>(text);
			if (description != null)
			{
				return description;
			}
		}
		catch (Exception)
		{
		}
		// Text that is not a readable description is shown whole as the date line.
		SaveNiceDescription plain = new SaveNiceDescription();
		plain.DateTime = text;
		return plain;
	}

	// A line about this progress for choosing between saves: campaign, level, stars, gold, when and where it was saved.
	public string GetNiceDescription(SaveNiceDescription description)
	{
		StringBuilder text = new StringBuilder();
		if (IsCampaignProfile())
		{
			text.Append(Localization.Localize(CurrentCampaign.ToString()));
			text.Append(": ");
			text.Append(string.Format(Localization.Localize("MapLevel"), GetMaxUnlockedLevel()));
			text.Append(", ");
			text.Append(GetTotalStarsEarnedAndBought(CurrentCampaign));
			text.Append(" [star], ");
			text.Append(CurrentGold);
			text.Append(" [gold]");
		}
		if (description != null)
		{
			if (!string.IsNullOrEmpty(description.DateTime))
			{
				text.Append("\n");
				text.Append(description.DateTime);
			}
			if (!string.IsNullOrEmpty(description.Device))
			{
				text.Append(" ");
				text.Append(description.Device);
			}
		}
		return text.ToString();
	}

	#endregion

	#region Local save files

	public static string SaveFileName(string suffix, RWMode mode)
	{
		// Example: reading with no "progress" key but an existing "save" key returns "save";
		// writing always returns "progress" plus the suffix.
		string key = SaveKey + suffix;
		if (mode == RWMode.Read && !PlayerPrefs.HasKey(key) && PlayerPrefs.HasKey(LegacySaveKey + suffix))
		{
			return LegacySaveKey + suffix;
		}
		return key;
	}

	public static bool HasSave()
	{
		string key = SaveFileName(string.Empty, RWMode.Read);
		// A key holding an empty string counts as no save.
		return PlayerPrefs.HasKey(key) && !string.IsNullOrEmpty(PlayerPrefs.GetString(key));
	}

	public static SessionPlayer LoadProgress()
	{
		if (!HasSave())
		{
			return null;
		}
		// Can throw InvalidSaveException from ParseSave; only a missing save returns null.
		return ParseSave(PlayerPrefs.GetString(SaveFileName(string.Empty, RWMode.Read)), null);
	}

	public static SessionPlayer LoadProgressFromBytes(string hash, byte[] bytes)
	{
		// Null or empty bytes mean no save. Otherwise they are read as UTF-8 text, and the hash is
		// only compared for a warning.
		if (bytes == null || bytes.Length == 0)
		{
			return null;
		}
		return ParseSave(Encoding.UTF8.GetString(bytes), hash);
	}

	public static string LoadDescription()
	{
		return PlayerPrefs.HasKey(DescriptionKey) ? PlayerPrefs.GetString(DescriptionKey) : null;
	}

	public static void DeleteLocalProgress()
	{
		// The legacy key and the description are deleted as well; backups and their list are kept.
		PlayerPrefs.DeleteKey(SaveFileName(string.Empty, RWMode.Write));
		PlayerPrefs.DeleteKey(LegacySaveKey);
		PlayerPrefs.DeleteKey(DescriptionKey);
		PlayerPrefs.Save();
		Session.Save = null;
	}

	public static List<string> GetSaveBackups()
	{
		List<string> backups = new List<string>();
		// Suffixes whose save key no longer exists are dropped from the result, keeping the stored
		// order, oldest first.
		string list = PlayerPrefs.GetString(BackupListKey, string.Empty);
		foreach (string suffix in list.Split('|'))
		{
			if (!string.IsNullOrEmpty(suffix) && PlayerPrefs.HasKey(SaveFileName(suffix, RWMode.Read)))
			{
				backups.Add(suffix);
			}
		}
		return backups;
	}

	public static void RestoreBackup(string suffix)
	{
		// A missing backup reads as an empty string, which ParseSave turns into null, so nothing
		// changes.
		string text = PlayerPrefs.GetString(SaveFileName(suffix, RWMode.Read), string.Empty);
		SessionPlayer restored;
		try
		{
			restored = ParseSave(text, null);
		}
		catch (InvalidSaveException e)
		{
			Session.ShowMessageBox(Localization.Localize(e.error));
			return;
		}
		if (restored == null)
		{
			return;
		}
		Session.Save = restored;
		// The active player is replaced only when one is set.
		if (Session.sessionPlayer != null)
		{
			Session.sessionPlayer = restored;
		}
		// Saving writes the restored progress over the main save. Without the backup flag, the
		// replaced save is not backed up.
		restored.SaveProgress();
	}

	private static void MakeBackup()
	{
		// The current text is copied exactly as stored, so an encrypted save gives an encrypted
		// backup.
		string current = SaveFileName(string.Empty, RWMode.Read);
		if (!PlayerPrefs.HasKey(current))
		{
			return;
		}
		// The suffix has one-second resolution. A second backup in the same second overwrites the
		// first and is moved to the end of the list.
		string suffix = BackupPrefix + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
		PlayerPrefs.SetString(SaveFileName(suffix, RWMode.Write), PlayerPrefs.GetString(current));
		List<string> backups = GetSaveBackups();
		backups.Remove(suffix);
		backups.Add(suffix);
		// The oldest backups come first and are deleted until MaxBackups remain.
		while (backups.Count > MaxBackups)
		{
			PlayerPrefs.DeleteKey(SaveFileName(backups[0], RWMode.Write));
			backups.RemoveAt(0);
		}
		PlayerPrefs.SetString(BackupListKey, string.Join("|", backups.ToArray()));
	}

	// Stores the progress on this device; with saveToServer it also goes to the server (at once when
	// manual or outside a running level, otherwise when the level is over).
	public void SaveProgress(bool saveToServer = false, bool overwrite = false, bool manual = false, bool notifyFriends = false, bool backup = false)
	{
		// Nothing is written, locally or to the server, while either hack flag is set.
		if (GameLogic.WasHacked || JsonHelper.WasHacked)
		{
			Debug.LogError("Cannot save progress while hacking");
			return;
		}
		string hash;
		string text = GetSaveTextAndHash(out hash);
		string description = GetPackedNiceDescription();
		// Taken before the main key is overwritten, so the backup holds the previous save.
		if (backup)
		{
			MakeBackup();
		}
		// Stored encrypted only when EncryptSave is set; the hash and the text sent to the server
		// below are not encrypted.
		PlayerPrefs.SetString(SaveFileName(string.Empty, RWMode.Write), GlobalSetup.EncryptSave ? Encryption.Encrypt(text) : text);
		PlayerPrefs.SetString(DescriptionKey, description);
		PlayerPrefs.Save();

		if (!Session.IntegrationServiceExists())
		{
			return;
		}
		IntegrationService service = Session.IntegrationService;
		// The hash is reported on every save while the service exists, even when nothing goes to
		// the server.
		service.SaveCurrentState(hash);
		if (!saveToServer)
		{
			return;
		}
		bool inLevel = The.gameLogic != null && !The.gameLogic.GameEnded;
		// During a running level an automatic save is only queued through EnqueOnlineSave. A
		// manual save goes out at once and clears the flag.
		if (inLevel && !manual)
		{
			service.EnqueOnlineSave = true;
			return;
		}
		service.EnqueOnlineSave = false;
		service.SaveProgress(text, description, hash, overwrite, GlobalSetup.CurrentSaveFormatVersion);
		// Friends are told the highest unlocked level only for a campaign profile.
		if (notifyFriends && IsCampaignProfile())
		{
			service.UpdateLastLevel(GetMaxUnlockedLevel(), CurrentCampaign, true);
		}
	}

	#endregion
}
