/*
 * Runs a short mission with an intro dialog, a fixed group of Ent creeps for the computer player,
 * and the shared win and lose handling. StartScenario starts the intro, the creep placement and
 * both end checks as parallel coroutines.
 */
using UnityEngine;
using System.Collections;

class Level13scenario : NativeScenario {
public Node HeroSpawn;

public Node CreepP1;
public Node CreepP2;
public Node CreepP3;
public Node CreepP4;
public Node CreepP5;

public Node MeetingPoint;
public Node MeetingPoint1;
public Node MeetingPoint2;

public Node MonsterSpawn;
public Node MonsterSpawn1;
public Node MonsterSpawn2;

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
                new DialogConfig(hero, "hum_mis_13_in_01_vince", 3, null, "start", false),
                new DialogConfig(hero, "hum_mis_13_in_02_vince", 2, null, "start", false)
            ));
	yield return new WaitForSeconds(0.5f);
	The.ui.SetCinematicMode(false, false);
	
	// The goal is shown only after cinematic mode has been turned off.
	The.ui.SetGoal("tut_step_07R_goa_02");
}

/// <summary>
/// Unlike the win path, this path does not switch on cinematic mode before the three-second delay
/// and Lose.
/// </summary>
IEnumerator LoseCondition() {
	yield return StartCoroutine(DefaultLoseCondition());
	yield return new WaitForSeconds(3);
	Lose();
}

IEnumerator WinCondition(){
	yield return DefaultWinCondition();
	PreWin();

	The.ui.SetCinematicMode(true, false);
	
	MoveAllMonstersToRight();
	yield return new WaitForSeconds(1.5f);
	yield return StartCoroutine(ShowDialogsList(0.5f,
                new DialogConfig(hero, "hum_mis_13_ou_01_vince", 3.5f, null, "end", false)
            ));
	yield return new WaitForSeconds(1.5f);
	Win();
}
/// <summary>
/// Places two small Ents at CreepP1 and CreepP2, a large Ent at CreepP4, and two more small Ents at
/// CreepP3 and CreepP5 that turn to face the large one. The yield break only makes the method a
/// coroutine; all spawns happen before it ends.
/// </summary>
IEnumerator Creep1(){
	Spawn(MonsterKind.EntSmall, Player.Computer, CreepP1, true);
	Spawn(MonsterKind.EntSmall, Player.Computer, CreepP2, true);
	Monster CR = Spawn(MonsterKind.Ent, Player.Computer, CreepP4, true);
	Monster CR1 = Spawn(MonsterKind.EntSmall, Player.Computer, CreepP3, true);
	Monster CR2 = Spawn(MonsterKind.EntSmall, Player.Computer, CreepP5, true);
	CR1.StartLookAtTarget (CR.attackable);
	CR2.StartLookAtTarget (CR.attackable);
	yield break;
}
}
