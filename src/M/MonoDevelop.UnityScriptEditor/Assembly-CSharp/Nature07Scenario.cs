/*
 * Runs a mission as parallel coroutines: an opening cinematic, two creep spawns, and lose and win
 * watchers. Eight computer-allied RevoGirls are planted at SpawnPoint through SpawnPoint7 with
 * simple AI, movement off and facing the hero. Four Hammers spawn in pairs at SpawnPoint8 and
 * SpawnPoint9.
 */
using System.Collections;
using UnityEngine;

internal class Nature07Scenario : NativeScenario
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
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;
    public AudioClip helloSound;

    private IEnumerator Creep1()
    {
        Node[] points = new Node[]
        {
            this.SpawnPoint, this.SpawnPoint1, this.SpawnPoint2, this.SpawnPoint3,
            this.SpawnPoint4, this.SpawnPoint5, this.SpawnPoint6, this.SpawnPoint7
        };
        foreach (Node point in points)
        {
            Monster girl = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, point, true, null, true);
            // The ai is configured after SetSimpleAi, and AllowMove is cleared before Enable, so
            // each girl is enabled with movement already off.
            girl.SetSimpleAi();
            girl.ai.AllowMove = false;
            girl.ai.Enable();
            // Reads NativeScenario.hero, so this depends on SpawnHero having run before this
            // coroutine starts.
            girl.StartLookAtTarget(NativeScenario.hero.attackable);
        }
        // Creep1 and Creep2 contain no waits, so each finishes entirely within its StartCoroutine
        // call.
        yield break;
    }

    private IEnumerator Creep2()
    {
        // Two Hammers share each of the two spawn nodes.
        this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint8, true, null, true);
        this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint8, true, null, true);
        this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint9, true, null, true);
        this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint9, true, null, true);
        yield break;
    }

    private IEnumerator LoseCondition()
    {
        yield return base.StartCoroutine(this.DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        this.Lose();
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(1.5f);
        yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
        {
            new DialogConfig(NativeScenario.hero, "nature_mis_7_in_1_atara", 3f, null, "start", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_7_in_2_atara", 3.5f, null, "start", false)
        }));
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
    }

    private IEnumerator WinCondition()
    {
        // Win follows only once DefaultWinCondition completes; resources are then collected and
        // units moved right before the closing dialogue.
        yield return this.DefaultWinCondition();
        this.PreWin();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        this.MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);
        yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
        {
            new DialogConfig(NativeScenario.hero, "nature_mis_7_ou_1_atara", 5.5f, null, "end", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_7_ou_2_atara", 4f, null, "end", false)
        }));
        yield return new WaitForSeconds(2f);
        this.Win();
    }

    protected override void StartScenario()
    {
        // SpawnHero must come before Creep1 is started because the girls turn toward the hero.
        this.SpawnHero(Player.Human, this.HeroSpawn);
        base.StartCoroutine(this.MainScenario());
        base.StartCoroutine(this.Creep1());
        base.StartCoroutine(this.Creep2());
        base.StartCoroutine(this.LoseCondition());
        base.StartCoroutine(this.WinCondition());
    }
}
