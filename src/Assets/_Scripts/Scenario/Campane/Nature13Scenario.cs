/*
 * Sets up a Nature level. StartScenario places the hero and starts five coroutines in the same
 * frame, so the intro dialog, the allied spawns and both end conditions all run side by side.
 * MainScenario holds cinematic mode for the opening line and then sets a goal. Creep1 places five
 * cannons held on their nodes, and Creep2 fills the spawn nodes with twenty more units.
 * LoseCondition and WinCondition each wait on a base check and then play a short outro before
 * ending the level.
 */
using System.Collections;
using UnityEngine;

internal class Nature13Scenario : NativeScenario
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
	public Node SpawnPoint7;
	public Node SpawnPoint8;
	public Node SpawnPoint9;
	public Node SpawnPoint10;
	public Node SpawnPoint11;
	public Node SpawnPoint12;
	public Node SpawnPoint13;
	public Node SpawnPoint14;
	public Node SpawnPoint15;
	public Node SpawnPoint16;
	public Node SpawnPoint17;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;

	// sound
	public AudioClip helloSound;

	protected override void StartScenario()
	{
		// The hero is spawned before any coroutine starts, because MainScenario and WinCondition
		// pass the hero field into their DialogConfig entries.
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
		StartCoroutine(Creep1());
		StartCoroutine(Creep2());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}

	/// <summary>
	/// Cinematic mode lasts through a 1.5 s lead-in, the dialog list with its 0.5 s spacing and a
	/// 0.5 s tail. Only after all of that is it switched off and the goal set.
	/// </summary>
	private IEnumerator MainScenario()
	{
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(1.5f);

		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "nature_mis_13_in_1_atara", 4.5f, null, "start")
		));

		yield return new WaitForSeconds(0.5f);
		The.ui.SetCinematicMode(false);
		The.ui.SetGoal("tut_step_07R_goa_02");
	}

	private IEnumerator LoseCondition()
	{
		// DefaultLoseCondition runs as a nested coroutine, so the 3 s cinematic pause and Lose()
		// happen only once it completes.
		yield return StartCoroutine(DefaultLoseCondition());
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(3f);
		Lose();
	}

	private IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();

		// The order here is PreWin, then cinematic mode, then resource collection, then sending
		// the remaining monsters right. After that come 1.5 s, the closing line and 2 s, and only
		// then Win().
		PreWin();
		The.ui.SetCinematicMode(true);

		GameLogic.CollectAllResources();
		MoveAllMonstersToRight();

		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(hero, "nature_mis_13_ou_1_atara", 4, null, "end")));
		yield return new WaitForSeconds(2f);
		Win();
	}

	private IEnumerator Creep1()
	{
		// Each cannon is spawned with the last argument false and then given simple AI with
		// AllowMove off, so it stays on its node. Enable is called last, after the AI is
		// configured.
		Monster Katjusha1 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint, false);
		Monster Katjusha2 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint1, false);
		Monster Katjusha3 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint2, false);
		Monster Katjusha4 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint3, false);
		Monster Katjusha5 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint4, false);
		Katjusha1.SetSimpleAi();
		Katjusha1.ai.AllowMove = false;
		Katjusha1.ai.Enable();
		Katjusha2.SetSimpleAi();
		Katjusha2.ai.AllowMove = false;
		Katjusha2.ai.Enable();
		Katjusha3.SetSimpleAi();
		Katjusha3.ai.AllowMove = false;
		Katjusha3.ai.Enable();
		Katjusha4.SetSimpleAi();
		Katjusha4.ai.AllowMove = false;
		Katjusha4.ai.Enable();
		Katjusha5.SetSimpleAi();
		Katjusha5.ai.AllowMove = false;
		Katjusha5.ai.Enable();
		yield break;
	}

	private IEnumerator Creep2()
	{
		// SpawnPoint and SpawnPoint1 each get two Hammers and also hold cannons from Creep1.
		// SpawnPoint2 to SpawnPoint7 get one Hammer each, ten Hammers in all.
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint2, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint5, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint3, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint6, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint4, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint7, true);

		// One RevoGirl goes on each node from SpawnPoint8 through SpawnPoint17, ten in total.
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint8, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint9, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint10, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint11, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint12, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint13, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint14, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint15, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint16, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint17, true);
		yield break;
	}
}
