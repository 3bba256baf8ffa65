/*
 * Plays a mission in which the hero meets an invulnerable neutral soldier and then either survives
 * a countdown or meets the base win check. StartScenario places allied archers first, then runs
 * the intro, lose and win coroutines in parallel. Timer and WinCondition share the Win1 and Win2
 * flags, so whichever finishes first starts the single WinCondition2 outro and the other only sets
 * its flag. WinCondition stops Timer by name, which works because Timer was started with its
 * string name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Level12scenario : NativeScenario {

public Node HeroSpawn;

public Node MeetingPoint;
public Node SoldierSpawn;
public Node Soldierlooking;
public Node MeetingPoint1;
public Node MeetingPoint2;
public List<Node> Archers;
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
public Node MonsterSpawn10;
public Node MonsterSpawn11;
public Node MonsterSpawn12;
public Node MonsterSpawn13;
public Node MonsterSpawn14;
public AudioClip helloSound;
/// <summary>
/// Created in MainScenario and used again by WinCondition2 for the camera, a dialog line and the
/// crystal drop, so the outro depends on the intro having run.
/// </summary>
private Monster soldier;
private bool Win1 = false;
private bool Win2 = false;



protected override void StartScenario() {
	SpawnHero(Player.Human, HeroSpawn);
	ArcherTowers();
	StartCoroutine(MainScenario());

	StartCoroutine(LoseCondition());
	StartCoroutine(WinCondition());
}

IEnumerator MainScenario() {
	The.ui.SetCinematicMode(true, false);
	
// Makes the soldier effectively unkillable: huge cinematic HP, invulnerability, no AI, a hidden
// health bar and no movement.
soldier = Spawn(MonsterKind.Hammer, Player.Neutral, SoldierSpawn, true);
soldier.attackable.SetMaxHpCinematic(100000);
soldier.ai.Disable();
soldier.healthBar.visible = false;
soldier.attackable.SetInvul();
soldier.StopMove();
		
// A hidden, invulnerable RevoGirl whose only role is to give the soldier something to face at the
// Soldierlooking node.
Monster SoldierLookingAt = Spawn(MonsterKind.RevoGirl, Player.Neutral, Soldierlooking, true);
SoldierLookingAt.attackable.SetMaxHpCinematic(100000);
SoldierLookingAt.ai.Disable();
SoldierLookingAt.healthBar.visible = false;
SoldierLookingAt.attackable.SetInvul();
SoldierLookingAt.attackable.HideForced();

	soldier.StartLookAtTarget (SoldierLookingAt.attackable);
		
	yield return new WaitForSeconds(1.5f);

	
	while (hero != null && Vector3.Distance(hero.transform.position, soldier.transform.position) > 4) {
		The.Players.Local.MoveHero(GraphDirection.Right);
		yield return null;
	}
	
	yield return StartCoroutine(WaitForHeroAppearsAt(MonsterSpawn, 6.0f));
		yield return new WaitForSeconds(1f);
		hero.StartLookAtTarget (soldier.attackable);
		// This call is not awaited, so the three dialog lines play while the soldier turns to the
		// hero after 1.5 seconds and walks to Soldierlooking four seconds after that.
		StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "hum_mis_12_in_01_vince", 3, null, "start", false),
			new DialogConfig(soldier, "hum_mis_12_in_02_since", 2.5f, null, "start", false),
			new DialogConfig(hero, "hum_mis_12_in_03_vince", 4.0f, null, "start", false)
		));

	yield return new WaitForSeconds(1.5f);
	soldier.StartLookAtTarget (hero.attackable);
		yield return new WaitForSeconds(4);
		soldier.SetTargetNode(Soldierlooking);
	yield return new WaitForSeconds(2f);
	
	The.ui.SetCinematicMode(false, false);
	
	StartCoroutine("Timer");
	yield return StartCoroutine( WaitForHeroAppearsWith (MonsterKind.MastadontBoss, 8f));
	yield return ShowDialog(new DialogConfig(hero, "hum_mis_12_ig_01_vince", 4f, null, "mid", false), false);
	yield return ShowDialog(new DialogConfig(soldier, "hum_mis_12_ig_02_since", 3f, null, "mid", false), false);

}

IEnumerator Timer(){
	// Refreshes the goal text once per second with the remaining time from LeftString until
	// IsEnded reports true.
	Timer timer = new Timer (279);	
	while(!timer.IsEnded()){
		The.ui.SetInstantGoal("hum_mis_12_goa_01", new object[] { timer.LeftString() });
		yield return new WaitForSeconds(1);
	}
	PreWin();
	Win1 = true;
	if (!Win2){
		StartCoroutine(WinCondition2());
	}		

}


IEnumerator LoseCondition() {
	yield return StartCoroutine(DefaultLoseCondition());
	The.ui.SetCinematicMode(true, false);
	yield return new WaitForSeconds(3);
	Lose();
}

IEnumerator WinCondition(){
	yield return DefaultWinCondition();
	PreWin();
	Win2 = true;
	if (!Win1){
		StartCoroutine(WinCondition2());
		StopCoroutine("Timer");
	}
	
}
IEnumerator WinCondition2(){
	The.ui.ClearGoal();
	// The outro stops with no win if either the hero or the local main building is no longer
	// alive.
	if (!Monster.IsAlive(hero)) yield break;
	if (!Building.IsAlive(The.Players.Local.Main)) yield break;
	The.ui.SetCinematicMode(true, false);

	// Walks the hero left until it is within 28 units of HeroSpawn. Then, with the camera locked
	// on the soldier, walks it right until it is 28 or more units away again.
	while (hero != null && Vector3.Distance(hero.transform.position, HeroSpawn.transform.position) > 28) {
		The.Players.Local.MoveHero(GraphDirection.Left);
		yield return null;
	}
	
	The.ui.CameraFollow (soldier.transform, 6.0f, 0);
	The.ui.LockCamera();

while (hero != null && Vector3.Distance(hero.transform.position, HeroSpawn.transform.position) < 28) {
		The.Players.Local.MoveHero(GraphDirection.Right);
		yield return null;
	}
	

	
	soldier.Follow (hero.graphTraveler, 3);
	MoveAllMonstersToLeft ();
	
	yield return ShowDialog(new DialogConfig(soldier, "hum_mis_12_ou_01_since", 5.5f, null, "time", false), false);
	// Drops 2000 crystal at the soldier's graph position, between the two closing lines.
	The.gameLogic.DropResource (ResourceType.Crystal, 2000, soldier.graphTraveler.graphPosition, 8);
	yield return ShowDialog(new DialogConfig(hero, "hum_mis_12_ou_02_vince", 4.5f, null, "time", false), false);


Win();
}





void ArcherTowers(){
	foreach (Node Archer in Archers){
		// Each archer node gets two ElfArchers for the allied computer. They are set flying,
		// scaled to 0.8 and given simple AI that cannot move, and the AI is enabled last, after
		// these settings are applied.
		for (int i = 0; i < 2; i++){
		Monster Archer1 = Spawn(MonsterKind.ElfArcher, Player.ComputerAlly, Archer, true);
		Archer1.attackable.SetFlying();
		Archer1.SetScale(0.8f);
		Archer1.SetSimpleAi();
		Archer1.ai.AllowMove = false;
		Archer1.ai.Enable();
		}
	}

}
}
