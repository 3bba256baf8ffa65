/*
 * Runs a mission in which the hero spawns, a neutral companion speaks an opening dialog and then
 * runs off, and a large force of computer-ally units is placed on the map. StartScenario launches
 * five coroutines side by side. The two creep coroutines finish inside that call, because they
 * never yield before ending. The story, lose and win coroutines keep running over later frames. On
 * a win, the hero is driven right relative to MeetingPoint2 before the closing dialog and Win.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Nature17Scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node GirlPoint;
	public Node GirlPointEscape;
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
	Monster girl;
	public AudioClip helloSound;
	
	/// <summary>
	/// SpawnHero runs before any coroutine starts, so hero is already set when MainScenario and
	/// WinCondition refer to it.
	/// </summary>
	protected override void StartScenario ()
	{
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
		StartCoroutine(Creep1());
		StartCoroutine(Creep2());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}
	
	IEnumerator MainScenario ()
	{
		The.ui.SetCinematicMode(true, false);
		
		yield return new WaitForSeconds(0.5f);

		// The companion is spawned neutral and trails the hero at speed 2.5 with a follow gap of
		// 3.5 while the three dialog lines play.
		var girlBig = Spawn(MonsterKind.RevoGirl, Player.Neutral, GirlPoint, true);
		girlBig.graphTraveler.SetSpeed(2.5f);
		girlBig.Follow(hero.graphTraveler, 3.5f);
		yield return new WaitForSeconds(1.5f);
		
		yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(girlBig, "nature_mis_17_in_1_nica", 5, null, "start"),
			new DialogConfig(hero, "nature_mis_17_in_2_atara", 3.5f, null, "start"),
            new DialogConfig(girlBig, "nature_mis_17_in_3_nica", 4f, null, "start")));
		
		yield return new WaitForSeconds(0.5f);
		
		The.ui.SetCinematicMode(false, false);
		yield return new WaitForSeconds(1.5f);
		
		// Control returns to the player 1.5 s before she leaves. She is detached from the hero
		// first, then given GirlPointEscape and a faster running speed of 4.
		girlBig.Unfollow();
		girlBig.SetTargetNode(GirlPointEscape);
		girlBig.animator.Running = true;
		girlBig.graphTraveler.SetSpeed(4f);
		
		
		// She is destroyed after a fixed 8 s, whether or not she has reached GirlPointEscape.
		yield return new WaitForSeconds(8f);
		
		girlBig.Destroy();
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
		yield return DefaultWinCondition();
		
		// The steps below run once the default win check hands back control: resources are
		// collected and monsters are sent right before the hero's scripted walk.
		PreWin();
		
		The.ui.SetCinematicMode(true, false);
		GameLogic.CollectAllResources();
		MoveAllMonstersToRight();
		
		// The two loops push the hero right one step per frame. Example, measured along x with
		// MeetingPoint2 at x=20: a hero at x=0 skips the first loop and walks until about x=12,
		// within 8 of the point. A hero at x=15 walks through the point until about x=28, and the
		// second loop is then skipped because he is already to its right.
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
			new DialogConfig(hero, "nature_mis_17_ou_1_atara", 3, null, "end")));
		
		yield return new WaitForSeconds(2f);
		
		Win();
	}
	
	/// <summary>
	/// Places five small cannons on SpawnPoint through SpawnPoint4. Each gets simple AI with
	/// AllowMove off before the AI is enabled, so it acts from its node. The coroutine ends in the
	/// frame it starts.
	/// </summary>
	IEnumerator Creep1()
	{
		var Katjusha1 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint, false);
		var Katjusha2 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint1, false);
		var Katjusha3 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint2, false);
		var Katjusha4 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint3, false);
		var Katjusha5 = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint4, false);
		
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
	
	/// <summary>
	/// Spawns twenty computer-ally units in one frame. Ten Hammers go on SpawnPoint to SpawnPoint7,
	/// with SpawnPoint and SpawnPoint1 receiving two each. Then one RevoGirl goes on each of
	/// SpawnPoint8 through SpawnPoint17.
	/// </summary>
	IEnumerator Creep2()
	{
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
