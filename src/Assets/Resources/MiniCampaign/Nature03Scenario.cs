/*
 * Runs the third nature level, starting the intro, rescue, enemy, lose and win coroutines together
 * when the hero spawns. Three neutral small eagles face the hero until it nears MeetingPoint.
 * After two lines, the building at CageSlot1 goes from Neutral to ComputerAlly, and its
 * destruction turns the eagles into HumanAlly followers of the hero. A ComputerAlly group of three
 * faces a SawMachine, and once the Hammer is damaged, the two RevoGirls and the SawMachine move
 * left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Nature03Scenario : NativeScenario
{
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
	public BuildingSpawn CageSlot1;
	
	public AudioClip helloSound;
	
	protected override void StartScenario()
	{
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(TrapedUnits());
        StartCoroutine(Creep1());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
	}

    IEnumerator MainScenario()
	{
        The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(NativeScenario.hero, "nature_mis_3_in_1_atara", 2.5f), new DialogConfig(NativeScenario.hero, "nature_mis_3_in_2_atara", 4.5f)));
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false);	
        The.ui.SetGoal("tut_step_07R_goa_02");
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
        // Unlike the lose path, this one collects resources and sends the remaining monsters right
        // before the closing line plays.
        yield return DefaultWinCondition();
        PreWin();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(NativeScenario.hero, "nature_mis_3_ou_1_atara", 4f, null, "end")));
        yield return new WaitForSeconds(0.5f);
        Win();
    }

    IEnumerator TrapedUnits()
	{
        // The building stays Neutral during the approach and dialogs and is handed to ComputerAlly
        // only after both lines. Its destruction then releases the eagles.
        CageSlot1.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.Neutral));
        Monster Archer = Spawn(MonsterKind.EagleSmall, Player.Neutral, SpawnPoint, true, null, true);
        Monster Archer1 = Spawn(MonsterKind.EagleSmall, Player.Neutral, SpawnPoint1, true, null, true);
        Monster Archer2 = Spawn(MonsterKind.EagleSmall, Player.Neutral, SpawnPoint2, true, null, true);
        Archer.StartLookAtTarget(NativeScenario.hero.attackable);
        Archer1.StartLookAtTarget(NativeScenario.hero.attackable);
        Archer2.StartLookAtTarget(NativeScenario.hero.attackable);
        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint, 10f));
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_3_ig_1_atara", 3f, null, null));
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_3_ig_2_atara", 4f, null, null));
        CageSlot1.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
        yield return StartCoroutine(WaitForBuildingDestructedAtSlot(CageSlot1));
        Archer.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer2.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        // The followers use distances of 2, 3.5 and 5, each 1.5 apart, so each trails the hero at
        // its own offset.
        Archer.Follow(NativeScenario.hero.graphTraveler, 2f);
        Archer1.Follow(NativeScenario.hero.graphTraveler, 3.5f);
        Archer2.Follow(NativeScenario.hero.graphTraveler, 5f);	
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_3_ig_3_atara", 2.5f, null, null));
	}

    IEnumerator Creep1()
    {
        Monster Cr1 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint3, true, null, true);
        Monster Cr2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint4, true, null, true);
        Monster Cr3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true, null, true);
        Monster Cr4 = Spawn(MonsterKind.SawMachine, Player.ComputerAlly, SpawnPoint6, true, null, true);
        Cr1.StartLookAtTarget(Cr4.attackable);
        Cr2.StartLookAtTarget(Cr4.attackable);
        Cr3.StartLookAtTarget(Cr4.attackable);
        // Cr1 is the trigger and gets no move order. Here the moves go through the scenario's
        // StartMove helper rather than Monster.StartMove, which the other levels call directly.
        yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
        StartMove(Cr2, GraphDirection.Left);
        StartMove(Cr3, GraphDirection.Left);
        StartMove(Cr4, GraphDirection.Left);
    }
}
