/*
 * Runs a mission as parallel Unity coroutines started together from StartScenario: an opening
 * cinematic, a creep setup, and separate lose and win watchers. Eight neutral RevoGirl units are
 * placed around one computer-allied Hammer (Cr5) and turned to face it. They are handed to the
 * computer ally when either of two waits completes: WaitForHeroAppearsWith for a Hammer at 5f, or
 * the 0.99 health wait on Cr5. The in-game chatter in MainScenario re-checks Cr5's HpPercent
 * between lines and stops once it reads 0.99 or less.
 */
using System.Collections;
using UnityEngine;

internal class Nature04Scenario : NativeScenario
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
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;
    public AudioClip helloSound;
    /// <summary>
    /// Cr1–Cr9 are assigned in Creep1 and read by the other coroutines; Cr5 is the Hammer and the
    /// rest are the girls.
    /// </summary>
    private Monster Cr1;
    private Monster Cr2;
    private Monster Cr3;
    private Monster Cr4;
    private Monster Cr5;
    private Monster Cr6;
    private Monster Cr7;
    private Monster Cr8;
    private Monster Cr9;

    private IEnumerator Creep1()
    {
        this.Cr1 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint, true, null, true);
        this.Cr2 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint1, true, null, true);
        this.Cr3 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint2, true, null, true);
        this.Cr4 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint3, true, null, true);
        this.Cr5 = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint4, true, null, true);
        this.Cr6 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint5, true, null, true);
        this.Cr7 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint6, true, null, true);
        this.Cr8 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint7, true, null, true);
        this.Cr9 = this.Spawn(MonsterKind.RevoGirl, Player.Neutral, this.SpawnPoint8, true, null, true);
        // Every girl faces Cr5 while Cr5 faces Cr3, staging the group around the Hammer.
        this.Cr1.StartLookAtTarget(this.Cr5.attackable);
        this.Cr2.StartLookAtTarget(this.Cr5.attackable);
        this.Cr3.StartLookAtTarget(this.Cr5.attackable);
        this.Cr4.StartLookAtTarget(this.Cr5.attackable);
        this.Cr5.StartLookAtTarget(this.Cr3.attackable);
        this.Cr6.StartLookAtTarget(this.Cr5.attackable);
        this.Cr7.StartLookAtTarget(this.Cr5.attackable);
        this.Cr8.StartLookAtTarget(this.Cr5.attackable);
        this.Cr9.StartLookAtTarget(this.Cr5.attackable);
        // Started without being awaited, so the proximity wait in Distance and the health wait
        // below run side by side. Both end in TurnGirlsToAllies, and whichever finishes first
        // converts the girls; a later call sets the same player again on those still alive.
        base.StartCoroutine(this.Distance());
        // Waits on Cr5's health with the 0.99 threshold, the same value MainScenario uses to cut
        // its dialogue short.
        yield return base.StartCoroutine(this.WaitForUnitHpLessPercent(this.Cr5.attackable, 0.99f));
        yield return base.StartCoroutine(this.TurnGirlsToAllies());
    }

    private IEnumerator Distance()
    {
        yield return base.StartCoroutine(this.WaitForHeroAppearsWith(MonsterKind.Hammer, 5f));
        yield return base.StartCoroutine(this.TurnGirlsToAllies());
    }

    private IEnumerator TurnGirlsToAllies()
    {
        // Cr5 is left out because it already belongs to the computer ally. pauses is indexed in
        // step with girls, so both arrays must keep eight entries in the same order; for example,
        // Cr3 at index 2 is followed by a 1 s wait.
        Monster[] girls = new Monster[] { this.Cr1, this.Cr2, this.Cr3, this.Cr4, this.Cr6, this.Cr7, this.Cr8, this.Cr9 };
        float[] pauses = new float[] { 0.5f, 0.5f, 1f, 1f, 0.5f, 0.5f, 1f, 0f };
        for (int i = 0; i < girls.Length; i++)
        {
            if (girls[i].IsAlive())
            {
                girls[i].SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
                // Dead girls are skipped with no pause, and the last entry is 0, so no wait
                // follows the final conversion.
                if (pauses[i] > 0f)
                {
                    yield return new WaitForSeconds(pauses[i]);
                }
            }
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
            new DialogConfig(NativeScenario.hero, "nature_mis_4_in_1_atara", 2.5f, null, "start", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_4_in_2_atara", 4.5f, null, "start", false),
            new DialogConfig(NativeScenario.hero, "nature_mis_4_in_3_atara", 3f, null, "start", false)
        }));
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
        // Blocks until the hero reaches MeetingPoint with 10f; only then does the chatter start.
        yield return base.StartCoroutine(this.WaitForHeroAppearsAt(this.MeetingPoint, 10f));
        // An HpPercent of exactly 0.99 already ends the chatter here; for example, 0.995 lets the
        // next line play, while 0.99 leaves the coroutine.
        if (this.Cr5.attackable.HpPercent <= 0.99f)
        {
            yield break;
        }
        yield return this.ShowDialog(new DialogConfig(this.Cr5, "nature_mis_4_ig_1_hammer", 4.5f, null, null, false), false);
        if (this.Cr5.attackable.HpPercent <= 0.99f)
        {
            yield break;
        }
        // Not yielded, so Cr6's line appears alongside Cr4's, and only Cr4's line is waited for.
        this.ShowDialog(new DialogConfig(this.Cr6, "nature_mis_4_ig_2_girl", 2.5f, null, null, false), false);
        yield return this.ShowDialog(new DialogConfig(this.Cr4, "nature_mis_4_ig_3_girl", 2f, null, null, false), false);
        yield return new WaitForSeconds(0.5f);
        if (this.Cr5.attackable.HpPercent <= 0.99f)
        {
            yield break;
        }
        this.ShowDialog(new DialogConfig(this.Cr1, "nature_mis_4_ig_2_girl", 2.7f, null, null, false), false);
        yield return new WaitForSeconds(0.5f);
        if (this.Cr5.attackable.HpPercent > 0.99f)
        {
            yield return this.ShowDialog(new DialogConfig(this.Cr9, "nature_mis_4_ig_4_girl", 3f, null, null, false), false);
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
            new DialogConfig(NativeScenario.hero, "nature_mis_4_ou_1_atara", 5f, null, "end", false)
        }));
        yield return new WaitForSeconds(0.5f);
        this.Win();
    }

    /// <summary>
    /// SpawnHero runs before any coroutine starts. Unity runs each started coroutine up to its
    /// first yield at once, so Creep1 assigns Cr1–Cr9 inside this call. MainScenario, though
    /// started first, is still in its 1.5 s wait and reads Cr5 only afterwards.
    /// </summary>
    protected override void StartScenario()
    {
        this.SpawnHero(Player.Human, this.HeroSpawn);
        base.StartCoroutine(this.MainScenario());
        base.StartCoroutine(this.Creep1());
        base.StartCoroutine(this.LoseCondition());
        base.StartCoroutine(this.WinCondition());
    }
}
