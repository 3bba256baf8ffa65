/*
 * Accumulates one player's match statistics (resources, gold, experience, hero, unit and building
 * counts, artifacts and unlocks) and turns them into a localized summary text. Gameplay code calls
 * the recording methods as events happen. Each one bumps a per-kind counter and overwrites the
 * last seen level for that kind, while the Total methods sum a counter dictionary on demand.
 * GenerateStats reads these counters together with global session state and, in multiplayer, the
 * enemy player's own GameInfo, so both instances need to be filled in before it runs.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GameInfo
{
	/// <summary>
	/// Indexed by ResourceType; GenerateStats reports only the wood and crystal entries.
	/// </summary>
	internal GameResources TotalResourcesGenerated = new GameResources();

	public int lastWinGoldOnce;
	
	public int lastWinExpOnce;
	
	public int lastWinGoldEveryWin;
	public int CollectedGold;
	public int RewardStars;
	public int SpentGold;
	public int heroKilled;
	public int heroLost;

	internal readonly Dictionary<MonsterKind, int> monstersKilled = new Dictionary<MonsterKind, int>();
	internal readonly Dictionary<MonsterKind, int> monstersLost = new Dictionary<MonsterKind, int>();
	internal readonly Dictionary<MonsterKind, int> monstersBuilt = new Dictionary<MonsterKind, int>();
	internal readonly Dictionary<BuildingKind, int> buildingsBuilt = new Dictionary<BuildingKind, int>();
	internal readonly Dictionary<BuildingKind, int> buildingsLost = new Dictionary<BuildingKind, int>();
	internal readonly Dictionary<BuildingKind, int> buildingsKilled = new Dictionary<BuildingKind, int>();

	/** Monsters levels for info: for last one */
	internal readonly Dictionary<MonsterKind, int> MonsterLevelBuilt = new Dictionary<MonsterKind, int>();
	internal readonly Dictionary<MonsterKind, int> MonsterLevelKilled = new Dictionary<MonsterKind, int>();
	internal readonly Dictionary<MonsterKind, int> MonsterLevelLost = new Dictionary<MonsterKind, int>();

	/** Buildings levels for info: for last one */
	internal readonly Dictionary<BuildingKind, int> BuildingsLevelBuilt = new Dictionary<BuildingKind, int>();
	internal readonly Dictionary<BuildingKind, int> BuildingsLevelLost = new Dictionary<BuildingKind, int>();
	internal readonly Dictionary<BuildingKind, int> BuildingsLevelKilled = new Dictionary<BuildingKind, int>();

	public int RewardStarsOld;

	public List<Artifact> BrokenArtifacts = new List<Artifact>();

	public Dictionary<BuildingKind, int> NewBuildings = new Dictionary<BuildingKind, int>();
	public Dictionary<MonsterKind, int> NewMonsters = new Dictionary<MonsterKind, int>();
	public Dictionary<SpellKind, int> NewSpells = new Dictionary<SpellKind, int>();

	public List<Artifact> CollectedArtifacts = new List<Artifact>();

	/// <summary>
	/// Net gold is both win rewards plus collected gold minus spent gold, for example 100 + 50 + 30
	/// - 40 = 140. It goes negative if spending exceeds income.
	/// </summary>
	public int TotalGold
	{
		get { return lastWinGoldOnce + lastWinGoldEveryWin + CollectedGold - SpentGold; }
	}

	/// <summary>
	/// Counts one more kill of this monster's kind, adding the key with 1 the first time that kind
	/// is seen. The level map keeps only the most recent kill's level per kind, not the highest.
	/// </summary>
	internal void MonsterKilled(Monster monster)
	{
		if (monstersKilled.ContainsKey(monster.MonsterKind))
		{
			monstersKilled[monster.MonsterKind] += 1;
		}
		else
		{
			monstersKilled[monster.MonsterKind] = 1;
		}

		MonsterLevelKilled[monster.MonsterKind] = (int) monster.level; // save latest
	}

	internal void MonsterLost(Monster monster)
	{
		if (monstersLost.ContainsKey(monster.MonsterKind))
		{
			monstersLost[monster.MonsterKind] += 1;
		}
		else
		{
			monstersLost[monster.MonsterKind] = 1;
		}

		MonsterLevelLost[monster.MonsterKind] = (int)monster.level; // save latest
	}

	/// <summary>
	/// Sums the killed counts over all kinds and returns 0 when nothing has been recorded.
	/// TotalLost, TotalBuilt and the building totals use the same loop over their own dictionary.
	/// </summary>
	internal int TotalKilled()
	{
		var result = 0;
		foreach (var pair in monstersKilled)
		{
			result += pair.Value;
		}
		return result;
	}

	internal int TotalLost()
	{
		var result = 0;
		foreach (var pair in monstersLost)
		{
			result += pair.Value;
		}
		return result;
	}

	/// <summary>
	/// Counts the same way as MonsterKilled, but also forwards the unit to StatisticCollector at
	/// build time.
	/// </summary>
	internal void MonsterBuilt(Monster monster)
	{
		if (monstersBuilt.ContainsKey(monster.MonsterKind))
		{
			monstersBuilt[monster.MonsterKind] += 1;
		}
		else
		{
			monstersBuilt[monster.MonsterKind] = 1;
		}

		// save latest
		MonsterLevelBuilt[monster.MonsterKind] = (int)monster.level;

		StatisticCollector.UnitBuilt(monster); // immediate save, may be killed later after mission end
	}

	internal int TotalBuilt()
	{
		var result = 0;
		foreach (var pair in monstersBuilt)
		{
			result += pair.Value;
		}
		return result;
	}

	/// <summary>
	/// Building counters follow the monster pattern: a per-kind count plus the latest level seen
	/// for that kind.
	/// </summary>
	internal void BuildingBuilt(Building building)
	{
		if (buildingsBuilt.ContainsKey(building.buildingKind))
		{
			buildingsBuilt[building.buildingKind] += 1;
		}
		else
		{
			buildingsBuilt[building.buildingKind] = 1;
		}
		
		// save latest
		BuildingsLevelBuilt[building.buildingKind] = building.level;
	}

	internal int TotalBuildingsBuilt()
	{
		var result = 0;
		foreach (var pair in buildingsBuilt)
		{
			result += pair.Value;
		}
		return result;
	}

	internal void BuildingLost(Building building)
	{
		if (buildingsLost.ContainsKey(building.buildingKind))
		{
			buildingsLost[building.buildingKind] += 1;
		}
		else
		{
			buildingsLost[building.buildingKind] = 1;
		}

		BuildingsLevelLost[building.buildingKind] = building.level;
	}

	internal int TotalBuildingsLost()
	{
		var result = 0;
		foreach (var pair in buildingsLost)
		{
			result += pair.Value;
		}
		return result;
	}

	internal void BuildingKilled(Building building)
	{
		if (buildingsKilled.ContainsKey(building.buildingKind))
		{
			buildingsKilled[building.buildingKind] += 1;
		}
		else
		{
			buildingsKilled[building.buildingKind] = 1;
		}

		BuildingsLevelKilled[building.buildingKind] = building.level;
	}

	internal int TotalBuildingsKilled()
	{
		var result = 0;
		foreach (var pair in buildingsKilled)
		{
			result += pair.Value;
		}
		return result;
	}

	public void HeroKilled()
	{
		++heroKilled;
	}

	public void HeroLost()
	{
		++heroLost;
	}

	/// <summary>
	/// Builds the end-of-mission summary as one localized line per entry, choosing entries by game
	/// type and mode. The output order is time, resources, gold (campaign only), hero stats
	/// (multiplayer only), unit and building totals, artifacts, then lives.
	/// </summary>
	public string GenerateStats()
	{
		var info = new StringBuilder();

		// Duration stays 0 when no game logic exists, so the time line then shows zero minutes and
		// zero seconds.
		var gameTime = 0f;
		if (The.gameLogic != null)
		{
			gameTime = The.gameLogic.GetGameDuration();
		}
		// Splits seconds into whole minutes and leftover seconds, truncating both: 125.7 s gives 2
		// and 5.
		Utils.AppendLocalizeFormatLine(info, "LevelTime", (int)(gameTime / 60), (int)(gameTime % 60));

		// Crystals are shown only when some were generated or the game is multiplayer; otherwise
		// only wood is listed.
		if (TotalResourcesGenerated[ResourceType.Crystal] != 0 || The.IsMultiPlayer)
		{
			Utils.AppendLocalizeFormatLine(info, "CollectedWoodCrystals", TotalResourcesGenerated[ResourceType.Wood], TotalResourcesGenerated[ResourceType.Crystal]);
		}
		else
		{
			Utils.AppendLocalizeFormatLine(info, "CollectedWood", TotalResourcesGenerated[ResourceType.Wood]);
		}

		if (The.IsMultiPlayer)
		{
			// Reads the enemy's own GameInfo, so a local player with an assigned enemy is required
			// here.
			Utils.AppendLocalizeFormatLine(info, "EnemyCollectedWoodCrystals", 
				The.Players.Local.Enemy.gameInfo.TotalResourcesGenerated[ResourceType.Wood],
				The.Players.Local.Enemy.gameInfo.TotalResourcesGenerated[ResourceType.Crystal]);
		}
		if (Session.GameType == GameType.Campaign)
		{
			Utils.AppendLocalizeFormatLine(info, "MissionBonusRewardGold", lastWinGoldOnce);

			Utils.AppendLocalizeFormatLine(info, "MissionRewardGold", lastWinGoldEveryWin);
			Utils.AppendLocalizeFormatLine(info, "EarnedGold", CollectedGold);
			Utils.AppendLocalizeFormatLine(info, "SpentGold", SpentGold);
			Utils.AppendLocalizeFormatLine(info, "TotalGold", TotalGold);
		}

		if (The.IsMultiPlayer)
		{
			Utils.AppendLocalizeFormatLine(info, "HeroStat", heroLost, heroKilled);
		}

		// Argument order differs between these two lines: units pass killed, built, lost, while
		// buildings pass built, lost, killed, and each localized format string is filled in that
		// order.
		Utils.AppendLocalizeFormatLine(info, "UnitsStat", TotalKilled(), TotalBuilt(), TotalLost());
		Utils.AppendLocalizeFormatLine(info, "BuildingsStat", TotalBuildingsBuilt(), TotalBuildingsLost(), TotalBuildingsKilled());

		// Adds one line per broken artifact, then one per collected artifact, each with the
		// localized kind name.
		foreach (Artifact artifact in BrokenArtifacts)
		{
			Utils.AppendLocalizeFormatLine(info, "BrokenArtifact", Localization.Localize(artifact.ArtifactKind.ToString()));
		}

		foreach (Artifact artifact in CollectedArtifacts)
		{
			Utils.AppendLocalizeFormatLine(info, "CollectedArtifact", Localization.Localize(artifact.ArtifactKind.ToString()));
		}

		// Lives appear only in single- or multiplayer. Premium accounts get a line without a
		// count, and a missing user info service only logs a warning.
		if (The.IsSingleplayer || The.IsMultiPlayer)
		{
			if (The.UserInfoService != null)
			{
				if (!The.UserInfoService.IsPremiumAccount())
				{
					Utils.AppendLocalizeFormatLine(info, "LivesLeft", The.UserInfoService.lives);
				}
				else
				{
					Utils.AppendLocalizeFormatLine(info, "LivesLeftVip");
				}
			}
			else
			{
				Debug.LogWarning("Integration service is null -  unable to get Lives");
			}
		}

		return info.ToString();
	}

	/// <summary>
	/// These XP getters return the public experience fields declared at the end of the class;
	/// nothing in this class writes those fields.
	/// </summary>
	public int GetBattleOnceRewardXp()
	{
		return lastWinExpOnce;
	}

	public int GetArtifactXp()
	{
		return AddExpByArtifact;
	}

	public int GetSkillXp()
	{
		return AddExpByHeroSkill;
	}

	public int GetXpForKillWithourBonusses()
	{
		return ExpForKillsWithoutBonusses;
	}

	public int GetTotalXp()
	{
		return TotalAddedExp;
	}

	public int AddExpByArtifact;
	public int AddExpByHeroSkill;
	public int TotalAddedExp;
	public int ExpForKillsWithoutBonusses;
}
