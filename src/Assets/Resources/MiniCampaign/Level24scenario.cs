/*
 * Runs level 24 as parallel coroutines started from StartScenario: an intro that plays two hero
 * dialogs in cinematic mode and then releases three computer scorpions, a lose watcher, and a win
 * watcher. On a win, the camera switches to cinematic mode and a neutral Atara spawns at
 * MeetingPoint2. The hero is then walked right until it is within 5 units of MeetingPoint, and the
 * closing exchange plays before Win.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Level24scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public Node MonsterSpawn;
	public Node MonsterSpawn1;
	public Node MonsterSpawn2;
	public Node MonsterSpawn3;
	public Node MonsterSpawn4;
	public Node MonsterSpawn5;
	public Node MonsterSpawn6;
	public Node MonsterSpawn7;
	public Node MonsterSpawn8;
	public Node MonsterSpawn9;
	
	public AudioClip helloSound;
	
	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
		// None of the three coroutines is awaited, so the win and lose watchers are already active
		// during the intro cinematic.
		StartCoroutine(MainScenario());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}

	IEnumerator MainScenario()
	{
	    The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(1.5f); 
		yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(NativeScenario.hero, "hum_mis_24_in_01_vince", 3.5f ), new DialogConfig(NativeScenario.hero, "hum_mis_24_in_02_vince", 6.5f )));
		// Creep1 is started without yield, so the scorpions appear while cinematic mode is still
		// on, one second before control returns.
		StartCoroutine(Creep1());
		yield return new WaitForSeconds(1f);
		The.ui.SetCinematicMode(false);	
		The.ui.SetGoal("tut_step_07R_goa_02");
	}
	
	IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());	
		yield return new WaitForSeconds(3f); 
		Lose();
	}	

	IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();
		PreWin();
		MoveAllMonstersToRight();
		The.ui.SetCinematicMode(true);
		Monster Atara1 = Spawn(MonsterKind.Atara, Player.Neutral, MeetingPoint2, true, null, false);
		GameLogic.CollectAllResources();
		yield return new WaitForSeconds(1.5f); 
		// A rightward move is issued every frame until the hero is within 5 units. From 12 units
		// away, for example, the loop runs until the distance drops to 5 or less. A null hero ends
		// the loop at once.
		while (hero != null && Vector3.Distance(hero.transform.position, MeetingPoint.transform.position) > 5)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}
		yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(Atara1, "hum_mis_24_ou_01_atara", 2.5f ), new DialogConfig(NativeScenario.hero, "hum_mis_24_ou_02_vince", 2.5f )));
		yield return new WaitForSeconds(1f);
		Win();
	}
	
	IEnumerator Creep1()
	{
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn7, true, null, true);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn8, true, null, true);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn9, true, null, true);
		yield break;
	}	
}
