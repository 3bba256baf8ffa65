/*
 * Runs a Nature level built around a patrolling tank with an escort column. Creep1 spawns the tank
 * with its AI off, sends it to MeetingPoint and starts a four-step loop that walks it between
 * MeetingPoint and MeetingPoint1. CR1HP and a hero proximity wait can each switch the tank's AI
 * back on. Creep2 depends on Cr1 already being set, and StartScenario's start order provides that.
 * Intro, lose and win flow match the other Nature scenarios, with two closing lines.
 */
using System.Collections;
using UnityEngine;

internal class Nature15Scenario : NativeScenario
{
	// nodes
	public Node HeroSpawn;
	public Node SpawnPoint;
	public Node SpawnPoint1;
	public Node SpawnPoint2;
	public Node SpawnPoint3;
	public Node SpawnPoint4;
	public Node SpawnPoint5;
	public Node SpawnPoint6;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	private Monster Cr1;

	// sound
	public AudioClip helloSound;

	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
		StartCoroutine(Creep1());
		StartCoroutine(Creep2());
		StartCoroutine(Creep3());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}

	private IEnumerator MainScenario()
	{
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(1.5f);

		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_15_in_1_atara", 5, null, "start")
		));

		yield return new WaitForSeconds(0.5f);
		The.ui.SetCinematicMode(false);
		The.ui.SetGoal("tut_step_07R_goa_02");
	}

	private IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(3f);
		Lose();
	}

	private IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();

		PreWin();
		The.ui.SetCinematicMode(true);
		GameLogic.CollectAllResources();
		MoveAllMonstersToRight();

		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_15_ou_1_atara", 3, null, "end"),
			new DialogConfig(hero, "nature_mis_15_ou_2_atara", 3, null, "end")
		));
		yield return new WaitForSeconds(2f);
		Win();
	}

	private IEnumerator Creep1()
	{
		Cr1 = Spawn(MonsterKind.SteamTankSmall, Player.ComputerAlly, null, false);
		// The AI is disabled so the tank follows only the scripted target nodes until something
		// wakes it.
		Cr1.ai.Disable();
		Cr1.SetTargetNode(MeetingPoint);
		// This is started by name so the StopCoroutine calls using the same string refer to it.
		// The loop continues only while Cr1 is alive, because a dead tank starts no next step.
		StartCoroutine("PatroleStep1");
		StartCoroutine(CR1HP());
		// Whichever finishes first, this wait or CR1HP, enables the AI. The later Enable call
		// repeats it.
		yield return StartCoroutine(WaitForHeroAppearsAt(Cr1, 5));
		Cr1.ai.Enable();
	}

	private IEnumerator CR1HP()
	{
		// Wakes the tank as soon as its health drops under the 0.99 mark, even if the hero is not
		// close.
		yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
		Cr1.ai.Enable();
	}

	/// <summary>
	/// One patrol cycle: Step1 waits for Cr1 at MeetingPoint (argument 3) and pauses 3 s. Step2
	/// retargets MeetingPoint1, Step3 waits and pauses the same way there, and Step4 retargets
	/// MeetingPoint and starts Step1 again.
	/// </summary>
	private IEnumerator PatroleStep1()
	{
		if (Cr1.IsAlive())
		{
			yield return StartCoroutine(WaitForUnitAppearsAt(Cr1, MeetingPoint, 3));
			yield return new WaitForSeconds(3);
			StartCoroutine("PatroleStep2");
		}
		else
		{
			StopCoroutine("PatroleStep1");
		}
	}

	private IEnumerator PatroleStep2()
	{
		if (Cr1.IsAlive())
		{
			Cr1.SetTargetNode(MeetingPoint1);
			StartCoroutine("PatroleStep3");
		}
		else
		{
			StopCoroutine("PatroleStep2");
		}
		yield break;
	}

	private IEnumerator PatroleStep3()
	{
		if (Cr1.IsAlive())
		{
			yield return StartCoroutine(WaitForUnitAppearsAt(Cr1, MeetingPoint1, 3));
			yield return new WaitForSeconds(3);
			StartCoroutine("PatroleStep4");
		}
		else
		{
			StopCoroutine("PatroleStep3");
		}
	}

	private IEnumerator PatroleStep4()
	{
		if (Cr1.IsAlive())
		{
			Cr1.SetTargetNode(MeetingPoint);
			StartCoroutine("PatroleStep1");
		}
		else
		{
			StopCoroutine("PatroleStep4");
		}
		yield break;
	}

	private IEnumerator Creep2()
	{
		// Cr1 must already be assigned here. Creep1 sets it before its first yield and is started
		// earlier in the same frame.
		Monster SL = Spawn(MonsterKind.Hammer, Player.ComputerAlly, null, false);
		Monster SM1 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM4 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM5 = Spawn(MonsterKind.SawMachine, Player.ComputerAlly, null, false);
		// Follow chain: the Hammer trails the tank at 5. The four RevoGirls trail the Hammer at
		// 1.5, 2.5, 3.5 and 4.5, and the SawMachine trails it at 3, so the column moves wherever
		// the tank goes.
		SL.Follow(Cr1.graphTraveler, 5);
		SM1.Follow(SL.graphTraveler, 1.5f);
		SM2.Follow(SL.graphTraveler, 2.5f);
		SM3.Follow(SL.graphTraveler, 3.5f);
		SM4.Follow(SL.graphTraveler, 4.5f);
		SM5.Follow(SL.graphTraveler, 3);
		yield break;
	}

	private IEnumerator Creep3()
	{
		// These static units fill SpawnPoint to SpawnPoint6, one per node.
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint2, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint3, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint4, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint6, true);
		yield break;
	}
}
