/*
 * Runs a computer opponent in skirmish matches through four coroutines that ManualStart launches
 * after filling the per-goal dictionaries and picking slots and tier. Strategy and CheckTier set
 * weights in goalPriority and move the allowed tier, and CheckUnitPriority reorders buildMonsters.
 * GoalImplementor periodically walks goals from highest weight down, calling one action per goal
 * that builds, upgrades, researches or buys units. A goal that cannot pay yet books its cost in
 * reservedResources and totalReservedResources; both are wiped and rebuilt each step in priority
 * order, so lower goals only spend what higher goals are not saving for. Generator slots get a
 * wood or crystal role once at start in reservedSlots, and the strategy loops rebalance them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkirmishAI : Script
{
	/// <summary>
	/// Each value keys goalPriority, failedGoals and reservedResources, and GoalImplementStep maps
	/// each one to exactly one action method.
	/// </summary>
	private enum Goal
	{
		ResourcesWood,
		UpgradeWood,
		ResourcesCrystal,
		Units,
		WoodUnits,
		ResearchTier,
		DefenceTower,
		RallyPoint,  
		Spells,
		SpellResearch
	}

	/// <summary>
	/// Completed and Failed both zero the goal's priority, and Failed also drops its reservation
	/// and counts a failure; Wait keeps both until the next step.
	/// </summary>
	private enum ActionResult
	{
		Completed,
		Wait,
		Failed,
	}

	internal PlayerClass player;
	internal PlayerClass enemy;

	/// <summary>
	/// resourceSpawns holds every building spawn ordered by NearBase; tower and rally lists hold
	/// only spawns that can never take a generator.
	/// </summary>
	private List<BuildingSpawn> resourceSpawns;
	private List<BuildingSpawn> towerSpawns;
	private List<BuildingSpawn> rallySpawns;

	/// <summary>
	/// targetMonsters is the current tier band that drives neededIncome; allMonsters and
	/// buildMonsters hold the same tier range, and CheckUnitPriority re-sorts buildMonsters in
	/// place.
	/// </summary>
	private List<MonsterKind> targetMonsters;
	private List<MonsterKind> allMonsters;

	private List<MonsterKind> buildMonsters;

	/// <summary>
	/// Fractional tier cap: its integer part limits tier research, and an extra half changes which
	/// monsters GetTierMonsters returns.
	/// </summary>
	private float maxAllowedTier;

	/// <summary>
	/// Incomes are per minute; currentIncome is refreshed by CheckTier and read by Strategy and
	/// CanStashResources.
	/// </summary>
	private GameResources neededIncome = new GameResources();
	private GameResources currentIncome = new GameResources();
	private GameResources neededResources = new GameResources();

	/// <summary>
	/// Per-goal shares of the booked resources; totalReservedResources is kept equal to their sum.
	/// </summary>
	private Dictionary<Goal, GameResources> reservedResources = new Dictionary<Goal, GameResources>();
	private GameResources totalReservedResources = new GameResources();
	/// <summary>
	/// Cooldown between tier changes made by CheckTier, restarted at 30 or 15 seconds after each
	/// change.
	/// </summary>
	private Timer changeStrategyTimer = new Timer();

	private Dictionary<Goal, float> goalPriority = new Dictionary<Goal, float>();
	private Dictionary<Goal, int> failedGoals = new Dictionary<Goal, int>();

	/// <summary>
	/// Set when Strategy's opening phases end or when CheckTier cuts them short, and tested by
	/// every opening loop.
	/// </summary>
	private bool defaultStrategyEnded = false;

	/// <summary>
	/// Set by AllowNextTier; makes CheckTier keep raising the ResearchTier goal.
	/// </summary>
	private bool autoResearchNextTier = false;
	/// <summary>
	/// Amount the Spells goal books again on every step, with energy always zeroed.
	/// </summary>
	private GameResources reserverForSpells = new GameResources();
	private HashSet<SpellKind> targetSpells = new HashSet<SpellKind>();
	private SkirmishConfig config;

	/// <summary>
	/// Built once in ManualStart and reused by every loop of the matching coroutine.
	/// </summary>
	private YieldInstruction StrategyReaction;
	private YieldInstruction GoalImplementorDelay;
	private YieldInstruction NextTierCheckDelay;
	private YieldInstruction UnitPriorityCheckDelay;

	/// <summary>
	/// Maps an empty spawn to the generator role it is kept for; CheckReservedSlots drops an entry
	/// once any building stands there.
	/// </summary>
	private Dictionary<BuildingSpawn, BuildingRole> reservedSlots = new Dictionary<BuildingSpawn, BuildingRole>();

	public void ManualStart(PlayerClass player1, SkirmishConfig config1)
	{
		// One entry per goal, so later lookups by goal never miss; a second call would throw on
		// the duplicate Add.
		foreach (var goal in Enum.GetValues(typeof(Goal)))
		{
			failedGoals.Add((Goal)goal, 0);
			goalPriority.Add((Goal)goal, 0);
			reservedResources.Add((Goal)goal, new GameResources());
		}

		player = player1;
		config = config1;

		enemy = player.Enemy;

		// The added 0.1 s keeps a zero interval from spinning every frame; three of the four
		// delays are scaled by QualityDetection.DelayScale.
		StrategyReaction = new WaitForSeconds(QualityDetection.DelayScale * (0.1f + config.StrategyCheckInterval));
		GoalImplementorDelay = new WaitForSeconds(QualityDetection.DelayScale * (0.1f + config.GoalImplementorInterval));
		NextTierCheckDelay = new WaitForSeconds(QualityDetection.DelayScale * (0.1f + config.NextTierCheckInterval));
		UnitPriorityCheckDelay = new WaitForSeconds(0.1f + config.UnitPriorityCheckInterval);

		player1.CalculateStatistics();
		enemy.CalculateStatistics();

		ReserveResourceSlots();
		SelectSpecialSlots();

		// Must come before the coroutines start, since CheckUnitPriority iterates buildMonsters
		// and Strategy reads neededIncome.
		SetTier(config1.InitialTier);

		StartCoroutine(CheckTier());
		StartCoroutine(Strategy());
		StartCoroutine(GoalImplementor());
		StartCoroutine(CheckUnitPriority());
	}

	private GameResources GetReservedResources()
	{
		return totalReservedResources;
	}

	/// <summary>
	/// Allows a spend only if it leaves everything other goals booked this step. Wood-only costs
	/// compare wood alone: 100 wood held, 60 booked and a 50 cost gives 100 &lt; 110, refused.
	/// Costs with crystals drop energy and test the whole sum with player.Fits.
	/// </summary>
	private bool IsAllowedToConsume(GameResources cost)
	{
		var recerved = new GameResources(GetReservedResources());
		recerved.Increase(cost);

		if (cost[ResourceType.Crystal] == 0)
		{
			return player.Resources[ResourceType.Wood] >= recerved[ResourceType.Wood];
		}
		recerved[ResourceType.Energy] = 0;
		return player.Fits(recerved);
	}

	/// <summary>
	/// When wood stock exceeds crystals, the wood part shrinks by how much of the crystal part free
	/// crystals cover. Cost 100 wood and 50 crystals with 20 unbooked crystals: 1.5*100*20/50 = 60
	/// wood booked; with 40 free it gives 120, clamped to 100.
	/// </summary>
	private void ReserveResources(Goal goal, GameResources cost)
	{
		var woodReserved = cost[ResourceType.Wood];
		var crystalReserved = cost[ResourceType.Crystal];

		if (player.Resources[ResourceType.Wood] > player.Resources[ResourceType.Crystal] && crystalReserved > 0)
		{
			woodReserved = (int)Mathf.Clamp(1.5f * woodReserved * (player.Resources[ResourceType.Crystal] - totalReservedResources[ResourceType.Crystal]) / crystalReserved, 0, woodReserved);
		}

		reservedResources[goal].Increase(ResourceType.Wood, woodReserved);
		reservedResources[goal].Increase(ResourceType.Crystal, crystalReserved);
		totalReservedResources.Increase(ResourceType.Wood, woodReserved);
		totalReservedResources.Increase(ResourceType.Crystal, crystalReserved);
	}

	/// <summary>
	/// Subtracts before clearing so the total still equals the sum of all shares.
	/// </summary>
	private void CancelReservation(Goal goal)
	{
		totalReservedResources.Decrease(reservedResources[goal]);
		reservedResources[goal].Clear();
	}

	private float GetTotalPriority()
	{
		float result = 0;
		foreach (var entry in goalPriority)
		{
			result += entry.Value;
		}

		return result;
	}

	private void Log(string s)
	{
	}

	/// <summary>
	/// Position along x from own spawn (0) to target (1); values outside that range are possible.
	/// </summary>
	private float NearBase(BuildingSpawn spawn)
	{
		return (spawn.transform.position.x - player.DefaultSpawn.transform.position.x) / (player.DefaultTarget.transform.position.x - player.DefaultSpawn.transform.position.x);
	}


	private float InMiddle(BuildingSpawn spawn)
	{
		return Mathf.Abs(spawn.transform.position.x - GetMidPoint());
	}

	/// <summary>
	/// Point 40% of the way from own spawn toward the target along x.
	/// </summary>
	private float GetMidPoint()
	{
		return player.DefaultTarget.transform.position.x * 0.4f + player.DefaultSpawn.transform.position.x * 0.6f;
	}


	/// <summary>
	/// A spawn is unsafe during the rebuild delay after its last destruction. Otherwise units
	/// within range 8 are weighed: 1 each, own heroes +5*HpPercent, enemy heroes +3+5*HpPercent. It
	/// is safe with no enemies or strictly more own power: one full-health enemy hero (HpPercent 1)
	/// scores 9, so 10 own power is needed.
	/// </summary>
	private bool IsSafePlaceForBuilding(BuildingSpawn spawn)
	{
		if (spawn.lastDieTime + config.BuildingReconstructionDelay > Time.time)
		{
			return false;
		}

		var myPower = 0;
		var enemyPower = 0;
		foreach (var attackable in The.Cells.GetAttackablesInRangeAllPlayers(spawn.transform.position, 8, 8))
		{
			if (attackable.monster == null)
			{
				continue;
			}

			if (attackable.player.IsFriend(player))
			{
				myPower ++;
				if (attackable.monster.IsHero)
				{
					myPower += (int)(5 * attackable.HpPercent);
				}
			} else if (attackable.player.IsEnemy(player))
			{
				enemyPower ++;
				if (attackable.monster.IsHero)
				{
					enemyPower += 3 + (int)(5 * attackable.HpPercent);
				}
			}
		}

		return enemyPower == 0 || enemyPower < myPower;
	}

	/// <summary>
	/// Strategy's opening loops end once this finds no slot left to build or upgrade for the role.
	/// </summary>
	private bool CanUpgradeResource(BuildingRole buildingRole, List<BuildingSpawn> spawns)
	{
		foreach (var spawn in spawns)
		{
			if (CanBuildOrUpgradeSometimes(spawn, buildingRole))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A Wait from the upgrade pass also stops building; building new is tried only when no upgrade
	/// candidate exists.
	/// </summary>
	private ActionResult ImproveResources(Goal goal, BuildingRole buildingRole, List<BuildingSpawn> spawns)
	{
		ActionResult result = ImproveResourcesUpgrade(goal, buildingRole, spawns);
		if (result != ActionResult.Failed)
		{
			return result;
		}
		result = ImproveResourcesBuildNew(goal, buildingRole, spawns);
		return result;
	} 

	/// <summary>
	/// Lowest level upgrades first. Every candidate that can be upgraded now but not paid for books
	/// its cost, so several bookings can stack in one call.
	/// </summary>
	private ActionResult ImproveResourcesUpgrade(Goal goal, BuildingRole buildingRole, List<BuildingSpawn> spawns)
	{
		var list = new List<BuildingSpawn>();
		foreach (var spawn in spawns)
		{
			if (CanUpgradeSometimes(spawn, buildingRole))
			{
				list.Add(spawn);
			}
		}

		list.Sort((x, y) => x.building.level - y.building.level);

		var needWait = false;

		foreach (var spawn in list)
		{
			if (spawn.building.IsAllowedToUpgrade())
			{
				// Any upgradable candidate, even an unaffordable one, turns the result into Wait
				// rather than Failed.
				needWait = true;
				var cost = spawn.building.GetIngameUpgradeCost();
				if (IsAllowedToConsume(cost))
				{
					if (spawn.building.StartUpgrade())
					{
						return ActionResult.Completed;
					}
					else
					{
						// StartUpgrade failing after all checks passed is treated as an error.
						throw new Exception("Failed to upgrade building, even if all reqs were fullfilled: " + spawn.building.name);
					}
				}
				else
				{
					ReserveResources(goal, cost);
				}
			}
		}

		return needWait ? ActionResult.Wait : ActionResult.Failed;
	}

	/// <summary>
	/// Skips occupied, unseen and unsafe spawns and slots kept for another role; the first spawn
	/// buildable now either gets built or books its cost, and the search stops there.
	/// </summary>
	private ActionResult ImproveResourcesBuildNew(Goal goal, BuildingRole buildingRole, List<BuildingSpawn> spawns)
	{
		foreach (var spawn in spawns)
		{
			if (spawn.building != null ||
				!player.Vision.IsVisible(spawn) ||
				!IsSafePlaceForBuilding(spawn)|| 
				(reservedSlots.ContainsKey(spawn) && reservedSlots[spawn] != buildingRole))
			{
				continue;
			}
			if (spawn.IsAllowedToBuidNow(buildingRole, player))
			{
				var cost = spawn.GetBuildingConstructionCost(buildingRole, player);
				if (player.Fits(cost))
				{
					spawn.Build(buildingRole, player);
					return ActionResult.Completed;
				}
				else
				{
					ReserveResources(goal, cost);
					return ActionResult.Wait;
				}
			}
		}

		return ActionResult.Failed;
	}

	/// <summary>
	/// Own building of this role, below max level, on a safe spawn.
	/// </summary>
	private bool CanUpgradeSometimes(BuildingSpawn spawn, BuildingRole role)
	{
		return spawn.building != null && spawn.building.attackable.player == player && spawn.building.buildingRole == role &&
		       !spawn.building.IsMaxLevel() &&
		       IsSafePlaceForBuilding(spawn);
	}

	/// <summary>
	/// True when the slot is buildable now, safe, visible and free or kept for this role, or when
	/// its own building can be upgraded.
	/// </summary>
	private bool CanBuildOrUpgradeSometimes(BuildingSpawn spawn, BuildingRole role)
	{
		return (spawn.IsAllowedToBuidNow(role, player) &&
		        IsSafePlaceForBuilding(spawn) &&
		        player.Vision.IsVisible(spawn) &&
		        ((!reservedSlots.ContainsKey(spawn)) || reservedSlots[spawn] == role)) ||
				CanUpgradeSometimes(spawn, role)
			;
	}

	/// <summary>
	/// Negative weights become zero; changes under 0.0001 are not written.
	/// </summary>
	private void SetGoalPriority(Goal goal, float priority)
	{
		if (priority < 0)
		{
			priority = 0;
		}
		if (Math.Abs(goalPriority[goal] - priority) > 0.0001f)
		{
			goalPriority[goal] = priority;
		}
	}

	/// <summary>
	/// Sums 60 seconds of output from own buildings on resource spawns; fractions are cut per
	/// building and resource.
	/// </summary>
	private GameResources GetEstimatedResourceGenerationPerMinute()
	{
		var result = new GameResources();
		foreach (var spawn in resourceSpawns)
		{
			if (spawn.building != null && spawn.building.attackable.player == player)
			{
				foreach (var pair in spawn.building.GetResourcesGenerationAmount(60))
				{
					result.Increase(pair.Key, (int)pair.Value);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Splits buildMonsters between the Units goal (crystal-priced) and the WoodUnits goal (the
	/// rest).
	/// </summary>
	private bool PriceInCrystals(MonsterKind monster)
	{
		var config = MonstersSetup.GetMonsterConfig(monster, true);
		return config.BuyCost[ResourceType.Crystal] > 0;
	}


	/// <summary>
	/// Walks monsters in current priority order, researching or booking research as it can and
	/// buying any it may afford; it returns Wait, so the goal stays active until its priority is
	/// changed.
	/// </summary>
	private ActionResult BuildWoodUnits(Goal goal)
	{
		var result = false;
		foreach (var monster in buildMonsters)
		{
			if (PriceInCrystals(monster))
			{
				continue;
			}

			if (player.IsAvailableForResearch(monster))
			{
				var cost = player.GetMonsterResearchCost(monster);
				if (IsAllowedToConsume(cost) && player.ResearchMonster(monster, true))
				{
					Log("Researching " + monster);
				}
				else if (CanStashResources(cost))
				{
					ReserveResources(goal, cost);
				}
			}

			if (IsAllowedToConsume(player.GetMonsterBuyCost(monster)))
			{
				result = player.BuildMonster(monster) || result;
			}
		}

		return ActionResult.Wait;
	}
	/// <summary>
	/// A started research returns Completed at once and ends unit work for this step. Otherwise the
	/// method counts Completed only if some unit was bought.
	/// </summary>
	private ActionResult BuildUnits(Goal goal)
	{
		var result = false;
		foreach (var monster in buildMonsters)
		{
			if (!PriceInCrystals(monster))
			{
				continue;
			}

			if (player.IsAvailableForResearch(monster))
			{
				var cost = player.GetMonsterResearchCost(monster);
				if (IsAllowedToConsume(cost) && player.ResearchMonster(monster, true))
				{
					Log("Researching " + monster);
					return ActionResult.Completed;
				}
				else if (CanStashResources(cost))
				{
					ReserveResources(goal, cost);
				}
			}

			if (player.IsMonsterResearched(monster))
			{
				var buyCost = player.GetMonsterBuyCost(monster);
				if (IsAllowedToConsume(buyCost) && player.BuildMonster(monster))
				{
					result = true;
				}
				else
				{
					// The booking is built from the buy cost and one minus the build spell's
					// cooldown percent.
					var cooldown = 1 - player.UnitBuildContainer.GetUnitBuidSpell(monster).GetCooldownPercent();
					var toReserve = new GameResources(buyCost, cooldown);
					if (CanStashResources(toReserve))
					{
						ReserveResources(goal, toReserve);
					}
				}
			}
		}

		return result ? ActionResult.Completed : ActionResult.Wait;
	}

	/// <summary>
	/// Tier 2 with maxAllowedTier 2.5 fails, since 3 &gt; 2; at 3.5 research is allowed. An
	/// unpayable cost books and waits only if it can be stashed; otherwise the goal fails.
	/// </summary>
	private ActionResult ResearchTier(Goal goal)
	{
		if (player.GetCurrentTier() + 1 > (int)maxAllowedTier)
		{
			return ActionResult.Failed;
		}

		if (!player.IsAllowedToResearchTier())
		{
			return ActionResult.Failed;
		}

		var cost = player.GetNextTierResearchCost();
		if (IsAllowedToConsume(cost) && player.StartResearchTier())
		{
			return ActionResult.Completed;
		}
		else if (CanStashResources(cost))
		{
			ReserveResources(goal, cost);
			return ActionResult.Wait;
		}

		return ActionResult.Failed;
	}
	/// <summary>
	/// Counts buildings of friendly players too, across all spawns, not just this player's.
	/// </summary>
	private int GetFriendBuildingCount(BuildingRole role)
	{
		var result = 0;
		foreach (var spawn in The.gameLogic.buildingSpawns)
		{
			if (spawn.building != null && spawn.building.attackable.player.IsFriend(player) && spawn.building.buildingRole == role)
			{
				result ++;
			}
		}
		return result; 
	}

	/// <summary>
	/// Wood never blocks a booking. Crystals do when the booked total would exceed stock by more
	/// than one minute of crystal income, or when income is zero: booked 40, new 50, stock 60 is 30
	/// over; income 20/min gives 1.5, refused; 40/min gives 0.75, allowed.
	/// </summary>
	private bool CanStashResources(GameResources amount)
	{
		var crystalsOver = totalReservedResources[ResourceType.Crystal] + amount[ResourceType.Crystal] - player.Resources[ResourceType.Crystal];
		if (crystalsOver > 0)
		{
			if (currentIncome[ResourceType.Crystal] == 0 || (float) crystalsOver / currentIncome[ResourceType.Crystal] > 1f)
			{
				return false;
			}
		}
		return true;
	}

	private IEnumerator GoalImplementor()
	{ 
		while (true)
		{

			// The delay comes first, so the first step runs one interval after start.
			yield return GoalImplementorDelay;
			GoalImplementStep(); 
		}
	}

	private void GoalImplementStep()
	{
		// Bookings are rebuilt from scratch each step so they match current priorities.
		totalReservedResources.Clear();
		foreach (var pair in reservedResources)
		{
			pair.Value.Clear();
		}

		var actionList = new List<Goal>();
		foreach (var keyValue in goalPriority.Keys)
		{
			actionList.Add(keyValue);
		}
		// Descending priority, so each goal's IsAllowedToConsume sees only bookings made by goals
		// handled before it in this step.
		actionList.Sort((x, y) => (int) Mathf.Sign(goalPriority[y] - goalPriority[x]));

		foreach (var goal in actionList)
		{
			// The list is sorted, so the first zero weight means every later goal is zero too.
			if (goalPriority[goal] < 0.0001f)
			{
				break;
			}

			var result = ActionResult.Failed;
			switch (goal)
			{
				case Goal.Spells:
					result = Spells(goal);
					break;
				case Goal.SpellResearch:
					result = SpellResearch(goal);
					break;
				case Goal.ResourcesWood:
					result = ImproveResources(goal, BuildingRole.WoodGenerator, resourceSpawns);
					break;
				case Goal.UpgradeWood:
					result = ImproveResourcesUpgrade(goal, BuildingRole.WoodGenerator, resourceSpawns);
					break;
				case Goal.ResourcesCrystal:
					result = ImproveResources(goal, BuildingRole.CrystalGenerator, resourceSpawns);
					break;
				case Goal.RallyPoint:
					// Only one friendly rally point is sought; if one exists the goal fails, which
					// zeroes its priority.
					if (GetFriendBuildingCount(BuildingRole.RallyPoint) == 0)
					{
						result = ImproveResources(goal, BuildingRole.RallyPoint, rallySpawns);
					}
					else
					{
						result = ActionResult.Failed;
					}
					break;
				case Goal.DefenceTower:
					result = ImproveResources(goal, BuildingRole.DefenseTower, towerSpawns);
					break;
				case Goal.Units:
					result = BuildUnits(goal);
					break;
				case Goal.WoodUnits:
					result = BuildWoodUnits(goal);
					break;
				case Goal.ResearchTier:
					result = ResearchTier(goal);
					break;
			}

			switch (result)
			{
				case ActionResult.Completed:
					goalPriority[goal] = 0;
					break;
				case ActionResult.Failed:
					CancelReservation(goal);
					goalPriority[goal] = 0;
					failedGoals[goal] ++;
					break;
				case ActionResult.Wait:
					break;
			}
		}
	}

	/// <summary>
	/// Opening phases run in order: wood income, crystal income, tier research, then an endless
	/// attack loop. Each phase ends when its target is met, no slot can grow, or
	/// defaultStrategyEnded is set. Weights are reapplied every pass because a Completed goal drops
	/// to zero.
	/// </summary>
	private IEnumerator Strategy()
	{ 
		Log(">>>>> Wood <<<<");
		var resourceTimer = new Timer(0);
		SetGoalPriority(Goal.ResourcesWood, 1);
		SetGoalPriority(Goal.ResourcesCrystal, 0);
		SetGoalPriority(Goal.ResearchTier, 0);
		SetGoalPriority(Goal.Units, 0);
		SetGoalPriority(Goal.DefenceTower, 0);
		SetGoalPriority(Goal.RallyPoint, 0);
		SetGoalPriority(Goal.WoodUnits, 0.01f);

		Log("Needed wood income = " + neededIncome[ResourceType.Wood]);
		Log("Needed Crystal income = " + neededIncome[ResourceType.Crystal]);

		// do-while, so the wood phase always runs at least one pass.
		do
		{
			CheckReservedSlots();
			SetGoalPriority(Goal.ResourcesWood, 1);
			yield return StrategyReaction;
		}
		while (currentIncome[ResourceType.Wood] < neededIncome[ResourceType.Wood] && !defaultStrategyEnded
			&& CanUpgradeResource(BuildingRole.WoodGenerator, resourceSpawns));
		SetGoalPriority(Goal.ResourcesWood, 0);
		Log("Wood income " + currentIncome[ResourceType.Wood] + "; goals = " + GetTotalPriority());

		Log(">>>>> Crystals <<<<");

		SetGoalPriority(Goal.ResourcesCrystal, neededIncome[ResourceType.Crystal] > 0 ? 1 : 0);

		while (currentIncome[ResourceType.Crystal] < neededIncome[ResourceType.Crystal] && !defaultStrategyEnded
			&& CanUpgradeResource(BuildingRole.CrystalGenerator, resourceSpawns))
		{
			CheckReservedSlots();
			SetGoalPriority(Goal.ResourcesCrystal, 1);
			yield return StrategyReaction;
		}

		SetGoalPriority(Goal.ResourcesCrystal, 0);
		Log("Crystal income = " + currentIncome[ResourceType.Crystal] + "; goals = " + GetTotalPriority());
	
		Log(">>>>> Tier <<<<");

		SetGoalPriority(Goal.ResourcesCrystal, 0);
		SetGoalPriority(Goal.ResourcesWood, 0);

		// Continues while not researching and below the cap, or more than one tier below it. Cap
		// 3.5 at tier 2 with research running: both parts are false, so the phase ends.
		while ((
			(!player.IsTierReserching() && player.GetCurrentTier() < (int)maxAllowedTier)
			|| player.GetCurrentTier() + 1 < (int)maxAllowedTier ) && !defaultStrategyEnded)
		{
			CheckReservedSlots();
			SetGoalPriority(Goal.ResearchTier, 20);
			yield return StrategyReaction;
		}

		SetGoalPriority(Goal.ResearchTier, 0);

		defaultStrategyEnded = true;


		Log(">>>>> Attack <<<<");
		while (true)
		{

			// Re-raised every pass because research or purchases reset them to zero.
			SetGoalPriority(Goal.SpellResearch, 15);
			SetGoalPriority(Goal.Units, 10);

			CheckReservedSlots();
			if (resourceTimer.IsEnded())
			{ 
				// Every 5 seconds the resource weights are rerolled toward whichever income falls
				// further short, with random spikes. Example: a larger crystal gap sets
				// UpgradeWood to 7 at 10% odds (else 0.1) and ResourcesCrystal to 15 at 50% odds
				// (else 1).
				resourceTimer = new Timer(5);

				var needMoreWood = Mathf.Max(0, neededIncome[ResourceType.Wood] - currentIncome[ResourceType.Wood]);
				var needMoreCrystals = Mathf.Max(0, neededIncome[ResourceType.Crystal] - currentIncome[ResourceType.Crystal]);

				if (needMoreCrystals > needMoreWood)
				{
					SetGoalPriority(Goal.UpgradeWood, UnityEngine.Random.value < 0.1 ? 7 : 0.1f);
					SetGoalPriority(Goal.ResourcesCrystal, UnityEngine.Random.value < 0.5 ? 15 : 1);
				}
				else if (needMoreWood > needMoreCrystals)
				{
					SetGoalPriority(Goal.ResourcesWood, UnityEngine.Random.value < 0.5 ? 15 : 1);
					SetGoalPriority(Goal.ResourcesCrystal, UnityEngine.Random.value < 0.1 ? 5 : 0.1f);
				}
				else
				{
					SetGoalPriority(Goal.UpgradeWood, 0);
					SetGoalPriority(Goal.ResourcesWood, UnityEngine.Random.value < 0.3 ? 15 : 0.25f);
					SetGoalPriority(Goal.ResourcesCrystal, UnityEngine.Random.value < 0.3 ? 15 : 0.5f);
					SetGoalPriority(Goal.RallyPoint, UnityEngine.Random.value < 0.1 ? 15 : 0.25f);
					SetGoalPriority(Goal.DefenceTower, UnityEngine.Random.value < 0.1 ? 15 : 0.5f);
				}
			}


			yield return StrategyReaction;
		}
	}

	/// <summary>
	/// Both lists hold only spawns that can never take a generator. Towers are ordered from own
	/// base outward; rally points are ordered by x-distance from the 40% point, and gaps under 0.5
	/// round to zero and compare equal.
	/// </summary>
	private void SelectSpecialSlots()
	{
		towerSpawns = new List<BuildingSpawn>();
		rallySpawns = new List<BuildingSpawn>();

		var middleList = new List<BuildingSpawn>(The.gameLogic.buildingSpawns);

		middleList.Sort((x, y) => NearBase(x).CompareTo(NearBase(y)));

		foreach (var spawn in middleList)
		{
			if (!spawn.IsAllowedToBuidSometimes(BuildingRole.CrystalGenerator, player) &&
				!spawn.IsAllowedToBuidSometimes(BuildingRole.WoodGenerator, player) &&
				spawn.IsAllowedToBuidSometimes(BuildingRole.DefenseTower, player) 
				)
			{
				towerSpawns.Add(spawn);
			}
		}
		middleList.Sort((x, y) => Mathf.RoundToInt(InMiddle(x) - InMiddle(y)));
		foreach (var spawn in middleList)
		{
			if (!spawn.IsAllowedToBuidSometimes(BuildingRole.CrystalGenerator, player) &&
				!spawn.IsAllowedToBuidSometimes(BuildingRole.WoodGenerator, player) &&
				spawn.IsAllowedToBuidSometimes(BuildingRole.RallyPoint, player) 
				)
			{
				rallySpawns.Add(spawn);
			}
		}
	}

	/// <summary>
	/// Counts own wood and crystal generators plus empty kept slots per role, and drops kept slots
	/// that now hold any building. It then flips empty kept slots until woods equals crystals or
	/// exceeds them by one. Woods 4 and crystals 1 flips one wood slot to 3 and 2, and 2+1 &gt;= 3
	/// stops.
	/// </summary>
	private void CheckReservedSlots()
	{
		var woods = 0;
		var crystals = 0;
 
		foreach (var spawn in resourceSpawns)
		{
			if (spawn.building != null && spawn.building.attackable.player == player)
			{
				switch (spawn.building.buildingRole)
				{
					case BuildingRole.WoodGenerator:
						woods ++;
						break;
					case BuildingRole.CrystalGenerator:
						crystals ++;
						break;
				}
			}
		}
		// Iterates a copy of the keys because entries are removed inside the loop.
		var toRemove = new List<BuildingSpawn>(reservedSlots.Keys);
		foreach (var spawn in toRemove)
		{
			if (spawn.building != null)
			{
				reservedSlots.Remove(spawn);
				continue;
			}
			switch (reservedSlots[spawn])
			{
				case BuildingRole.WoodGenerator:
					woods ++;
					break;
				case BuildingRole.CrystalGenerator:
					crystals ++;
					break;
			}
		}
		 

		if (woods < crystals)
		{
			var removalList = new List<BuildingSpawn>(reservedSlots.Keys);
			foreach (var spawn in removalList)
			{
				if (spawn.building == null && reservedSlots[spawn] == BuildingRole.CrystalGenerator)
				{
					Log("Unreserving for wood use " + spawn);
					reservedSlots[spawn] = BuildingRole.WoodGenerator;
					woods++;
					crystals--;
					if (woods >= crystals)
					{
						break;
					}
				}
			}
		}


		if (crystals + 1 < woods)
		{
			var removalList = new List<BuildingSpawn>(reservedSlots.Keys);
			foreach (var spawn in removalList)
			{

				if (spawn.building == null && reservedSlots[spawn] == BuildingRole.WoodGenerator)
				{
					Log("Unreserving for crystals use " + spawn);
					reservedSlots[spawn] = BuildingRole.CrystalGenerator;
					woods--;
					crystals++;
					if (crystals + 1 >= woods)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets resourceSpawns, then greedily keeps free generator slots near own spawn so the
	/// wood-to-crystal max income approaches config.WoodCrystalsRatio.
	/// </summary>
	private void ReserveResourceSlots()
	{
		var middleList = new List<BuildingSpawn>(The.gameLogic.buildingSpawns);

		middleList.Sort((x, y) => NearBase(x).CompareTo(NearBase(y)));
		resourceSpawns = new List<BuildingSpawn>(middleList);
		var woodSpawns = new List<BuildingSpawn>();
		var crystallSpawns = new List<BuildingSpawn>();
		var allSpawns = new List<BuildingSpawn>();

		middleList.Sort((x, y) => Mathf.RoundToInt(Vector3.Distance(x.transform.position, player.DefaultSpawn.transform.position) -
		                                           Vector3.Distance(y.transform.position, player.DefaultSpawn.transform.position)));

		foreach (var spawn in middleList)
		{
			// Only spawns within half the graph width of own spawn are considered.
			var position = Vector3.Distance(spawn.transform.position, player.DefaultSpawn.transform.position) / player.MobGraph.GetGraphWidth();
			if (position > 0.5f)
			{
				continue;
			}
			if (CanUseGenrator(spawn, BuildingRole.WoodGenerator))
			{
				woodSpawns.Add(spawn);
			}
			if (CanUseGenrator(spawn, BuildingRole.CrystalGenerator))
			{
				crystallSpawns.Add(spawn);
			}
			if (CanUseGenrator(spawn, BuildingRole.WoodGenerator) || CanUseGenrator(spawn, BuildingRole.CrystalGenerator))
			{
				allSpawns.Add(spawn);
			}
		}
		 
		// Ties keep the earlier candidate, so equal crystal fits pick the nearest spawn and, after
		// reversal, equal wood fits pick the farthest.
		woodSpawns.Reverse();
		var foundWood = 0;
		var foundCrystals = 0;

		// Starts from the max income of buildings this player already owns.
		foreach (var spawn in resourceSpawns)
		{
			if (spawn.building != null && spawn.building.attackable.player == player)
			{
				foundWood += spawn.GetMaxIncome(spawn.building.buildingKind, player)[ResourceType.Wood];
				foundCrystals += spawn.GetMaxIncome(spawn.building.buildingKind, player)[ResourceType.Crystal];
			}
		}

		// Up to 100 rounds, each keeping the one slot and role with the smallest |log(ratio /
		// target)|, so being twice over or under the target is equally bad. With target 2 and
		// nothing owned, a 10-income wood slot gives 10/1, delta log 5 ≈ 1.61. A crystal slot
		// gives log 0, which is infinite and never wins. Next, a 5-income crystal slot gives 10/5
		// = 2, delta 0. Rounds with no free slot change nothing.
		for (var loop = 0; loop < 100; loop++)
		{
			var bestRole = BuildingRole.None;
			BuildingSpawn bestSpawn = null;
			float bestFit = float.PositiveInfinity;

			foreach (var spawn in crystallSpawns)
			{
				if (reservedSlots.ContainsKey(spawn))
				{
					continue;
				}
				var income = spawn.GetMaxIncome(player.GetBuildingKind(BuildingRole.CrystalGenerator), player)[ResourceType.Crystal];
				var newRatio = ((float)foundWood / (foundCrystals + income));
				var delta = Mathf.Abs(Mathf.Log(newRatio / config.WoodCrystalsRatio));
				if (delta < bestFit)
				{
					bestFit = delta;
					bestRole = BuildingRole.CrystalGenerator;
					bestSpawn = spawn;
				}
			}
			foreach (var spawn in woodSpawns)
			{
				if (reservedSlots.ContainsKey(spawn))
				{
					continue;
				}
				var income = spawn.GetMaxIncome(player.GetBuildingKind(BuildingRole.WoodGenerator), player)[ResourceType.Wood];
				var newRatio = ((float)(foundWood + income) / (1 + foundCrystals));
				var delta = Mathf.Abs(Mathf.Log(newRatio / config.WoodCrystalsRatio));
				if (delta < bestFit)
				{
					bestFit = delta;
					bestRole = BuildingRole.WoodGenerator;
					bestSpawn = spawn;
				}
			}
			if (bestSpawn != null)
			{
				var income = bestSpawn.GetMaxIncome(player.GetBuildingKind(bestRole), player);
				reservedSlots.Add(bestSpawn, bestRole);
				foundWood += income[ResourceType.Wood];
				foundCrystals += income[ResourceType.Crystal];
				Log("Adding  " + bestRole + " " + foundWood + " / " + foundCrystals + " delta = " + bestFit);
			}
		}

		// Crystal-capable slots the greedy rounds left free are kept for crystals.
		foreach (var spawn in crystallSpawns)
		{
			if (reservedSlots.ContainsKey(spawn))
			{
				continue;
			}
			Log("Default reservation " + spawn + " for crystals");
			reservedSlots.Add(spawn, BuildingRole.CrystalGenerator);
			foundCrystals ++;
		}

		foreach (var pair in reservedSlots)
		{
			Log("Reserved " + pair.Key + " for " + pair.Value);
		}
	}

	private bool CanUseGenrator(BuildingSpawn spawn, BuildingRole buildingRole)
	{
		return spawn.IsAllowedToBuidSometimes(buildingRole, player) && spawn.building == null;
	}

	/// <summary>
	/// Current tier 2 gives 3.5, enabling tier 3 research and all tier 3 monsters; SetTier clamps
	/// it further.
	/// </summary>
	private void AllowNextTier()
	{
		SetTier(player.GetCurrentTier() + 1.5f);
		autoResearchNextTier = true;
	}

	/// <summary>
	/// Full tiers are added while tier &lt;= toTier; for a whole toTier only the first monster of
	/// that last tier is added. (1, 2.5) returns all of tiers 1 and 2, while (1, 2) returns tier 1
	/// plus the first of tier 2. The list is reversed so the highest tiers come first.
	/// </summary>
	private List<MonsterKind> GetTierMonsters(float fromTier, float toTier)
	{
		var result = new List<MonsterKind>();
		for (var tier = (int)(fromTier); tier <= toTier + 0.0001f; tier ++)
		{
			foreach (var monster in TiersSetup.Monsters[player.Race][tier])
			{
				result.Add(monster);
				if (Math.Abs(tier - toTier) < 0.0001f)
				{
					break;
				}
			}
		}
		result.Reverse();
		return result;
	}

	private void SetTier(float tier)
	{
		// Capped by config.MaxAllowedTier and by half a tier above player.MaxTier, never below 1.
		tier = Mathf.Clamp(tier, 1, Mathf.Min(config.MaxAllowedTier, player.MaxTier + 0.5f));
		// buildMonsters is null before the first call, so the first call always fills the lists.
		if (Math.Abs(maxAllowedTier - tier) < 0.0001f && buildMonsters != null)
		{
			return;
		}
		maxAllowedTier = tier;

		// With tier 3.5 and current tier 2, fromTier is 3, so targetMonsters is all of tier 3;
		// before any tier is reached, the lower bound is 1.
		var fromTier = Mathf.Clamp(tier - 0.5f, player.GetCurrentTier() > 0 ? 2 : 1, player.MaxTier);

		tier = Mathf.Max(fromTier, tier);

		Log("fromTier = " + fromTier + " to " + tier);
		targetMonsters = GetTierMonsters(fromTier, tier);
		allMonsters = GetTierMonsters(1, tier);
		buildMonsters = GetTierMonsters(1, tier);


		// Base 50 wood per minute plus, per target monster, its level-1 cost paid once per build
		// time plus cooldown: 30 crystals with 10 s build and 20 s cooldown adds 30*60/30 = 60
		// crystals per minute.
		neededIncome = new GameResources();
		neededIncome.Increase(ResourceType.Wood, 50);
		neededResources = new GameResources();
		foreach (var monster in targetMonsters)
		{
			Log("Target monster = " + monster);
			var levelConfig = MonstersSetup.GetMonsterLevelConfig(monster, 1);
			foreach (var cost in levelConfig.BuyCost)
			{
				neededIncome.Increase(cost.Key, (int)(cost.Value * 60 / (levelConfig.BuildTime + levelConfig.BuildCooldown)));
				neededResources.Increase(cost.Key, cost.Value);
			}
		}

		Log("neededIncome = " + neededIncome);
		Log("neededResources = " + neededResources);
		Log("allMonsters = " + allMonsters.Count);
	}

	/// <summary>
	/// Current tier 2 gives 2.5, so ResearchTier fails until the cap is raised again.
	/// </summary>
	private void CancelTransition()
	{
		SetTier(Mathf.Clamp(player.GetCurrentTier() + 0.5f, 1.5f, player.MaxTier ));
	}

	private IEnumerator CheckTier()
	{ 
		while (true)
		{
			// The only place currentIncome is refreshed.
			currentIncome = GetEstimatedResourceGenerationPerMinute();

			// Keeps the cap at or above a tier already reached, e.g. tier 3 under a 2.5 cap
			// becomes 3.5.
			if (maxAllowedTier < player.GetCurrentTier())
			{
				SetTier(player.GetCurrentTier() + 0.5f);
			}

			if (defaultStrategyEnded && player.IsAllowedToResearchTier())
			{
				var nextTierResearchCost = player.GetNextTierResearchCost();
				if (autoResearchNextTier && (int)maxAllowedTier > player.GetCurrentTier() )
				{
					SetGoalPriority(Goal.ResearchTier, 20);
				}

				if (player.GetCurrentTier() >= 2)
				{
					// From tier 2 on, crystals above one round of target units plus the next
					// tier's cost, or income over 1.5 times the need, allow the next tier when the
					// cooldown has ended and no research is running.
					if (player.Resources[ResourceType.Crystal] > neededResources[ResourceType.Crystal] + nextTierResearchCost[ResourceType.Crystal] ||
						currentIncome[ResourceType.Crystal] > neededIncome[ResourceType.Crystal] * 1.5f)
					{ 
						if (changeStrategyTimer.IsEnded() && !player.IsTierReserching())
						{
							Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> I am rich");
							AllowNextTier();

							changeStrategyTimer = new Timer(30f);  
						}
					}
				}

			}

			// Falling behind the enemy's tier ends the opening and raises the cap without checking
			// the cooldown.
			if (player.GetCurrentTier() < enemy.GetCurrentTier())
			{
				defaultStrategyEnded = true;
				AllowNextTier();
				changeStrategyTimer = new Timer(30f);
			}

			// Holding over 40% median field while losing on dead cost also raises the cap.
			if (player.MedianOwnedField > 0.4f && player.LosingDeadCost &&
				changeStrategyTimer.IsEnded())
			{
				Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Losing advantage!");
				defaultStrategyEnded = true;
				AllowNextTier();
				changeStrategyTimer = new Timer(30f);
			}

			// Losing field, army power and damage together pulls the cap back to current tier plus
			// half, if it is higher, with a 15 second cooldown.
			if (player.LosingField && player.LosingArmyPower && player.LosingTakenDamage)
			{
				if (maxAllowedTier > player.GetCurrentTier() + 0.5f && changeStrategyTimer.IsEnded())
				{
					changeStrategyTimer = new Timer(15f);
					Log("CancelTransition!!");
					CancelTransition();
				}
			}

			yield return NextTierCheckDelay;
		}
	}

	/// <summary>
	/// Sets the crystal and wood amount the Spells goal books; since Spells always waits, its
	/// weight of 15 stays until something else changes it.
	/// </summary>
	public void ReserveForSpells(GameResources reserved)
	{
		reserverForSpells = new GameResources(reserved);
		reserverForSpells[ResourceType.Energy] = 0;
		SetGoalPriority(Goal.Spells, 15);
	}

	/// <summary>
	/// Books again every step because GoalImplementStep clears all bookings first.
	/// </summary>
	private ActionResult Spells(Goal goal)
	{
		if (CanStashResources(reserverForSpells))
		{
			ReserveResources(goal, reserverForSpells);
		}
		return ActionResult.Wait;
	}

	/// <summary>
	/// A cap of 2.5 admits spells of tier 2 and below; spells already listed are ignored.
	/// </summary>
	public void AllowSkirmishSpell(SpellKind spellKind)
	{
		if (!targetSpells.Contains(spellKind) && TiersSetup.GetSpellTier(player.Race, spellKind) <= Mathf.FloorToInt(maxAllowedTier))
		{
			Log("Allow " + spellKind + " Already researched: " + player.IsSpellResearched(spellKind));
			targetSpells.Add(spellKind);
		}
	}

	/// <summary>
	/// Starts the first researchable spell it can pay for; otherwise it books costs of those it may
	/// stash and waits.
	/// </summary>
	private ActionResult SpellResearch(Goal goal)
	{
		foreach (var spellKind in targetSpells)
		{
			if (player.IsAllowedToResearchSpell(spellKind))
			{
				var cost = SpellsSetup.GetSpellConfig(spellKind).ResearchCost;
				if (IsAllowedToConsume(cost) && player.ResearchSpell(spellKind, true))
				{
					Log("Researching " + spellKind);
					return ActionResult.Completed;
				}
				else if (CanStashResources(cost))
				{
					ReserveResources(goal, cost);
				}
			}
		}
		return ActionResult.Wait;
	}


	/// <summary>
	/// Base priority is the monster's tier, plus up to 2 for support or anti-air units scaled by
	/// the shortfall below 1. Support satisfaction 0.25 adds 1.5. Every monster then loses up to 1
	/// by the distance between its crystal cost over current wood and the player's crystal-to-wood
	/// stock. The result is written back into buildMonsters in descending order.
	/// </summary>
	private IEnumerator CheckUnitPriority()
	{
		while (true)
		{
			var supportSatisfaction = GetSupportSatisfaction();
			var antiAirSatisfaction = GetAntiAirSatisfaction();

			var priority = new Dictionary<MonsterKind, float>();
			foreach (var unit in buildMonsters)
			{
				priority.Add(unit, TiersSetup.GetMonsterTier(player.Race, unit));
			}

			if (supportSatisfaction < 1)
			{
				foreach (var unit in allMonsters)
				{
					if (TacticSetup.SupportUnits.ContainsKey(unit))
					{
						priority[unit] += 2 * (1 - supportSatisfaction);
					}
				}
			}

			if (antiAirSatisfaction < 1)
			{
				foreach (var unit in allMonsters)
				{
					if (TacticSetup.AntiAirUnits.ContainsKey(unit))
					{
						priority[unit] += 2 * (1 - antiAirSatisfaction);
					}
				}
			}

			// Skipped when wood is zero, since both ratios divide by it.
			if (player.Resources[ResourceType.Wood] > 0)
			{
				var ourResourceRatio = (float)player.Resources[ResourceType.Crystal] / player.Resources[ResourceType.Wood];
				foreach (var monster in allMonsters)
				{
					var cost = player.GetMonsterBuyCost(monster);

					var monsterResourceRatio = (float) cost[ResourceType.Crystal]/ player.Resources[ResourceType.Wood]; 
					priority[monster] -= Mathf.Clamp01(Mathf.Abs(monsterResourceRatio - ourResourceRatio));
				}
			}



			buildMonsters.Clear();
			var priorityList = new List<MonsterKind>(priority.Keys);
			priorityList.Sort((x, y) => (int) Mathf.Sign(priority[y] - priority[x]));
			foreach (var monster in priorityList)
			{
				buildMonsters.Add(monster);
			}
			yield return UnitPriorityCheckDelay;
		}
	}

	/// <summary>
	/// Support weight of own non-hero units over HP of own non-hero ground units outside the
	/// support table; infinity when there are none, so no bonus applies.
	/// </summary>
	private float GetSupportSatisfaction()
	{
		var enemyHitPoints = 0f;
		var friendsSupport = 0f;
		foreach (var attackable in The.Cells.GetAllUnits())
		{
			if (attackable.monster != null && !attackable.monster.IsHero && player.IsFriend(attackable.player))
			{
				if (TacticSetup.SupportUnits.ContainsKey(attackable.monster.MonsterKind))
				{
					friendsSupport += TacticSetup.SupportUnits[attackable.monster.MonsterKind];
				}
				else if (!attackable.IsFlying() )
				{
					enemyHitPoints += attackable.HP;
				}
			}
		}
		if (enemyHitPoints > 0.0001f)
		{
			return friendsSupport / enemyHitPoints;
		}
		return float.PositiveInfinity;
	}
	/// <summary>
	/// Own anti-air weight scaled by HpPercent over enemy flying HP; infinity when no enemy flies.
	/// </summary>
	private float GetAntiAirSatisfaction()
	{
		var enemyAirPoints = 0f;
		var friendsAntiAir = 0f;
		foreach (var attackable in The.Cells.GetAllUnits())
		{
			if (attackable.monster != null)
			{
				if (player.IsEnemy(attackable.player) && attackable.IsFlying())
				{
					enemyAirPoints += attackable.HP; 
				}
				if (player.IsFriend(attackable.player) && TacticSetup.AntiAirUnits.ContainsKey(attackable.monster.MonsterKind))
				{
					friendsAntiAir += TacticSetup.AntiAirUnits[attackable.monster.MonsterKind] * attackable.HpPercent;
				}
			}
		}
		if (enemyAirPoints > 0.0001f)
		{
			return friendsAntiAir / enemyAirPoints;
		}
		return float.PositiveInfinity;
		 
	}


}
