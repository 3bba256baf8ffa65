/*
 * Runs a mission as parallel coroutines: an opening cinematic, the creep setup, and lose and win
 * watchers. A human-allied Ent (Tree) is spawned with a very large cinematic max HP, hidden and
 * with its AI off, beside a computer-allied saw machine and three RevoGirls. Three separate paths
 * can remove the Tree, and each checks IsAlive first: 60 s passing in TreeLife, the saw's 0.99
 * health wait completing in SawHP, or 3 s after the hero reaches the Tree in Creep1.
 */
using System.Collections;
using UnityEngine;

internal class Nature05Scenario : NativeScenario
{
    public Node HeroSpawn;
    public Node SpawnPoint;
    public Node SpawnPoint1;
    public Node SpawnPoint2;
    public Node SpawnPoint3;
    public Node SpawnPoint4;
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;
    public AudioClip helloSound;
    /// <summary>
    /// Assigned at the start of Creep1, before TreeLife and SawHP are started, since both read it.
    /// </summary>
    private Monster Tree;
    private Monster Saw;

    private IEnumerator Creep1()
    {
        this.Tree = this.Spawn(MonsterKind.Ent, Player.HumanAlly, this.SpawnPoint, true, null, true);
        // Gives the Tree a max HP of 100000, hides it with HideForced and turns off its AI; it
        // stays that way until one of the removal paths calls Destroy.
        this.Tree.attackable.SetMaxHpCinematic(100000f);
        this.Tree.attackable.HideForced();
        this.Tree.ai.Disable();
        base.StartCoroutine(this.TreeLife());
        this.Saw = this.Spawn(MonsterKind.SawMachine, Player.ComputerAlly, this.SpawnPoint1, true, null, true);
        base.StartCoroutine(this.SawHP());
        // These three girls are not stored; nothing later refers to them.
        this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint2, true, null, true);
        this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint3, true, null, true);
        this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint4, true, null, true);
        yield return base.StartCoroutine(this.WaitForHeroAppearsAt(this.Tree, 6f));
        yield return new WaitForSeconds(3f);
        // The IsAlive check keeps this path from destroying a Tree already removed by TreeLife or
        // SawHP.
        if (this.Tree.IsAlive())
        {
            this.Tree.Destroy();
        }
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
            new DialogConfig(NativeScenario.hero, "nature_mis_5_in_1_atara", 2.5f, null, "start", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_5_in_2_atara", 4.5f, null, "start", false)
        }));
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
    }

    private IEnumerator SawHP()
    {
        yield return base.StartCoroutine(this.WaitForUnitHpLessPercent(this.Saw.attackable, 0.99f));
        // Only this removal path also plays the hero's line, and only when the Tree was still
        // alive at that moment.
        if (this.Tree.IsAlive())
        {
            this.Tree.Destroy();
            yield return this.ShowDialog(new DialogConfig(NativeScenario.hero, "nature_mis_5_ig_1_atara", 3.5f, null, null, false), false);
        }
    }

    private IEnumerator TreeLife()
    {
        yield return new WaitForSeconds(60f);
        if (this.Tree.IsAlive())
        {
            this.Tree.Destroy();
        }
    }

    private IEnumerator WinCondition()
    {
        yield return this.DefaultWinCondition();
        this.PreWin();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        this.MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);
        yield return base.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[]
        {
            new DialogConfig(NativeScenario.hero, "nature_mis_5_ou_1_atara", 3.5f, null, "end", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_5_ou_2_atara", 3f, null, "end", false)
        }));
        yield return new WaitForSeconds(0.5f);
        this.Win();
    }

    protected override void StartScenario()
    {
        this.SpawnHero(Player.Human, this.HeroSpawn);
        base.StartCoroutine(this.MainScenario());
        base.StartCoroutine(this.Creep1());
        base.StartCoroutine(this.LoseCondition());
        base.StartCoroutine(this.WinCondition());
    }
}
