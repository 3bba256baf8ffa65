/*
 * Runs the first nature level: the hero spawns, and five coroutines start together for the intro
 * dialogs, a trapped-archer event, an idle enemy group, and the lose and win watchers. Three
 * neutral elf archers wait by the neutral building at CageSlot until the hero comes near. The
 * building is then handed to ComputerAlly, and once it is destroyed the archers become HumanAlly
 * and move right. Three ComputerAlly units spawn with AI off, facing an archer, and wake either
 * when the hero gets close to the Hammer or when the Hammer takes damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Nature01Scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node SpawnPoint;
	public Node SpawnPoint1;
	public Node SpawnPoint2;
	public Node SpawnPoint3;
	public Node SpawnPoint4;
	public Node SpawnPoint5;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public BuildingSpawn CageSlot;

	public AudioClip helloSound;

    /// <summary>
    /// These are held as fields so that Distance, a separate coroutine, can re-enable their AI.
    /// </summary>
    public Monster Cr1;
    public Monster Cr2;
    public Monster Cr3;

	protected override void StartScenario()
	{
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        // TrapedUnits must start before Creep1. Its archers are spawned before its first yield,
        // and Creep1 looks one of them up with FindAnyMonster immediately.
        StartCoroutine(TrapedUnits());
        StartCoroutine(Creep1());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
	}

    IEnumerator MainScenario()
	{
        The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(NativeScenario.hero, "nature_mis_1_in_1_atara", 4.5f),
            new DialogConfig(NativeScenario.hero, "nature_mis_1_in_2_atara", 3f)
            ));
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
        yield return DefaultWinCondition();
        PreWin();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(NativeScenario.hero, "nature_mis_1_ou_1_atara", 3.5f, null, "end"),
            new DialogConfig(NativeScenario.hero, "nature_mis_1_ou_2_atara", 3f, null, "end")
            ));
        yield return new WaitForSeconds(1.5f);
        Win();
    }

    IEnumerator TrapedUnits()
	{
        // The building stays Neutral while the archers talk and is handed to ComputerAlly only
        // after the dialogs. Its destruction is what releases the archers.
        CageSlot.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.Neutral));
        Monster Archer = Spawn(MonsterKind.ElfArcher, Player.Neutral, SpawnPoint, true, null, true);
        Monster Archer1 = Spawn(MonsterKind.ElfArcher, Player.Neutral, SpawnPoint1, true, null, true);
        Monster Archer2 = Spawn(MonsterKind.ElfArcher, Player.Neutral, SpawnPoint2, true, null, true);
        yield return StartCoroutine(WaitForHeroAppearsAt(SpawnPoint, 10f));
        yield return StartCoroutine(ShowDialogsList(0.5f, 
                                                    new DialogConfig(Archer, "nature_mis_1_ig_1_archer", 2.5f, null, "trap"),
                                                    new DialogConfig(Archer1, "nature_mis_1_ig_2_archer", 3f, null, "trap")
        ));
        CageSlot.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
        yield return StartCoroutine(WaitForBuildingDestructedAtSlot(CageSlot));
        Archer.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer2.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Archer.StartMove(GraphDirection.Right);
        Archer1.StartMove(GraphDirection.Right);
        Archer2.StartMove(GraphDirection.Right);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_1_ig_3_atara", 3f, null, null));
        yield return ShowDialog(new DialogConfig(Archer2, "nature_mis_1_ig_4_archer", 3f, null, null));
	}

    IEnumerator Creep1()
    {
        Cr1 = Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint3, true, null, true);
        // AI stays off so that the group holds position facing the archer until one of the two
        // wake-up triggers fires.
        Cr1.ai.Disable();
        Cr2 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint4, true, null, true);
        Cr2.ai.Disable();
        Cr3 = Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, SpawnPoint5, true, null, true);
        Cr3.ai.Disable();
        Monster Archer = The.gameLogic.FindAnyMonster(Player.Neutral,MonsterKind.ElfArcher);
        Cr1.StartLookAtTarget(Archer.attackable);
        Cr2.StartLookAtTarget(Archer.attackable);
        Cr3.StartLookAtTarget(Archer.attackable);
        // Distance runs alongside the HP wait below. Whichever finishes first enables the AI, and
        // the later Enable calls repeat it.
        StartCoroutine(Distance());
        yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
        Cr1.ai.Enable();
        Cr2.ai.Enable();
        Cr3.ai.Enable();
    }
    
    IEnumerator Distance()
    {
        // Waits for the hero to come near a Hammer, passing 3 as the distance argument.
        yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.Hammer, 3F));
        Cr1.ai.Enable();
        Cr2.ai.Enable();
        Cr3.ai.Enable();
    }
}
