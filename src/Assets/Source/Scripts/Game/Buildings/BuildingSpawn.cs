/*
 * Manages one building slot. It decides whether a player may put a given role here, creates the
 * building either directly or after a server round trip, and tracks how much of the slot's limited
 * wood and crystal supply its generator has produced. OnCreate must run first, because it fills
 * the limit and produced-amount maps that the resource checks read, and it also places any preset
 * building. Build and ImmediateBuild both go through AddBuilding, which on a network client asks
 * the server to reserve the slot before AddBuildingRaw spawns the building. OnBuildingDie later
 * frees the slot.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class BuildingSpawn : Spawn
{
	/// <summary>
	/// Default supply for this slot. OnCreate copies it into resourceLimitMap, and ResourceLeft
	/// reads only that map, so later edits to this object have no effect.
	/// </summary>
	public ResourceConfig resourceLimit = new ResourceConfig()
	{
		Wood = 9000,
		Crystals = 3000
	};
	
	/// <summary>
	/// An empty list means any non-Main role of the player's race is allowed, as decided in
	/// IsAllowedToBuidSometimes.
	/// </summary>
	public List<BuildingRole> AllowedBuildings;
	public Player InitialPlayer;
	/// <summary>
	/// Preset role that OnCreate uses when InitialBuildingExact is Unknown. A slot preset with Main
	/// never accepts a player-chosen building.
	/// </summary>
	public BuildingRole InitialBuilding;
	/// <summary>
	/// When not Unknown, this wins over InitialBuilding, and the MaxHP and InitialHP overrides are
	/// not applied on this path.
	/// </summary>
	public BuildingKind InitialBuildingExact;
	/// <summary>
	/// Zero keeps the prefab's value. Both HP fields apply only on the role-preset path, and MaxHP
	/// is ignored for a campaign computer Main building.
	/// </summary>
	public int InitialHP;
	public int MaxHP;
	
	/// <summary>
	/// OnCreate turns this list into buildingLevelLimit, and a later entry for the same kind
	/// overwrites an earlier one.
	/// </summary>
	public List<BuildingLevelLimit> BuildingLevelLimit;
	
	internal PlayerClass player;
	internal Building building;
	internal Dictionary<ResourceType, int> resourceLimitMap = new Dictionary<ResourceType, int>();
	/// <summary>
	/// OnCreate gives every ResourceType a zero entry here, so AddResourceGenerated can use +=
	/// without checking for the key.
	/// </summary>
	internal Dictionary<ResourceType, float> ResourceGenerated = new Dictionary<ResourceType, float>();
	internal Dictionary<BuildingKind, int> buildingLevelLimit = new Dictionary<BuildingKind, int>();
	/// <summary>
	/// Negative infinity stands for never destroyed, so Time.time minus this value is infinite.
	/// </summary>
	internal float lastDieTime = float.NegativeInfinity;
	internal SmallBuildPanel listener;
	
	//Network
	private Dictionary<int,bool> ServerReply = new Dictionary<int, bool>();
	
	/// <summary>
	/// Shared by all spawns, so tags built in AddBuildingRaw differ even when the prefab and player
	/// names are the same.
	/// </summary>
	private static int buildingCount = 0;
	/// <summary>
	/// Post-incremented and shared across spawns, so each request from this process gets its own
	/// number: 0, then 1, and so on.
	/// </summary>
	private static int globalRequestNumber = 0;

	/// <summary>
	/// Adds an occupancy check: a slot that holds a building refuses every role until OnBuildingDie
	/// clears it.
	/// </summary>
	public bool IsAllowedToBuidNow(BuildingRole buildingRole, PlayerClass player)
	{
		if (building != null)
		{
			return false;
		}
		else
		{
			return IsAllowedToBuidSometimes(buildingRole, player);
		}
	}
	
	public bool IsAllowedToBuidSometimes(BuildingRole buildingRole, PlayerClass player)
	{
		// Rejects integers cast to BuildingRole that match no member.
		if (!Enum.IsDefined(typeof(BuildingRole), buildingRole))
		{
			return false;
		}
		
		if (!IsAllowedToBuid(player))
		{
			return false;
		}
		
		// A slot preset with Main refuses every role, even after that building is gone.
		if (InitialBuilding == BuildingRole.Main)
		{
			return false;
		}
		
		switch (buildingRole)
		{
			// A generator is refused once the slot's supply of its resource is used up, so a
			// depleted slot cannot be rebuilt as the same generator.
			case BuildingRole.WoodGenerator:
				if (!ResourceCanBeGenerated(ResourceType.Wood))
				{
					return false;
				}
				break;
			case BuildingRole.CrystalGenerator:
				if (!ResourceCanBeGenerated(ResourceType.Crystal))
				{
					return false;
				}
				break;
		}
		
		// With no explicit list, the role is mapped to the player's kind and its level 1 config
		// decides: the role is allowed only if it is not Main and its unit race matches the
		// player's race.
		if (AllowedBuildings.Count == 0)
		{
			BuildingKind buildingKind = player.GetBuildingKind(buildingRole);
			BuildingLevelConfig buildingLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, 1);
			return buildingLevelConfig.BuildingRole != BuildingRole.Main &&
					buildingLevelConfig.UnitLevelConfig.Race == player.Race;
		}
		
		return AllowedBuildings.Contains(buildingRole);
	}
	
	public override void OnCreate()
	{
		foreach (ResourceType resourceType in Enum.GetValues(typeof (ResourceType)))
		{
			ResourceGenerated[resourceType] = 0;
		}

		foreach (KeyValuePair<ResourceType, int> resourceTypeIntPair in resourceLimit.Resources)
		{
			resourceLimitMap[resourceTypeIntPair.Key] = resourceTypeIntPair.Value;
		}
		
		foreach (BuildingLevelLimit buildingLevelPair in BuildingLevelLimit)
		{
			buildingLevelLimit[buildingLevelPair.building] = buildingLevelPair.limit;
		}
		
		// The exact-kind preset wins over the role preset. In both cases only the owning side
		// builds it, for free and at once, and the other peers receive it through the
		// configuration RPC in AddBuildingRaw.
		if (InitialBuildingExact != BuildingKind.Unknown)
		{
			if (InitialPlayer == Player.Unknown)
			{
				Debug.LogError("Failed to construct initial building without a player at slot " + name);
				return;
			}
			
			if (GetInitialPlayer().IsOwner)
			{
				AddBuildingRaw(InitialBuildingExact, GetInitialPlayer(), false, true);
			}
		}
		else if (InitialBuilding != BuildingRole.Unknown)
		{
			if (InitialPlayer == Player.Unknown)
			{
				Debug.LogError("Failed to construct initial building without a player at slot " + name);
				return;
			}
			
			PlayerClass player = GetInitialPlayer();
			
			if (player.IsOwner)
			{
				AddBuildingRaw(player.GetBuildingKind(InitialBuilding), player, false, true);
				// In campaign levels, the computer's Main building takes its HP and armor from the
				// campaign config, indexed by the current level. Otherwise a nonzero MaxHP
				// replaces the maximum.
				if (Session.GameType == GameType.Campaign && this.player.player == Player.Computer && this.building.buildingRole == BuildingRole.Main)
				{
					building.attackable.SetMaxHpCinematic(Session.CurrentCampaignConfig.ComputerMainHP.GetValue(Session.CurrentLevel.Index));
					building.attackable.SetArmor(Session.CurrentCampaignConfig.ComputerMainArmor.GetValue(Session.CurrentLevel.Index));
				}
				else if (MaxHP != 0)
				{
					building.attackable.SetMaxHpCinematic(MaxHP);
				}

				if (InitialHP != 0)
				{
					building.attackable.HP = InitialHP;
				}
			}
		}

		// The listener is created after the preset building, so the ListenerAddBuilding call made
		// during that construction finds no listener and does nothing.
		listener = The.gameLogic.gui.CreateBuildingSpawnListener(this);
	}
	
	private PlayerClass GetInitialPlayer()
	{
		// In network games, the Human and Computer sides map to the two network players, and any
		// other value throws.
		if (NetworkLogic.IsNetworkGame())
		{
			switch (InitialPlayer)
			{
				case Player.Human:
					return The.Players.Network1;
				case Player.Computer:
					return The.Players.Network2;
				default:
					throw new Exception("Unknown initial player in multiplayer " + InitialPlayer);
			}
		}
		else
		{
			return The.Players.GetPlayer(InitialPlayer);
		}
	}
	
	/// <summary>
	/// Skips the allowance checks and the cost, and finishes construction at once.
	/// </summary>
	public void ImmediateBuild(BuildingRole buildingKind, PlayerClass player)
	{
		AddBuilding(buildingKind, player, false, true);
	}

	public void Build(BuildingRole buildingRole, PlayerClass player)
	{
		if (IsAllowedToBuidNow(buildingRole, player))
		{
			AddBuilding(buildingRole, player, true, false);
		}
		else
		{
			Debug.LogError("Building: " + buildingRole + " Is not Allowed To Buid. building = " + building);
		}
	}
	
	private void AddBuilding(BuildingRole buildingRole, PlayerClass newPlayer, bool consumeResources, bool immediate)
	{
		BuildingKind buildingKind = newPlayer.GetBuildingKind(buildingRole);
		
		// A client must get the server's approval before spawning, while the host or a local game
		// spawns straight away.
		if (NetworkLogic.IsClient())
		{
			StartCoroutine(AddBuildingClient(buildingKind, newPlayer, consumeResources, immediate));
		}
		else
		{
			AddBuildingRaw(buildingKind, newPlayer, consumeResources, immediate);
		}
	}
	
	/// <summary>
	/// Pays the cost, hides the slot locally, sends a numbered request to the server and checks
	/// ServerReply each frame until the matching answer arrives. On approval it spawns without
	/// charging again. On refusal it refunds a cost it has paid.
	/// </summary>
	private IEnumerator AddBuildingClient(BuildingKind buildingKind, PlayerClass newPlayer, bool consumeResources, bool immediate)
	{
		BuildingConfig buildingConfig = BuildingsSetup.GetBuildingConfig(buildingKind);
		if (consumeResources)
		{
			// If the player cannot pay, nothing is sent and the slot stays visible.
			if (!newPlayer.Consume(buildingConfig.ConstructionCost))
			{
				yield break;
			}
		}
			
		slot.SetEnabledLocal(false);
		
		int requestNumber = globalRequestNumber++;
		networkView.RPC("TryConstructBuildingRPC", RPCMode.Server, (int)buildingKind, newPlayer.NetworkPlayer, requestNumber);
		while (!ServerReply.ContainsKey(requestNumber))
		{
			yield return null;
		}

		if (ServerReply[requestNumber])
		{
			AddBuildingRaw(buildingKind, newPlayer, false, immediate);
		}
		else if(consumeResources)
		{
			newPlayer.Increase(buildingConfig.ConstructionCost);
		}
	}

	/// <summary>
	/// Runs on the server. The first request for an enabled slot wins and disables the slot, so
	/// later requests get false until the slot is enabled again.
	/// </summary>
	[RPC]
	private void TryConstructBuildingRPC(int buildingKind, NetworkPlayer newPlayer, int requestNumber)
	{
		if (slot.Enabled)
		{
			networkView.RPC("AddBuildingReply", newPlayer, requestNumber, true);
			slot.SetEnabledLocal(false);
		}
		else
		{
			networkView.RPC("AddBuildingReply", newPlayer, requestNumber, false);
		}
	}
	
	/// <summary>
	/// Stores the server's answer for the coroutine waiting on this number. Dictionary.Add throws
	/// if the same number arrives twice.
	/// </summary>
	[RPC]
	private void AddBuildingReply(int requestNumber, bool result)
	{
		ServerReply.Add(requestNumber, result);
	}
	
	/// <summary>
	/// Spawns and configures the building on this peer, mirrors the configuration to the other
	/// peers, starts or completes construction, then hides the slot on every peer. The level used
	/// is the player's current construction level for this kind.
	/// </summary>
	private void AddBuildingRaw(BuildingKind buildingKind, PlayerClass newPlayer, bool consumeResources, bool immediate)
	{
		player = newPlayer;
		
		BuildingPrefabConfig buildingPrefabConfig = PrefabLibrary.GetBuildingPrefabConfig(buildingKind);
		BuildingConfig buildingConfig = BuildingsSetup.GetBuildingConfig(buildingKind);
		int buildingConstructionLevel = GameLogic.GetBuildingConstructionLevel(buildingKind, newPlayer);
		BuildingLevelConfig buildingLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, buildingConstructionLevel);
		
		// If payment fails, the method returns before anything is spawned.
		if (consumeResources)
		{
			if (!newPlayer.Consume(buildingConfig.ConstructionCost))
			{
				return;
			}
		}
		
		Transform buildingTransform = NetworkLogic.NetworkInstantiate(buildingPrefabConfig.transform);
		building = buildingTransform.GetComponent<Building>();
		
		Vector3 position = new Vector3(0, 0, buildingConfig.Zoffset);
		
		// Example: prefab name Tower, player name P1 and counter value 3 give the tag TowerP13.
		buildingCount += 1;
		string tag = buildingPrefabConfig.transform.name + player.Name + buildingCount;
		
		building.ConfigureBuilding(player, tag, buildingPrefabConfig, buildingConfig, buildingLevelConfig, position, slot.Node, immediate, buildingConstructionLevel);
			
		if(NetworkLogic.IsNetworkGame())
		{
			// The other peers get the node Id rather than the node, plus the same tag, so their
			// copy matches this one.
			building.networkView.RPC("ConfigureBuildingRPC", RPCMode.Others, newPlayer.NetworkPlayer, tag, (int)buildingKind, position, slot.Node.Id, immediate, buildingConstructionLevel);
		}
		
		if (immediate)
		{
			building.ImmediateBuild();
		}
		else
		{
			building.StartBuilding();
		}
		
		slot.SetEnabled(false);
		
		ListenerAddBuilding(buildingKind);
	}
	
	/// <summary>
	/// Called when the building is destroyed: it empties the slot, records the time and shows the
	/// slot again on this peer only.
	/// </summary>
	public void OnBuildingDie()
	{
		building = null;
		lastDieTime = Time.time;
		slot.SetEnabledLocal(true);
	}
	
	/// <summary>
	/// Returns the mission maximum capped by this slot's limit. A missing limit, or one of 0 or
	/// less, means no cap. Example: mission maximum 5 and limit 3 give 3.
	/// </summary>
	public int GetBuildingMaxLevelForScene(BuildingKind buildingKind, PlayerClass player)
	{
		int level = GameLogic.GetBuildingMaxLevelForMission(buildingKind, player);
		if (buildingLevelLimit.ContainsKey(buildingKind) && buildingLevelLimit[buildingKind] > 0)
		{
			return Mathf.Min(buildingLevelLimit[buildingKind], level);
		}
		else
		{
			return level;
		}
	}
	
	public GameResources GetBuildingConstructionCost(BuildingRole role, PlayerClass player)
	{
		BuildingKind buildingKind = player.GetBuildingKind(role);
		BuildingConfig buildingConfig = BuildingsSetup.GetBuildingConfig(buildingKind);
		return buildingConfig.ConstructionCost;
	}
	
	/// <summary>
	/// Returns the limit minus the amount produced, or 0 when the slot has no limit for the
	/// resource, which makes the matching generator unbuildable.
	/// </summary>
	public float ResourceLeft(ResourceType resType)
	{
		if (!resourceLimitMap.ContainsKey(resType))
		{
			return 0f;
		}
		return resourceLimitMap[resType] - ResourceGenerated[resType];
	}
	
	/// <summary>
	/// A building must be present. After the amount is added, a generator whose resource has run
	/// out plays the depletion sound for the local owner, notifies the listener and is destroyed.
	/// </summary>
	public void AddResourceGenerated(ResourceType resType, float value)
	{
		ResourceGenerated[resType] += value;
		
		switch (building.buildingRole)
		{
			case BuildingRole.WoodGenerator:
				if (!ResourceCanBeGenerated(ResourceType.Wood))
				{
					if (building.attackable.player == The.Players.Local)
					{
						The.gameLogic.soundQueue.Add(The.gameLogic.raceSoundsMap[building.attackable.player.Race].WoodDepleted, null, 20);
					}
					DepletedResources(BuildingRole.WoodGenerator);
					building.Die(true);
				}
				break;
			case BuildingRole.CrystalGenerator:
				if (!ResourceCanBeGenerated(ResourceType.Crystal))
				{
					if (building.attackable.player == The.Players.Local)
					{
						The.gameLogic.soundQueue.Add(The.gameLogic.raceSoundsMap[building.attackable.player.Race].CrystalDepleted, null, 20);
					}
					DepletedResources(BuildingRole.CrystalGenerator);
					building.Die(true);
				}
				break;
		}
	}
	
	private void DepletedResources(BuildingRole buildingRole)
	{
		if (listener != null)
		{
			listener.DepletedResources(buildingRole);
		}
	}
	
	private void ListenerAddBuilding(BuildingKind buildingKind)
	{
		if (listener != null)
		{
			listener.AddBuilding(buildingKind);
		}
	}
	
	/// <summary>
	/// The threshold absorbs float rounding. With a limit of 9000 and 8999.99995 produced, 0.00005
	/// remains, and the supply counts as used up.
	/// </summary>
	private bool ResourceCanBeGenerated(ResourceType resType)
	{
		return ResourceLeft(resType) > 0.0001f;
	}
	
	/// <summary>
	/// Overwrites the total without the depletion check that AddResourceGenerated performs.
	/// </summary>
	public void SetResourceGenerated(ResourceType resourceType, float amount)
	{
		ResourceGenerated[resourceType] = amount;	
	}

	/// <summary>
	/// Unlike GetBuildingMaxLevelForScene, any stored limit applies here, so a limit of 0 gives
	/// level 0.
	/// </summary>
	public int GetMaxLevel(BuildingKind buildingKind, PlayerClass player)
	{
		int level = GameLogic.GetBuildingMaxLevelForMission(buildingKind, player);
		if (buildingLevelLimit.ContainsKey(buildingKind))
		{
			level = Mathf.Min(level, buildingLevelLimit[buildingKind]);
		}
		return level;
	}

	public GameResources GetMaxIncome(BuildingKind buildingKind, PlayerClass player)
	{
		int level = GetMaxLevel(buildingKind, player);

		return BuildingsSetup.GetBuildingLevelConfig(buildingKind, level).ResourceGenerationSpeed;
	}

	/// <summary>
	/// Returns an empty list when the local player may not build here. Otherwise it returns the
	/// slot's own list by reference, not a copy, or the game-wide list from all slots when that
	/// list is empty.
	/// </summary>
	public List<BuildingRole> GetAllowedBuildings()
	{
		List<BuildingRole> allowedBuildings = new List<BuildingRole>();

		if (IsAllowedToBuid(The.Players.Local))
		{
			allowedBuildings = AllowedBuildings;
			if (allowedBuildings.Count == 0)
			{
				allowedBuildings = The.gameLogic.GetAllowedBuildingsFromSlots();
			}
		}
	
		return allowedBuildings;
	}
}
