/*
 * Runs a mission with a short hero monologue and three computer-ally groups. Two are copter
 * squads, each a patrolling leader with three escorts; the third is twenty-six ground units placed
 * on spawn nodes. Each squad member has its own HP-watch coroutine, and the squad coroutine also
 * waits for the hero to come near the leader. These triggers share the Monster fields and each can
 * enable escort AI, so whichever fires first wakes the escorts. Win and lose follow the shared
 * default checks, ending in a closing dialog or a short cinematic pause.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("")]
class Nature19Scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node SpawnPoint, SpawnPoint1, SpawnPoint2, SpawnPoint3, SpawnPoint4, SpawnPoint5, SpawnPoint6, SpawnPoint7, SpawnPoint8, SpawnPoint9;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public Node MeetingPoint3;
	public AudioClip helloSound;
	Monster SL1, SL2;
	Monster SM1, SM2, SM3;
	Monster SM4, SM5, SM6;
	
	/// <summary>
	/// All six coroutines start in this call. Creep3 completes at once, while Creep1 and Creep2 run
	/// until their hero-proximity waits.
	/// </summary>
	protected override void StartScenario ()
	{
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
		StartCoroutine(Creep1());
		StartCoroutine(Creep2());
		StartCoroutine(Creep3());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}
	
	IEnumerator MainScenario()
	{
		// Two hero lines play under cinematic mode, then control returns and the goal key is
		// shown.
		The.ui.SetCinematicMode(true, false);

		yield return new WaitForSeconds(1.5f);

		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_19_in_1_atara", 4, null, "start"),
			new DialogConfig(hero, "nature_mis_19_in_2_atara", 4, null, "start")));
		yield return new WaitForSeconds(0.5f);

		The.ui.SetCinematicMode(false, false);
		The.ui.SetGoal("tut_step_07R_goa_02");
	}
	
	IEnumerator LoseCondition ()
	{
		yield return StartCoroutine(DefaultLoseCondition());

		// Cinematic mode is held for 3 s after the default lose check completes, and only then is
		// Lose called.
		The.ui.SetCinematicMode(true, false);
		yield return new WaitForSeconds(3f);
		Lose();
	}
	
	IEnumerator WinCondition ()
	{
		// The steps below run once the default win check hands back control. Unlike a
		// walk-to-point ending, this one only plays the closing line after resources are collected
		// and monsters are sent right.
		yield return DefaultWinCondition();
		
		PreWin();
		
		The.ui.SetCinematicMode(true, false);
		GameLogic.CollectAllResources();
		MoveAllMonstersToRight();
	
		yield return new WaitForSeconds(1.5f);
		
		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_19_ou_1_atara", 4, null, "end")));
		
		yield return new WaitForSeconds(2f);
		
		Win();
	}
	
	IEnumerator Creep1()
	{
		// SL1 is the squad leader, spawned with a null node and patrolling between MeetingPoint
		// and MeetingPoint1.
		SL1 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true);
		Patrol(SL1, MeetingPoint, MeetingPoint1);
		
		// Escorts spawn with AI disabled and follow SL1 at gaps 2.5, 5 and 7.5, forming a line
		// behind the leader. Each escort gets its own HP watcher, and SL1 gets one too.
		SM1 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, false);
		SM1.ai.Disable();
		SM1.Follow(SL1.graphTraveler, 2.5f);
		StartCoroutine(SM1HP());
		SM2 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, false);
		SM2.ai.Disable();
		SM2.Follow(SL1.graphTraveler, 5);
		StartCoroutine(SM2HP());
		SM3 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, false);
		SM3.ai.Disable();
		SM3.Follow(SL1.graphTraveler, 7.5f);
		StartCoroutine(SM3HP());
		StartCoroutine(SL1HP());

		// When the hero appears near the leader with a value of 5, each surviving escort's AI
		// turns on while it keeps following. IsAlive skips escorts that are already dead.
		yield return StartCoroutine(WaitForHeroAppearsAt(SL1, 5));
		
		if (SM1.IsAlive())
			SM1.ai.Enable();
		if (SM2.IsAlive())
			SM2.ai.Enable();
		if (SM3.IsAlive())
			SM3.ai.Enable();
	}
	
	/// <summary>
	/// Damage below 99% on this escort alone detaches it from the leader and turns its AI on. Its
	/// two partners are unaffected.
	/// </summary>
	IEnumerator SM1HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SM1.attackable, 0.99f));
		SM1.Unfollow();
		SM1.ai.Enable();
	}
	
	IEnumerator SM2HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SM2.attackable, 0.99f));
		SM2.Unfollow();
		SM2.ai.Enable();
	}
	
	IEnumerator SM3HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SM3.attackable, 0.99f));
		SM3.Unfollow();
		SM3.ai.Enable();
	}
	
	/// <summary>
	/// Damage to the leader wakes every surviving escort at once. Unlike an escort's own trigger,
	/// it leaves them following SL1.
	/// </summary>
	IEnumerator SL1HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SL1.attackable, 0.99f));
		if (SM1.IsAlive())
			SM1.ai.Enable();
		if (SM2.IsAlive())
			SM2.ai.Enable();
		if (SM3.IsAlive())
			SM3.ai.Enable();
	}
	
	/// <summary>
	/// Same wiring as Creep1 for the second squad, patrolling MeetingPoint2 and MeetingPoint3 with
	/// escort gaps of 2.5, 4 and 7.5.
	/// </summary>
	IEnumerator Creep2()
	{
		SL2 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true);
		Patrol(SL2, MeetingPoint2, MeetingPoint3);
		
		SM4 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, false);
		SM4.ai.Disable();
		SM4.Follow(SL2.graphTraveler, 2.5f);
		StartCoroutine(SM4HP());
		SM5 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, false);
		SM5.ai.Disable();
		SM5.Follow(SL2.graphTraveler, 4);
		StartCoroutine(SM5HP());
		SM6 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, false);
		SM6.ai.Disable();
		SM6.Follow(SL2.graphTraveler, 7.5f);
		StartCoroutine(SM6HP());
		StartCoroutine(SL2HP());

		yield return StartCoroutine(WaitForHeroAppearsAt(SL2, 5));
		
		if (SM4.IsAlive())
			SM4.ai.Enable();
		if (SM5.IsAlive())
			SM5.ai.Enable();
		if (SM6.IsAlive())
			SM6.ai.Enable();
	}
	
	/// <summary>
	/// This escort's own damage trigger detaches it from SL2 and enables its AI without touching
	/// SM5 or SM6.
	/// </summary>
	IEnumerator SM4HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SM4.attackable, 0.99f));
		SM4.Unfollow();
		SM4.ai.Enable();
	}
	
	IEnumerator SM5HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SM5.attackable, 0.99f));
		SM5.Unfollow();
		SM5.ai.Enable();
	}
	
	IEnumerator SM6HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SM6.attackable, 0.99f));
		SM6.Unfollow();
		SM6.ai.Enable();
	}
	
	/// <summary>
	/// Damage to SL2 enables the AI of whichever escorts are still alive, while they stay in
	/// follow.
	/// </summary>
	IEnumerator SL2HP()
	{
		yield return StartCoroutine(WaitForUnitHpLessPercent(SL2.attackable, 0.99f));
		if (SM4.IsAlive())
			SM4.ai.Enable();
		if (SM5.IsAlive())
			SM5.ai.Enable();
		if (SM6.IsAlive())
			SM6.ai.Enable();
	}
	
	/// <summary>
	/// Spawns twenty-six units in the first frame. Three RevoGirls go on each of SpawnPoint,
	/// SpawnPoint1, SpawnPoint2 and SpawnPoint5 to SpawnPoint7. Two Hammers go on each of
	/// SpawnPoint3, SpawnPoint4, SpawnPoint8 and SpawnPoint9.
	/// </summary>
	IEnumerator Creep3()
	{
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint2, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint2, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint2, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint3, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint3, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint4, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint4, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint6, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint6, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint6, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint7, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint7, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint7, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint8, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint8, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint9, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint9, true);

		yield break;
	}
}
