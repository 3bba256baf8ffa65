/*
 * Runs a level script by spawning the hero and then starting two ambient ant streams, the intro,
 * and the win and lose watchers together. After the intro, once the hero reaches MeetingPoint,
 * MainScenario releases four ant waves and an Ent group, each in its own coroutine. As a result,
 * the waves from SpawnPoint1 to SpawnPoint4 advance in parallel. The ambient streams size their
 * ant count by device quality level and move with AI disabled and no health bar. The level ends
 * through WinCondition or LoseCondition, each of which first waits on a base-class condition.
 */
using System.Collections;
using UnityEngine;

//============================================================//
// Level16scenario
//============================================================//
internal class Level16scenario : NativeScenario
{
    public Node       HeroSpawn;
	public Node       MeetingPoint;
	public Node       MeetingPoint1;
	public Node       MeetingPoint2;
    public Node       MonsterSpawn;
    public Node       MonsterSpawn1;
    public Node       MonsterSpawn2;

    //------------------------------------------------------------//
    public Node      SpawnPoint1;
    public Node      SpawnPoint2;
    public Node      SpawnPoint3;
    public Node      SpawnPoint4;

    public Node      Antpoint1;
    public Node      Antpoint2;
    public Node 	 Antpoint3;
    public Node 	 Antpoint4;

    public Node 	 CrSpawn1;
	public Node 	 CrSpawn2;
	public Node 	 CrSpawn3;
	public Node 	 CrSpawn4;
	public Node 	 CrSpawn5;
	public Node 	 CrSpawn6;
	
