/*
 * Spawns monsters on the slot's node, limiting which kinds and how many. OnCreate places an
 * optional preset monster through the same AddMonster check.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


public class MonsterSpawn : Spawn
{
	public List<MonsterKind> AllowedMonsters;
	public Player InitialPlayer;
	public MonsterKind InitialMonster;
	public int MonsterLimit;
	public bool ReuseDeadMonsters;

	internal Monster monster;
	
	private List<Monster> spawnedMonsters = new List<Monster>();

	public override void OnCreate()
	{
		if (InitialMonster != MonsterKind.None)
		{
			if (InitialPlayer == Player.Unknown)
			{
				Debug.LogError("Failed to spawn initial monster without a player at slot " + name);
			}
			else
			{
				AddMonster(InitialMonster, The.Players.GetPlayer(InitialPlayer));
			}
		}
	}

	public Monster AddMonster(MonsterKind monsterKind, PlayerClass player)
	{
		if (!CanBuild(monsterKind))
		{
			return null;
		}
		monster = The.gameLogic.AddMonster(player, monsterKind, slot.Node, true, null, true);
		if (monster != null)
		{
			spawnedMonsters.Add(monster);
		}
		return monster;
	}

	public bool CanBuild(MonsterKind monsterKind)
	{
		if (ReuseDeadMonsters)
		{
			spawnedMonsters.RemoveAll(x => !x.IsAlive());
		}
		// A MonsterLimit of 0 means unlimited. Dead monsters still count unless ReuseDeadMonsters
		// prunes them. With a limit of 2 and both monsters dead, spawning is refused without reuse
		// and allowed with it.
		return AllowedMonsters.Contains(monsterKind) && (MonsterLimit == 0 || spawnedMonsters.Count < MonsterLimit);
	}
}
