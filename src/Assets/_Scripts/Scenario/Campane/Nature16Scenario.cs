/*
 * Runs an escort level in which a human-owned RevoGirl, spawned during the intro, follows the hero
 * and must survive. MainScenario spawns her and only then starts LoseCondition2, GirlHP and
 * GirlFollow, since all three read the girl field. GirlHP and GirlFollow both change her owner,
 * speed and running state. The GirlRun flag, set while she flees, keeps GirlFollow from overriding
 * GirlHP. The other units mirror Nature15, with one patrolling copter and its escort column, plus
 * static spawns and three anchored cannons. WinCondition walks the hero toward MeetingPoint2
 * before the outro.
 */
using System.Collections;
using UnityEngine;

internal class Nature16Scenario : NativeScenario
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
	public Node GirlPoint;
	public Node EscapePoint;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	private Monster girl;
	private Monster Cr1;

	// sound
	public AudioClip helloSound;
	/// <summary>
	/// True while the girl is fleeing at low health. GirlFollow checks it on each pass and changes
	/// nothing while it is set.
	/// </summary>
	public bool GirlRun;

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
		yield return new WaitForSeconds(0.5f);
		// She is spawned for Player.Human. GirlHP and GirlFollow later switch her owner between
		// Neutral and HumanAlly.
		girl = Spawn(MonsterKind.RevoGirl, Player.Human, GirlPoint, true);
		StartCoroutine(LoseCondition2());
		girl.attackable.SetMaxHpCinematic(1500f);
		girl.attackable.AutoHealSpeed = 20f;
		girl.graphTraveler.SetSpeed(2.5f);
		StartCoroutine(GirlHP());
		StartCoroutine(GirlFollow());
		girl.Follow(hero.graphTraveler, 3);
		// The hero starts walking right during the cinematic, and the girl is already following
		// him at a distance of 3.
		The.Players.Local.MoveHero(GraphDirection.Right);
		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(girl, "nature_mis_16_in_1_revi", 5, null, "start"),
			new DialogConfig(hero, "nature_mis_16_in_2_atara", 5, null, "start"),
			new DialogConfig(girl, "nature_mis_16_in_3_revi", 5, null, "start")
		));
		yield return new WaitForSeconds(0.5f);
		The.ui.SetCinematicMode(false);
		The.ui.SetGoal("nature_mis_16_goa_1");
	}

	private IEnumerator GirlHP()
	{
		yield return new WaitForSeconds(0.05f);
		// Stage one: under 0.5 she only speaks a line. Stage two: under 0.25 she turns Neutral,
		// drops the follow and runs at speed 4 toward EscapePoint with her AI on.
		yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.5f));
		ShowDialog(new DialogConfig(girl, "gir_hp_dia_02", 3), false);
		yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.25f));
		GirlRun = true;
		girl.SetPlayer(The.Players.GetPlayer(Player.Neutral));
		girl.Unfollow();
		girl.graphTraveler.SetSpeed(4f);
		girl.animator.Running = true;
		girl.SetTargetNode(EscapePoint);
		girl.ai.Enable();
		ShowDialog(new DialogConfig(girl, "gir_hp_dia_03", 2.5f), false);
		// After 8 s she stops if she is still alive. If she is dead, this coroutine ends and
		// LoseCondition2 ends the level.
		yield return new WaitForSeconds(8f);
		if (girl.IsAlive())
		{
			girl.ai.Disable();
		}
		else
		{
			yield break;
		}
		girl.StopMove();
		girl.graphTraveler.SetSpeed(2.5f);
		girl.animator.Running = false;
		girl.StartLookAtTarget(hero.attackable);
		// She waits in place, facing the hero, until her health passes 0.55, then follows again.
		// Past 0.65 she turns HumanAlly, GirlRun clears and GirlHP restarts. At 0.65 she is
		// already above the 0.5 line, so the restart does not fire at once.
		yield return StartCoroutine(WaitForUnitHpMorePercent(girl.attackable, 0.55f));
		girl.ClearTargetNode();
		girl.Follow(hero.graphTraveler, 3);
		girl.ai.Enable();
		ShowDialog(new DialogConfig(girl, "gir_hp_dia_04v2", 3.5f), false);
		yield return StartCoroutine(WaitForUnitHpMorePercent(girl.attackable, 0.65f));
		girl.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
		girl.ai.Enable();
		GirlRun = false;
		StartCoroutine(GirlHP());
	}

	private IEnumerator GirlFollow()
	{
		// This is re-checked every 5 s by starting a fresh copy of the coroutine. If she is more
		// than 10 units from the hero, she turns Neutral and runs at 4 to catch up. Otherwise she
		// walks at 2.5 as HumanAlly. Both branches are skipped while GirlRun is set.
		if (hero != null && girl.IsAlive() && Vector3.Distance(hero.transform.position, girl.transform.position) > 10 && !GirlRun)
		{
			girl.SetPlayer(The.Players.GetPlayer(Player.Neutral));
			girl.graphTraveler.SetSpeed(4f);
			girl.animator.Running = true;
			girl.ai.Enable();
			StartCoroutine(GirlFollowTalk());
		}
		else if (!GirlRun)
		{
			girl.graphTraveler.SetSpeed(2.5f);
			girl.animator.Running = false;
			girl.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
			girl.ai.Enable();
		}
		yield return new WaitForSeconds(5f);
		StartCoroutine(GirlFollow());
	}

	private IEnumerator GirlFollowTalk()
	{
		// Random.Range with ints returns 0 or 1. So she speaks on half of the catch-ups, and each
		// of the two lines plays with a one-in-four chance.
		if (Random.Range(0, 2) == 1)
		{
			if (Random.Range(0, 2) == 1)
			{
				yield return ShowDialog(new DialogConfig(girl, "gir_fol_dia_03", 3.5f), false);
			}
			else
			{
				yield return ShowDialog(new DialogConfig(girl, "gir_fol_dia_04", 3.5f), false);
			}
		}
		yield return null;
	}

	private IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(3f);
		Lose();
	}

	private IEnumerator LoseCondition2()
	{
		yield return StartCoroutine(WaitForDeath(girl));
		// The hero is made invulnerable before the closing line and delay, so he takes no damage
		// while the loss plays out.
		hero.attackable.SetInvul();
		The.ui.SetCinematicMode(true);
		yield return ShowDialog(new DialogConfig(hero, "los_dia_02", 2.5f), false);
		yield return new WaitForSeconds(1.5f);
		Lose();
	}

	private IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();

		PreWin();
		The.ui.SetCinematicMode(true);
		GameLogic.CollectAllResources();
		MoveAllMonstersToRight();

		// Two loops position the hero relative to MeetingPoint2, assuming he is on the same line
		// as the point. Starting 20 left of it, only the second loop runs and he stops about 8
		// left of it. Starting 5 left of it, the first loop walks him to 8 to the right, and the
		// second loop does nothing because he is no longer left of it.
		while (Vector3.Distance(MeetingPoint2.transform.position, hero.transform.position) < 8)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}
		while (Vector3.Distance(MeetingPoint2.transform.position, hero.transform.position) > 8
			&& hero.transform.position.x < MeetingPoint2.transform.position.x)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}
		

		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(girl, "nature_mis_16_ou_1_revi", 3.5f, null, "end"),
			new DialogConfig(hero, "nature_mis_16_ou_2_atara", 5, null, "end"),
			new DialogConfig(girl, "nature_mis_16_ou_3_revi", 5, null, "end")
		));
		yield return new WaitForSeconds(2f);
		Win();
	}

	private IEnumerator Creep1()
	{
		// Cr1 is assigned before this coroutine's first yield, which Creep2, started next, relies
		// on.
		Cr1 = Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true);
		Patrol(Cr1, MeetingPoint, MeetingPoint1);
		yield break;
	}

	private IEnumerator Creep2()
	{
		Monster SL = Spawn(MonsterKind.Hammer, Player.ComputerAlly, null, false);
		Monster SM1 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM4 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
		Monster SM5 = Spawn(MonsterKind.SawMachine, Player.ComputerAlly, null, false);
		// This is the same follow chain as in Nature15: the Hammer trails Cr1 at 5, and four
		// RevoGirls and a SawMachine trail the Hammer at 1.5 to 4.5.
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
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint, true);
		Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint1, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint2, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint3, true);
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint4, true);
		// SpawnPoint4 takes two RevoGirls, one from this line and one from the line above.
		Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint4, true);
		// These cannons get simple AI with movement off before Enable, so they hold SpawnPoint5 to
		// SpawnPoint7.
		Monster Katjusha1 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint5, false);
		Monster Katjusha2 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint6, false);
		Monster Katjusha3 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint7, false);
		Katjusha1.SetSimpleAi();
		Katjusha1.ai.AllowMove = false;
		Katjusha1.ai.Enable();
		Katjusha2.SetSimpleAi();
		Katjusha2.ai.AllowMove = false;
		Katjusha2.ai.Enable();
		Katjusha3.SetSimpleAi();
		Katjusha3.ai.AllowMove = false;
		Katjusha3.ai.Enable();
		yield break;
	}
}
