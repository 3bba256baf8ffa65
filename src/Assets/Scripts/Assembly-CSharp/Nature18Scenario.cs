/*
 * Runs a mission where two neutral archers join the hero after an opening dialog, while
 * computer-ally groups hold the map. These are a patrolling copter, a steam tank on a scripted
 * back-and-forth route, and a Hammer-led squad moving as a column. StartScenario starts every
 * coroutine at once. The tank's route is a ring of four coroutines that start each other by name.
 * The tank's AI stays off until the hero comes near it or damages it, whichever happens first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("")]
class Nature18Scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node ArcherPoint1;
	public Node ArcherPoint2;
	public Node SpawnPoint;
	public Node SpawnPoint1;
	public Node SpawnPoint2;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public Node MeetingPoint3;
	public Node MeetingPoint4;
	public Node MeetingPoint5;
	public AudioClip helloSound;
	Monster Cr1, Cr2;
	Monster SL;
	
	protected override void StartScenario ()
	{
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
		StartCoroutine(Creep1());
		StartCoroutine(Creep2());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}
	
	IEnumerator MainScenario()
	{
		The.ui.SetCinematicMode(true, false);

		// Both archers start neutral. After 1.5 s they run after the hero at speed 3, with follow
		// gaps of 5 and 6.5.
		var Arch1 = Spawn(MonsterKind.ElfArcher, Player.Neutral, ArcherPoint1, true);
		var Arch2 = Spawn(MonsterKind.ElfArcher, Player.Neutral, ArcherPoint2, true);
		yield return new WaitForSeconds(1.5f);
		Arch1.animator.Running = true;
		Arch1.Follow(hero.graphTraveler, 5);
		Arch1.graphTraveler.SetSpeed(3);
		Arch2.animator.Running = true;
		Arch2.Follow(hero.graphTraveler, 6.5f);
		Arch2.graphTraveler.SetSpeed(3);

		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_18_in_1_atara", 4, null, "start"),
			new DialogConfig(Arch1, "nature_mis_18_in_2_arch", 4, null, "start"),
			new DialogConfig(hero, "nature_mis_18_in_3_atara", 4, null, "start")));
		yield return new WaitForSeconds(0.5f);
		// After the dialog, Arch2 closes its gap to 4, and both archers are moved to the HumanAlly
		// player.
		Arch2.Follow(hero.graphTraveler, 4);
		Arch1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
		Arch2.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));

		The.ui.SetCinematicMode(false, false);
		The.ui.SetGoal("tut_step_07R_goa_02");
	}
	
	IEnumerator LoseCondition ()
	{
		yield return StartCoroutine(DefaultLoseCondition());

		The.ui.SetCinematicMode(true, false);
		yield return new WaitForSeconds(3f);
		Lose();
	}
	
	IEnumerator WinCondition ()
	{
		yield return DefaultWinCondition();
		
		PreWin();
		
		The.ui.SetCinematicMode(true, false);
		GameLogic.CollectAllResources();
		MoveAllMonstersToRight();
	
		yield return new WaitForSeconds(1.5f);
		
		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_18_ou_1_atara", 2.5f, null, "end")));
		
		yield return new WaitForSeconds(2f);
		
		Win();
	}
	
	IEnumerator Creep1()
	{
		// The copter is spawned with a null node and handed to Patrol between MeetingPoint and
		// MeetingPoint1.
		Cr1 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true);
		Patrol(Cr1, MeetingPoint, MeetingPoint1);

		Cr2 = Spawn(MonsterKind.SteamTank, Player.ComputerAlly, null, true);
		// The tank's AI is switched off, so only the scripted route moves it. Two triggers turn
		// the AI back on: Cr2HP on first damage, and the hero-proximity wait below with a value of
		// 6.
		Cr2.ai.Disable();
		Cr2.SetTargetNode(MeetingPoint2);
		// The route is started by name because each step calls StopCoroutine with a string, and in
		// Unity that only affects coroutines started by that name.
		StartCoroutine("Patrole2Step1");
		StartCoroutine(Cr2HP());

		yield return StartCoroutine(WaitForHeroAppearsAt(Cr2, 6));
		
		Cr2.ai.Enable();
	}
	
	IEnumerator Cr2HP()
	{
		// With 0.99, the AI wakes as soon as any hit takes the tank below 99% health.
		yield return StartCoroutine(WaitForUnitHpLessPercent(Cr2.attackable, 0.99f));
		Cr2.ai.Enable();
	}
	
	/// <summary>
	/// Step 1 of a four-step loop waits until the tank is within 3 of MeetingPoint2, pauses 3 s,
	/// then starts step 2. Step 2 sends it to MeetingPoint3, step 3 waits and pauses the same way,
	/// and step 4 sends it back and restarts step 1. IsAlive is checked only on entry to each step,
	/// so once the tank is dead no further step is started and the loop ends.
	/// </summary>
	IEnumerator Patrole2Step1()
	{
		if (Cr2.IsAlive())
		{
			yield return StartCoroutine(WaitForUnitAppearsAt(Cr2, MeetingPoint2, 3));
			yield return new WaitForSeconds(3f);
			StartCoroutine("Patrole2Step2");
		}
		else
			StopCoroutine("Patrole2Step1");
	}
	
	IEnumerator Patrole2Step2()
	{
		if (Cr2.IsAlive())
		{
			Cr2.SetTargetNode(MeetingPoint3);
			StartCoroutine("Patrole2Step3");
		}
		else
			StopCoroutine("Patrole2Step2");
		yield break;
	}
	
	IEnumerator Patrole2Step3()
	{
		if (Cr2.IsAlive())
		{
			yield return StartCoroutine(WaitForUnitAppearsAt(Cr2, MeetingPoint3, 3));
			yield return new WaitForSeconds(3f);			
			StartCoroutine("Patrole2Step4");
		}
		else
			StopCoroutine("Patrole2Step3");
	}
	
	IEnumerator Patrole2Step4()
	{
		if (Cr2.IsAlive())
		{
			Cr2.SetTargetNode(MeetingPoint2);
			StartCoroutine("Patrole2Step1");
		}
		else
			StopCoroutine("Patrole2Step4");
		yield break;
	}
	
	IEnumerator Creep2()
	{
		// SL leads the squad: a Hammer and four RevoGirls spawned on SpawnPoint1 follow it at gaps
		// 1, 2, 3, 4 and 2.5, while SL patrols MeetingPoint4 and MeetingPoint5. The SawMachine on
		// SpawnPoint2 gets no further orders here.
		SL = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint, true);
		var SM1 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint1, false);
		var SM2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, false);
		var SM3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, false);
		var SM4 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, false);
		var SM5 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint1, false);
		Spawn(MonsterKind.SawMachine, Player.ComputerAlly, SpawnPoint2, true);
		SM1.Follow(SL.graphTraveler, 1);
		SM2.Follow(SL.graphTraveler, 2);
		SM3.Follow(SL.graphTraveler, 3);
		SM4.Follow(SL.graphTraveler, 4);
		SM5.Follow(SL.graphTraveler, 2.5f);
		
		Patrol(SL, MeetingPoint4, MeetingPoint5);

		yield break;
	}
}
