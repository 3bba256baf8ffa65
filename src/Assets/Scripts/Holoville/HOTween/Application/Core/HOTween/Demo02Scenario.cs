/*
 * Runs a combat demo level with no dialogue. Nothing spawns until the hero is within 3 units of
 * MeetingPoint. After that, four ant coroutines run in parallel, each sending four small giant
 * ants one at a time from its own spawn node toward a matching ant node. At the same moment, a
 * group of Ents is placed at the creep nodes. Win and loss checks run from the start; on a win,
 * PreWin is called and Win follows two seconds later.
 */
using System.Collections;
using UnityEngine;

class Demo02Scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public Node MonsterSpawn;
	public Node MonsterSpawn1;
	public Node MonsterSpawn2;
	public Node SpawnPoint1;
	public Node SpawnPoint2;
	public Node SpawnPoint3;
	public Node SpawnPoint4;
	public Node Antpoint1;
	public Node Antpoint2;
	public Node Antpoint3;
	public Node Antpoint4;
	public Node CrSpawn1;
	public Node CrSpawn2;
	public Node CrSpawn3;
	public Node CrSpawn4;
	public Node CrSpawn5;
	public Node CrSpawn6;
	public AudioClip helloSound;
	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
       
		StartCoroutine(MainScenario());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}

	IEnumerator MainScenario()
	{
		// The five spawners below are started without waiting, so all ant lanes and the creeps
		// begin in the same frame.
		yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint, 3f));
		StartCoroutine(AntWave());
		StartCoroutine(AntWave2());
		StartCoroutine(AntWave3());
		StartCoroutine(AntWave4());
		StartCoroutine(Creep1());
	}
	IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		Lose();
	}
	IEnumerator WinCondition()
	{
		// Win follows PreWin after a fixed 2-second pause.
		yield return DefaultWinCondition();
		PreWin();
		yield return new WaitForSeconds(2f);
		Win();
	}

	/// <summary>
	/// Places one Ent at CrSpawn3 and small Ents at the other five creep nodes in one frame; yield
	/// break only makes this a coroutine.
	/// </summary>
	IEnumerator Creep1()
	{
		Spawn(MonsterKind.Ent, Player.Computer, CrSpawn3);
		Spawn(MonsterKind.EntSmall, Player.Computer, CrSpawn1);
		Spawn(MonsterKind.EntSmall, Player.Computer, CrSpawn2);
		Spawn(MonsterKind.EntSmall, Player.Computer, CrSpawn4);
		Spawn(MonsterKind.EntSmall, Player.Computer, CrSpawn5);
		Spawn(MonsterKind.EntSmall, Player.Computer, CrSpawn6);
		yield break;
	}
	/// <summary>
	/// Each ant spawns invulnerable with a cinematic max HP and stays so until it is within 1 unit
	/// of Antpoint1. The next ant spawns only then, so if an ant never arrives, this lane stops.
	/// </summary>
	IEnumerator AntWave()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1, false);
		// Scale and HP per ant, in order: 0.55/50, 0.6/65, 0.7/100, 0.65/85.
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint1, 1.0f));
		// Vulnerability is restored on arrival, so the ant cannot be killed while walking in.
		Ant.attackable.ClearInvul();
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1, false);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		Ant1.attackable.SetMaxHpCinematic(65);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint1, 1.0f));
		Ant1.attackable.ClearInvul();
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1, false);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint1, 1.0f));
		Ant2.attackable.ClearInvul();
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1, false);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint1, 1.0f));
		Ant3.attackable.ClearInvul();
	}
	/// <summary>
	/// Same four-ant sequence and stats as AntWave, from SpawnPoint2 toward Antpoint2; a stat
	/// change must be copied to all four lanes.
	/// </summary>
	IEnumerator AntWave2()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2, false);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint2, 1.0f));
		Ant.attackable.ClearInvul();
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2, false);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		Ant1.attackable.SetMaxHpCinematic(65);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint2, 1.0f));
		Ant1.attackable.ClearInvul();
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2, false);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint2, 1.0f));
		Ant2.attackable.ClearInvul();
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2, false);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint2, 1.0f));
		Ant3.attackable.ClearInvul();
	}
	/// <summary>
	/// Same sequence again, from SpawnPoint3 toward Antpoint3.
	/// </summary>
	IEnumerator AntWave3()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3, false);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint3, 1.0f));
		Ant.attackable.ClearInvul();
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3, false);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		Ant1.attackable.SetMaxHpCinematic(65);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint3, 1.0f));
		Ant1.attackable.ClearInvul();
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3, false);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint3, 1.0f));
		Ant2.attackable.ClearInvul();
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3, false);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint3, 1.0f));
		Ant3.attackable.ClearInvul();
	}
	/// <summary>
	/// Same sequence again, from SpawnPoint4 toward Antpoint4.
	/// </summary>
	IEnumerator AntWave4()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4, false);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint4, 1.0f));
		Ant.attackable.ClearInvul();
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4, false);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		Ant1.attackable.SetMaxHpCinematic(65);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint4, 1.0f));
		Ant1.attackable.ClearInvul();
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4, false);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint4, 1.0f));
		Ant2.attackable.ClearInvul();
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4, false);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint4, 1.0f));
		Ant3.attackable.ClearInvul();
	}
}
