/*
 * Runs a mission built from an intro dialog, a creep placement step and parallel win and lose
 * checks, with eagles as the computer's creeps. After the base win check passes, every monster is
 * sent right and two closing lines play before Win.
 */
using UnityEngine;
using System.Collections;

class Level14scenario : NativeScenario {

public Node HeroSpawn;

public Node MeetingPoint;
public Node MeetingPoint1;
public Node MeetingPoint2;
public Node MonsterSpawn;
public Node MonsterSpawn1;
public Node MonsterSpawn2;
public Node EagleBig1;
public Node EagleSmall1;
public Node EagleSmall2;
public Node EagleSmall3;
public Node EagleBig2;
public Node EagleSmall4;
public Node EagleSmall5;
public Node EagleSmall6;
public Node EagleSmall7;
public Node EagleSmall8;

public AudioClip helloSound;


protected override void StartScenario() {
	SpawnHero(Player.Human, HeroSpawn);

	StartCoroutine(MainScenario());
	StartCoroutine(Creep1());

	StartCoroutine(LoseCondition());
	StartCoroutine(WinCondition());
}

IEnumerator MainScenario() {
	The.ui.SetCinematicMode(true, false);
	
	yield return new WaitForSeconds(1.5f);
	yield return StartCoroutine(ShowDialogsList(0.5f,
                new DialogConfig(hero, "hum_mis_14_in_01_vince", 3, null, "start", false),
                new DialogConfig(hero, "hum_mis_14_in_02_vince", 3, null, "start", false)
            ));
	// A short pause after the intro lines, before control is given back and the goal is shown.
	yield return new WaitForSeconds(0.5f);
	The.ui.SetCinematicMode(false, false);
	
	The.ui.SetGoal("tut_step_07R_goa_02");
}

IEnumerator LoseCondition() {
	yield return StartCoroutine(DefaultLoseCondition());
	yield return new WaitForSeconds(3);
	Lose();
}

IEnumerator WinCondition(){
	yield return DefaultWinCondition();
	// PreWin runs right after the base win check, ahead of cinematic mode, the monster move and
	// the dialog delays.
	PreWin();

	The.ui.SetCinematicMode(true, false);
	
	MoveAllMonstersToRight();
	yield return new WaitForSeconds(1.5f);
	yield return StartCoroutine(ShowDialogsList(0.5f,
                new DialogConfig(hero, "hum_mis_14_ou_01_vince", 2.5f, null, "end", false),
                new DialogConfig(hero, "hum_mis_14_ou_02_vince", 3.5f, null, "end", false)
            ));
	yield return new WaitForSeconds(1.5f);
	Win();
}
/// <summary>
/// Spawns two large Eagles and eight small ones for the computer player, each at its own named
/// node. The yield break returns right after, so all ten appear in the coroutine's first step.
/// </summary>
IEnumerator Creep1(){
	Spawn(MonsterKind.Eagle, Player.Computer, EagleBig1, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall1, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall2, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall3, true);
	Spawn(MonsterKind.Eagle, Player.Computer, EagleBig2, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall4, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall5, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall6, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall7, true);
	Spawn(MonsterKind.EagleSmall, Player.Computer, EagleSmall8, true);
	yield break;
}
}