    public AudioClip helloSound;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
		// The ambient ant streams start before the intro, so they run during the cinematic.
		StartCoroutine(SideScenario());
		StartCoroutine(SideScenario2());
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
		
    }

    //------------------------------------------------------------//
    // Dialogs and animations
    //------------------------------------------------------------//
    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "hum_mis_16_in_01_vince", 3, null, "start"),
			new DialogConfig(hero, "hum_mis_16_in_02_vince", 3, null, "start")));

        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("tut_step_07R_goa_02");
		// The waves and the Ent group are started only after the intro and this wait, so none of
		// their units exist before this point.
		yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint, 3));
		StartCoroutine(AntWave());
		StartCoroutine(AntWave2());
		StartCoroutine(AntWave3());
		StartCoroutine(AntWave4());
		StartCoroutine(Creep1());
    }
	
	/// <summary>
	/// Spawns neutral ants at MonsterSpawn that walk left. antCount is indexed by quality level, so
	/// levels 0 to 2 spawn none. Level 4, for example, spawns 4 ants at scales 0.15, 0.2, 0.15 and
	/// 0.15, with waits of 1, 1, 3 and 1 seconds after each. The level must be 0 to 6 to fit the
	/// seven-entry count table, and the eight-entry delay and scale tables cover the largest count
	/// of 8.
	/// </summary>
	private IEnumerator SideScenario()
    {
		int[] antDelay = {1, 1, 3, 1, 5, 1, 1, 0};
		float[] antScale = {0.15f, 0.2f, 0.15f, 0.15f, 0.2f, 0.15f, 0.2f, 0.15f};
		int[] antCount = {0, 0, 0, 2, 4, 8, 8};
		int count = antCount[QualityDetection.GetLevel()];
		
        for (int i = 0; i < count; ++i)
        {
            Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Neutral, MonsterSpawn);
			
			Ant.SetScale(antScale[i]);
			Ant.healthBar.visible = false;
			Ant.ai.Disable();
			// Movement is stopped and then restarted leftwards, so the ant travels on the graph
			// while its AI stays off.
			Ant.StopMove();
			Ant.StartMove(GraphDirection.Left);
            yield return new WaitForSeconds(antDelay[i]);
        }
    }
	
	/// <summary>
	/// Uses the same quality-based count and delays as SideScenario, but with larger scales and
	/// spawning at MeetingPoint1. Each ant is sent to MeetingPoint2 instead of moving left.
	/// </summary>
	private IEnumerator SideScenario2()
    {
		int[] antDelay = {1, 1, 3, 1, 5, 1, 1, 0};
		float[] antScale = {0.2f, 0.25f, 0.2f, 0.25f, 0.2f, 0.2f, 0.25f, 0.2f};
		int[] antCount = {0, 0, 0, 2, 4, 8, 8};
		int count = antCount[QualityDetection.GetLevel()];
		
        for (int i = 0; i < count; ++i)
        {
            Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Neutral, MeetingPoint1);
			Ant.SetScale(antScale[i]);
			Ant.healthBar.visible = false;
			Ant.ai.Disable();
			Ant.StopMove();
			Ant.SetTargetNode(MeetingPoint2);
            yield return new WaitForSeconds(antDelay[i]);
        }
    }
    //------------------------------------------------------------//
    // win/lose conditions
    //------------------------------------------------------------//
    private IEnumerator LoseCondition()
    {
        // Three seconds pass between the base lose condition finishing and Lose being called.
        yield return StartCoroutine(DefaultLoseCondition());
        yield return new WaitForSeconds(3);
        Lose();
    }

    /// <summary>
    /// Only the hero speaks in the closing dialog. Monsters are sent right, and cinematic mode
    /// stays on until Win.
    /// </summary>
    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();

        The.ui.SetCinematicMode(true);
        MoveAllMonstersToRight();

		yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "hum_mis_16_ou_01_vince", 2.5f, null, "end"),
            new DialogConfig(hero, "hum_mis_16_ou_02_vince", 3.5f, null, "end")));

        yield return new WaitForSeconds(1.5f);
        Win();
    }
	
	/// <summary>
	/// Places one Ent at CrSpawn3 and small Ents at the other five CrSpawn nodes in a single frame.
	/// It runs once, when MainScenario starts it.
	/// </summary>
	private IEnumerator Creep1()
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
	/// Sends four ants from SpawnPoint1 toward HeroSpawn, one after another. Each ant spawns
	/// invulnerable and becomes damageable only once WaitForUnitAppearsAt finishes for Antpoint1,
	/// and the next ant spawns only after that wait. Cinematic HP goes 50, 65, 100, then 85, and
	/// scale goes 0.55, 0.6, 0.7, then 0.65.
	/// </summary>
	private IEnumerator AntWave()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		Ant.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint1, 1));
		// Invulnerability is lifted only after the approach wait, so the ant cannot be hit between
		// SpawnPoint1 and Antpoint1.
		Ant.attackable.ClearInvul();
		
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		
		Ant1.attackable.SetMaxHpCinematic(65);
		Ant1.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint1, 1));
		Ant1.attackable.ClearInvul();
		
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		Ant2.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint1, 1));
		Ant2.attackable.ClearInvul();
		
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint1);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		Ant3.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint1, 1));
		Ant3.attackable.ClearInvul();
	}
	
	/// <summary>
	/// Runs the same four-ant sequence as AntWave, but from SpawnPoint2, with each ant unlocking at
	/// Antpoint2.
	/// </summary>
	private IEnumerator AntWave2()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		Ant.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint2, 1));
		Ant.attackable.ClearInvul();
		
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		
		Ant1.attackable.SetMaxHpCinematic(65);
		Ant1.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint2, 1));
		Ant1.attackable.ClearInvul();
		
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		Ant2.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint2, 1));
		Ant2.attackable.ClearInvul();
		
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint2);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		Ant3.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint2, 1));
		Ant3.attackable.ClearInvul();
	}
	
	/// <summary>
	/// Runs the same four-ant sequence as AntWave, but from SpawnPoint3, with each ant unlocking at
	/// Antpoint3.
	/// </summary>
	private IEnumerator AntWave3()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		Ant.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint3, 1));
		Ant.attackable.ClearInvul();
		
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		
		Ant1.attackable.SetMaxHpCinematic(65);
		Ant1.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint3, 1));
		Ant1.attackable.ClearInvul();
		
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		Ant2.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint3, 1));
		Ant2.attackable.ClearInvul();
		
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint3);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		Ant3.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint3, 1));
		Ant3.attackable.ClearInvul();
	}
	
	/// <summary>
	/// Runs the same four-ant sequence as AntWave, but from SpawnPoint4, with each ant unlocking at
	/// Antpoint4.
	/// </summary>
	private IEnumerator AntWave4()
	{
		Monster Ant = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4);
		Ant.SetScale(0.55f);
		Ant.attackable.SetInvul();
		Ant.attackable.SetMaxHpCinematic(50);
		Ant.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint4, 1));
		Ant.attackable.ClearInvul();
		
		Monster Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4);
		Ant1.SetScale(0.6f);
		Ant1.attackable.SetInvul();
		
		Ant1.attackable.SetMaxHpCinematic(65);
		Ant1.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint4, 1));
		Ant1.attackable.ClearInvul();
		
		Monster Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4);
		Ant2.SetScale(0.7f);
		Ant2.attackable.SetInvul();
		Ant2.attackable.SetMaxHpCinematic(100);
		Ant2.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint4, 1));
		Ant2.attackable.ClearInvul();
		
		Monster Ant3 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, SpawnPoint4);
		Ant3.SetScale(0.65f);
		Ant3.attackable.SetInvul();
		Ant3.attackable.SetMaxHpCinematic(85);
		Ant3.SetTargetNode(HeroSpawn);
		yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint4, 1));
		Ant3.attackable.ClearInvul();
	}
}
