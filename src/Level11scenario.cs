/*
 * Scripts one mission's intro cutscene, its squad spawns and its outro. StartScenario spawns the
 * hero, then starts three coroutines that run side by side. MainScenario plays the intro, while
 * WinCondition and LoseCondition each wait on a base-class check and then end the mission.
 * MainScenario starts each squad coroutine, waits half a second, then looks up one unit of that
 * kind to speak a dialog line, so each squad must already exist when the lookup runs. Every squad
 * member follows the hero's graph traveler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Level11scenario : NativeScenario {

public Node HeroSpawn;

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
	StartCoroutine(WinCondition());
	StartCoroutine(LoseCondition());
}

/// <summary>
/// Keeps the game in cinematic mode, with the camera locked on the human main building, until all
/// five squads have spoken. It then gives control back and plays two more hero lines.
/// </summary>
IEnumerator MainScenario() {
	The.ui.SetCinematicMode(true, false);

	Building HumanMain = The.gameLogic.FindAnyBuilding(Player.Human, BuildingRole.Main);

	The.ui.CameraFollow(HumanMain.transform, 30, 0);
	The.ui.LockCamera();

	yield return new WaitForSeconds(1.5f);

	yield return ShowDialog(new DialogConfig(hero, "hum_mis_11_in_01_vince", 4.5f, null, "start", false), false);

	// Pushes the hero right, one frame at a time, until it is at least 12 units from the main
	// building. The loop also ends early if the hero is destroyed.
	while (hero != null && Vector3.Distance(hero.transform.position, HumanMain.transform.position) < 12) {
		The.Players.Local.MoveHero(GraphDirection.Right);
		yield return null;
	}
	StartCoroutine(GirlSquad1());
	// Each squad coroutine yields once before it spawns anything, so this half-second pause lets
	// the spawns happen before FindAnyMonster searches for a speaker.
	yield return new WaitForSeconds(0.5f);
	Monster SL1 = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.RevoGirl);
	yield return ShowDialog(new DialogConfig(SL1, "hum_mis_11_in_02_squad", 2, null, "start", false), false);
	StartCoroutine(HammerSquad1());
	yield return new WaitForSeconds(0.5f);
	Monster SL2 = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.Hammer);
	yield return ShowDialog(new DialogConfig(SL2, "hum_mis_11_in_03_squad", 2, null, "start", false), false);
	StartCoroutine(SawSquad1());
	yield return new WaitForSeconds(0.5f);
	Monster SL3 = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.SawMachine);
	yield return ShowDialog(new DialogConfig(SL3, "hum_mis_11_in_04_squad", 2, null, "start", false), false);
	StartCoroutine(CopterSquad1());
	yield return new WaitForSeconds(0.5f);
	Monster SL4 = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.SteamoCopter);
	yield return new WaitForSeconds(0.5f);
	yield return ShowDialog(new DialogConfig(SL4, "hum_mis_11_in_05_squad", 2, null, "start", false), false);
	StartCoroutine(TankSquad1());
	yield return new WaitForSeconds(0.5f);
	Monster SL5 = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.SteamTank);
	// The camera is unlocked before it is pointed at the tank and locked again afterwards. This is
	// the same lock-and-follow pairing used on the main building above.
	The.ui.UnlockCamera();
	The.ui.CameraFollow(SL5.transform, 30, 0);
	The.ui.LockCamera();
	yield return ShowDialog(new DialogConfig(SL5, "hum_mis_11_in_06_squad", 2, null, "start", false), false);
	yield return new WaitForSeconds(0.5f);



	The.ui.SetCinematicMode(false, false);
	The.ui.UnlockCamera();

	yield return ShowDialog(new DialogConfig(hero, "hum_mis_11_ig_01_vince", 2.5f, null, "start", false), false);
	yield return ShowDialog(new DialogConfig(hero, "hum_mis_11_ig_02_vince", 4.5f, null, "start", false), false);



}

/// <summary>
/// Spawns eight RevoGirl units for the human player with no spawn node, each following the hero,
/// with the second Follow argument alternating between 2 and 1. The other squad coroutines follow
/// the same pattern with their own kinds, counts and values.
/// </summary>
IEnumerator GirlSquad1(){
	// The zero-second wait moves the spawns to a later frame instead of running them inside the
	// StartCoroutine call.
	yield return new WaitForSeconds(0);
	Monster Girl1 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl1.Follow (hero.graphTraveler, 2);
	Monster Girl2 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl2.Follow (hero.graphTraveler, 1);
	Monster Girl3 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl3.Follow (hero.graphTraveler, 2);
	Monster Girl4 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl4.Follow (hero.graphTraveler, 1);
	Monster Girl5 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl5.Follow (hero.graphTraveler, 2);
	Monster Girl6 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl6.Follow (hero.graphTraveler, 1);
	Monster Girl7 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl7.Follow (hero.graphTraveler, 2);
	Monster Girl8 = Spawn(MonsterKind.RevoGirl, Player.Human, null, true);
	Girl8.Follow (hero.graphTraveler, 1);

}
IEnumerator HammerSquad1(){
	yield return new WaitForSeconds(0);
	Monster Hammer1 = Spawn(MonsterKind.Hammer, Player.Human, null, true);
	Hammer1.Follow (hero.graphTraveler, 2);
	Monster Hammer2 = Spawn(MonsterKind.Hammer, Player.Human, null, true);
	Hammer2.Follow (hero.graphTraveler, 3);
	Monster Hammer3 = Spawn(MonsterKind.Hammer, Player.Human, null, true);
	Hammer3.Follow (hero.graphTraveler, 4);
	Monster Hammer4 = Spawn(MonsterKind.Hammer, Player.Human, null, true);
	Hammer4.Follow (hero.graphTraveler, 5);
	Monster Hammer5 = Spawn(MonsterKind.Hammer, Player.Human, null, true);
	Hammer5.Follow (hero.graphTraveler, 6);
}
IEnumerator SawSquad1(){
	yield return new WaitForSeconds(0);
	Monster Saw1 = Spawn(MonsterKind.SawMachine, Player.Human, null, true);
	Saw1.Follow (hero.graphTraveler, 2);
	Monster Saw2 = Spawn(MonsterKind.SawMachine, Player.Human, null, true);
	Saw2.Follow (hero.graphTraveler, 4);
}
IEnumerator CopterSquad1(){
	yield return new WaitForSeconds(0);
	Monster Copter1 = Spawn(MonsterKind.SteamoCopter, Player.Human, null, true);
	Copter1.Follow (hero.graphTraveler, 6);
	Monster Copter2 = Spawn(MonsterKind.SteamoCopter, Player.Human, null, true);
	Copter2.Follow (hero.graphTraveler, 3);
}
IEnumerator TankSquad1(){
	yield return new WaitForSeconds(0);
	Monster Tank1 = Spawn(MonsterKind.SteamTank, Player.Human, null, true);
	Tank1.Follow (hero.graphTraveler, 3);
	Monster Tank2 = Spawn(MonsterKind.SteamTank, Player.Human, null, true);
	Tank2.Follow (hero.graphTraveler, 6);
}






/// <summary>
/// Once the base lose check completes, cinematic mode is switched on and Lose is called three
/// seconds later.
/// </summary>
IEnumerator LoseCondition() {
	yield return StartCoroutine(DefaultLoseCondition());
	The.ui.SetCinematicMode(true, false);
	yield return new WaitForSeconds(3);
	Lose();
}

/// <summary>
/// Waits for the base win check, then freezes play, collects all resources and sends every monster
/// right before the closing dialog.
/// </summary>
IEnumerator WinCondition(){
	yield return DefaultWinCondition();
	PreWin();
	The.ui.SetCinematicMode(true, false);
	GameLogic.CollectAllResources();
	MoveAllMonstersToRight();
	yield return new WaitForSeconds(1.5f);
	
	yield return StartCoroutine(ShowDialogsList(0.5f,
                new DialogConfig(hero, "hum_mis_11_ou_01_vince", 2.5f, null, "end", false),
                new DialogConfig(hero, "hum_mis_11_ou_02_vince", 4.0f, null, "end", false)
		
            ));
    		// The goal is cleared only after both closing lines have finished, just before Win.
    		The.ui.ClearGoal();
	Win();

}


}
