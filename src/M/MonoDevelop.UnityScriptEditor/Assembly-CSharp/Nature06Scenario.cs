/*
 * Runs a rescue mission as parallel coroutines started together. An EntBoss (Ape) begins neutral
 * at SpawnPoint; after the hero reaches MeetingPoint2 and a short exchange, the Cage1 building is
 * handed to the computer ally. Destroying it moves Ape to the human ally and sends it right, while
 * the boss saw machine moves left. Ape also switches sides if Saw reaches MeetingPoint2 first, and
 * two copters patrol between the meeting points. Ape's death ends the mission through
 * LoseCondition2, and WinCondition calls Win only while Ape is alive.
 */
using System.Collections;
using UnityEngine;

internal class Nature06Scenario : NativeScenario
{
    public Node HeroSpawn;
    public Node SpawnPoint;
    public Node SpawnPoint1;
    public Node SpawnPoint2;
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;
    public BuildingSpawn Cage1;
    public AudioClip helloSound;
    private Monster Cr1;
    private Monster Cr2;
    private Monster Saw;
    /// <summary>
    /// Assigned at the start of TrapedUnits; Creep, LoseCondition2 and WinCondition all read it
    /// later.
    /// </summary>
    private Monster Ape;

    private IEnumerator Creep()
    {
        this.Saw = this.Spawn(MonsterKind.SawMachineBoss, Player.ComputerAlly, this.SpawnPoint1, true, null, true);
        // Ape is read only after this wait, and by then TrapedUnits, started in the same call, has
        // assigned it.
        yield return base.StartCoroutine(this.WaitForUnitAppearsAt(this.Saw, this.MeetingPoint2, 9f));
        // Skips SetPlayer when the cage path in TrapedUnits has already moved Ape to the human
        // ally.
        if (this.Ape.IsAlive() && this.Ape.attackable.player != The.Players.GetPlayer(Player.HumanAlly))
        {
            this.Ape.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        }
    }

    private IEnumerator LoseCondition()
    {
        yield return base.StartCoroutine(this.DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        this.Lose();
    }

    private IEnumerator LoseCondition2()
    {
        // Continues only once Ape dies; the hero is then made invulnerable before the failure
        // dialogue and Lose.
        yield return base.StartCoroutine(this.WaitForDeath(this.Ape));
        The.ui.SetGoal("los_goa_01", new object[0]);
        NativeScenario.hero.attackable.SetInvul();
        yield return new WaitForSeconds(2f);
        The.ui.SetCinematicMode(true, false);
        yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
        {
            new DialogConfig(NativeScenario.hero, "nature_mis_6_ou_1_atara", 2.5f, null, "end2", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_6_ou_2_atara", 4f, null, "end2", false)
        }));
        yield return new WaitForSeconds(1.5f);
        this.Lose();
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(1.5f);
        yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
        {
            new DialogConfig(NativeScenario.hero, "nature_mis_6_in_1_atara", 4.5f, null, "start", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_6_in_2_atara", 4f, null, "start", false)
        }));
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
        // The second copter starts 3 s after the first and walks the same two points in reverse
        // order.
        this.Patrol1();
        yield return new WaitForSeconds(3f);
        this.Patrol2();
    }

    private void Patrol1()
    {
        // Spawned with a null node; its route comes from the Patrol call.
        this.Cr1 = this.Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true, null, true);
        this.Patrol(this.Cr1, new Node[] { this.MeetingPoint, this.MeetingPoint1 });
    }

    private void Patrol2()
    {
        this.Cr2 = this.Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true, null, true);
        this.Patrol(this.Cr2, new Node[] { this.MeetingPoint1, this.MeetingPoint });
    }

    private IEnumerator TrapedUnits()
    {
        this.Ape = this.Spawn(MonsterKind.EntBoss, Player.Neutral, this.SpawnPoint, true, null, true);
        yield return base.StartCoroutine(this.WaitForHeroAppearsAt(this.MeetingPoint2, 10f));
        yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
        {
            new DialogConfig(this.Ape, "nature_mis_6_ig_1_ape", 2.5f, null, "mid", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_6_ig_2_atara", 2.5f, null, "mid", false),
            new DialogConfig(this.Ape, "nature_mis_6_ig_3_ape", 3f, null, "mid", false)
        }));
        // Cage1's building is switched to the computer ally only after the exchange has played;
        // the next wait ends when that slot's building is destroyed.
        this.Cage1.slot.buildingSpawn.building.attackable.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
        yield return base.StartCoroutine(this.WaitForBuildingDestructedAtSlot(this.Cage1));
        if (this.Ape.attackable.player != The.Players.GetPlayer(Player.HumanAlly))
        {
            this.Ape.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        }
        this.Ape.StartMove(GraphDirection.Right);
        // Saw may already be dead by now, so it is sent left only while alive.
        if (this.Saw.IsAlive())
        {
            this.Saw.StartMove(GraphDirection.Left);
        }
        yield return new WaitForSeconds(1f);
        this.ShowDialog(new DialogConfig(this.Ape, "nature_mis_6_ig_4_ape", 3.5f, null, null, false), false);
        The.ui.SetGoal("nature_mis_6_ig_1_goa", new object[0]);
    }

    private IEnumerator WinCondition()
    {
        yield return this.DefaultWinCondition();
        this.PreWin();
        The.ui.SetCinematicMode(true, false);
        // If Ape has died, this branch is skipped and the coroutine ends without Win, leaving the
        // outcome to LoseCondition2.
        if (this.Ape.IsAlive())
        {
            GameLogic.CollectAllResources();
            this.MoveAllMonstersToRight();
            yield return new WaitForSeconds(1.5f);
            this.Ape.StartLookAtTarget(NativeScenario.hero.attackable);
            yield return new WaitForSeconds(1.5f);
            yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
            {
                new DialogConfig(this.Ape, "nature_mis_6_ou_3_ape", 3.5f, null, "end", false),
                new DialogConfig(this.Ape, "nature_mis_6_ou_4_ape", 3f, null, "end", false),
                new DialogConfig(NativeScenario.hero, "nature_mis_6_ou_5_atara", 3f, null, "end", false)
            }));
            yield return new WaitForSeconds(2f);
            this.Win();
        }
    }

    protected override void StartScenario()
    {
        // SpawnHero runs first. Creep's spawn of Saw and TrapedUnits' spawn of Ape both happen
        // inside this call, before LoseCondition2 and WinCondition begin waiting on Ape.
        this.SpawnHero(Player.Human, this.HeroSpawn);
        base.StartCoroutine(this.MainScenario());
        base.StartCoroutine(this.Creep());
        base.StartCoroutine(this.TrapedUnits());
        base.StartCoroutine(this.LoseCondition());
        base.StartCoroutine(this.LoseCondition2());
        base.StartCoroutine(this.WinCondition());
    }
}
