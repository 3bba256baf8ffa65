/*
 * Runs the second nature level: the intro dialog hands control back to the player and then starts
 * two rescue events and two idle enemy groups. A neutral Mastadont, stored in ex, faces the hero
 * until the hero nears MeetingPoint. After two lines, a building is handed to ComputerAlly, and
 * destroying CageSlot1 turns ex into a HumanAlly that moves right. Three small mastadonts behind
 * CageSlot2 join the same way and follow ex, or the hero if ex has died. Both ComputerAlly groups
 * face a target and start moving left only once their first Hammer is damaged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Nature02Scenario : NativeScenario
{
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
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public BuildingSpawn CageSlot1;
	public BuildingSpawn CageSlot2;
	
	public AudioClip helloSound;

    /// <summary>
    /// Set by TrapedUnits before its first yield and read by TrapedUnits2 and both creep groups.
    /// This is why TrapedUnits is started first in MainScenario.
    /// </summary>
    Monster ex;
	
	protected override void StartScenario()
	{
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
	}

    IEnumerator MainScenario()
	{
        The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(NativeScenario.hero, "nature_mis_2_in_1_atara", 4.5f)));
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false);	
        The.ui.SetGoal("tut_step_07R_goa_02");
        // These run only after the intro dialog, unlike the win and lose watchers, which start
        // with the level.
        StartCoroutine(TrapedUnits());
        StartCoroutine(TrapedUnits2());
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(Creep1());
        StartCoroutine(Creep2());
    }
	
	IEnumerator LoseCondition()
	{
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(3f); 
        Lose();
	}	

    IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(NativeScenario.hero, "nature_mis_2_ou_1_atara", 3f, null, "end"),
            new DialogConfig(NativeScenario.hero, "nature_mis_2_ou_2_atara", 4.5f, null, "end")
            ));
        yield return new WaitForSeconds(0.5f);
        Win();
    }
    
	IEnumerator TrapedUnits()
	{
        // Both buildings start Neutral. The one at MeetingPoint goes to ComputerAlly after the two
        // dialogs, and the one at SpawnPoint10 only after ex is released and its last line has
        // been shown.
        MeetingPoint.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.Neutral));
        SpawnPoint10.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.Neutral));
        ex = Spawn(MonsterKind.Mastadont, Player.Neutral, SpawnPoint, true, null, true);
        // ex keeps facing the hero until the hero reaches MeetingPoint. The 9 passed to that wait
        // is its range argument.
        ex.StartLookAtTarget(NativeScenario.hero.attackable);
        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint, 9f));
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_2_ig_1_atara", 3f, null, null));
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_2_ig_2_atara", 2.5f, null, null));
        MeetingPoint.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
        yield return StartCoroutine(WaitForBuildingDestructedAtSlot(CageSlot1));
        ex.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        ex.StartMove(GraphDirection.Right);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_2_ig_3_atara", 3f, null, null));
        SpawnPoint10.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
	}
    IEnumerator TrapedUnits2()
    {
        Monster Archer1 = Spawn(MonsterKind.MastadontSmall, Player.Neutral, SpawnPoint1, true, null, true);
        Monster Archer2 = Spawn(MonsterKind.MastadontSmall, Player.Neutral, SpawnPoint2, true, null, true);
        Monster Archer3 = Spawn(MonsterKind.MastadontSmall, Player.Neutral, SpawnPoint3, true, null, true);
        Archer1.StartLookAtTarget(ex.attackable);
        Archer2.StartLookAtTarget(ex.attackable);
        Archer3.StartLookAtTarget(ex.attackable);
        yield return StartCoroutine(WaitForBuildingDestructedAtSlot(CageSlot2));
        Archer1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer2.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer3.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        // Checked once, at release time: the followers pick ex if it is still alive and the hero
        // otherwise. They are given distances of 1.5, 2.5 and 3.5, so each follows at its own
        // offset.
        if (ex.IsAlive())
        {
        Archer1.Follow(ex.graphTraveler,1.5f);
        Archer2.Follow(ex.graphTraveler, 2.5f);
        Archer3.Follow(ex.graphTraveler, 3.5f);
        }
        else {
            Archer1.Follow(NativeScenario.hero.graphTraveler, 1.5f);
            Archer2.Follow(NativeScenario.hero.graphTraveler, 2.5f);
            Archer3.Follow(NativeScenario.hero.graphTraveler, 3.5f);
        }
    }

    IEnumerator Creep1()
    {
        Monster Cr1 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint4, true, null, true);
        Monster Cr2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true, null, true);
        Monster Cr3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint6, true, null, true);
        Cr1.StartLookAtTarget(ex.attackable);
        Cr2.StartLookAtTarget(ex.attackable);
        Cr3.StartLookAtTarget(ex.attackable);
        // Only Cr2 and Cr3 advance once Cr1 falls below the 0.99 threshold. Cr1 itself gets no
        // move order here.
        yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
        Cr2.StartMove(GraphDirection.Left);
        Cr3.StartMove(GraphDirection.Left);
    }
    
    IEnumerator Creep2()
    {
        Monster Cr1 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint7, true, null, true);
        Monster Cr2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint8, true, null, true);
        Monster Cr3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint9, true, null, true);
        Monster Cr4 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint10, true, null, true);
        Monster Cr5 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint11, true, null, true);
        Monster Cr6 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint12, true, null, true);
        // The SawMachine is not stored, so this coroutine gives it no look or move order.
        Spawn(MonsterKind.SawMachine, Player.ComputerAlly, SpawnPoint13, true, null, true);
        Cr1.StartLookAtTarget(Cr4.attackable);
        Cr2.StartLookAtTarget(Cr4.attackable);
        Cr3.StartLookAtTarget(Cr4.attackable);
        Cr5.StartLookAtTarget(Cr4.attackable);
        Cr6.StartLookAtTarget(Cr4.attackable);
        // Cr1 again acts as the trigger and stays put, while the other five, including the look
        // target Cr4, start moving left.
        yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
        Cr2.StartMove(GraphDirection.Left);
        Cr3.StartMove(GraphDirection.Left);
        Cr4.StartMove(GraphDirection.Left);
        Cr5.StartMove(GraphDirection.Left);
        Cr6.StartMove(GraphDirection.Left);
    }
}
