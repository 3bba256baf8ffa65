/*
 * Scripts a mission against a computer scorpion pack and a patrolling elf boss with three escorts.
 * StartScenario spawns the hero and runs MainScenario, Creep1, LoseCondition and WinCondition at
 * once, so the enemies exist from the first frame while the intro plays. Creep1 stores the boss in
 * Cr1 and hands it to four coroutines, PatroleStep1 to PatroleStep4. Each starts the next by name,
 * walking the boss between MeetingPoint and MeetingPoint1 while it lives. CR1HP and the wait for
 * the hero's approach are two separate ways to switch the boss's AI back on.
 */
using System.Collections;
using UnityEngine;

internal class Nature21Scenario : NativeScenario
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

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public AudioClip helloSound;

    /// <summary>
    /// Patrol boss; written once in Creep1 and read by the patrol steps and CR1HP, which all start
    /// after that assignment.
    /// </summary>
    private Monster Cr1;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(Creep1());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    /// <summary>
    /// Cinematic mode covers the 1.5 s lead-in and the single intro line; the goal is set only
    /// after it is switched off.
    /// </summary>
    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(
            ShowDialogsList(0.5f, new[]
            {
                new DialogConfig(hero, "nature_mis_21_in_1_atara", 4f, null, "start", false)
            })
        );
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02");
        yield break;
    }

    private IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        Lose();
        yield break;
    }

    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(
            ShowDialogsList(0.5f, new[]
            {
                new DialogConfig(hero, "nature_mis_21_ou_1_atara", 4f, null, "end", false)
            })
        );
        yield return new WaitForSeconds(2f);
        Win();
        yield break;
    }

    private IEnumerator Creep1()
    {
        Spawn(MonsterKind.Scorpion, Player.Computer, SpawnPoint, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint1, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint2, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint3, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint4, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint5, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint6, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint7, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint8, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint9, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint10, true, null, true);
        // The boss and its three escorts are spawned with no node; each escort follows the boss's
        // graphTraveler with 2, 3 and 4.5 passed to Follow.
        Cr1 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, null, false, null, true);
        Monster eS1 = Spawn(MonsterKind.ElfArcher, Player.Computer, null, true, null, true);
        eS1.Follow(Cr1.graphTraveler, 2f);
        Monster eS2 = Spawn(MonsterKind.ElfArcher, Player.Computer, null, true, null, true);
        eS2.Follow(Cr1.graphTraveler, 3f);
        Monster eS3 = Spawn(MonsterKind.ElfArcher, Player.Computer, null, true, null, true);
        eS3.Follow(Cr1.graphTraveler, 4.5f);
        // With its AI off, the boss moves only where SetTargetNode sends it, which is what lets
        // the patrol steps steer it.
        Cr1.ai.Disable();
        Cr1.SetTargetNode(MeetingPoint);
        // Started by name, like every later link in the patrol chain, so each step is launched
        // through the string form of StartCoroutine.
        StartCoroutine("PatroleStep1");
        StartCoroutine(CR1HP());
        // Whichever happens first, the hero coming within 6f of the boss here or the boss losing
        // health in CR1HP, turns its AI back on.
        yield return StartCoroutine(WaitForHeroAppearsAt(Cr1, 6f));
        Cr1.ai.Enable();
        yield break;
    }

    private IEnumerator CR1HP()
    {
        // Enables the boss's AI once WaitForUnitHpLessPercent reports its health below 0.99, so
        // being hit can wake it before the hero gets close.
        yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
        Cr1.ai.Enable();
        yield break;
    }

    /// <summary>
    /// Patrol loop: step 1 waits for arrival at MeetingPoint (3f) plus a 3 s pause, step 2 sends
    /// the boss to MeetingPoint1, step 3 waits there the same way, and step 4 sends it back and
    /// restarts step 1. Each step checks IsAlive first, so the chain ends at the first step that
    /// finds the boss dead.
    /// </summary>
    private IEnumerator PatroleStep1()
    {
        if (Cr1.IsAlive())
        {
            yield return StartCoroutine(WaitForUnitAppearsAt(Cr1, MeetingPoint, 3f));
            yield return new WaitForSeconds(3f);
            StartCoroutine("PatroleStep2");
        }
        else
        {
            base.StopCoroutine(nameof(PatroleStep1));
        }
        yield break;
    }

    private IEnumerator PatroleStep2()
    {
        if (Cr1.IsAlive())
        {
            Cr1.SetTargetNode(MeetingPoint1);
            StartCoroutine("PatroleStep3");
            yield break;
        }
        base.StopCoroutine(nameof(PatroleStep2));
        yield break;
    }

    private IEnumerator PatroleStep3()
    {
        if (Cr1.IsAlive())
        {
            yield return StartCoroutine(WaitForUnitAppearsAt(Cr1, MeetingPoint1, 3f));
            yield return new WaitForSeconds(3f);
            StartCoroutine("PatroleStep4");
        }
        else
        {
            base.StopCoroutine(nameof(PatroleStep3));
        }
        yield break;
    }

    private IEnumerator PatroleStep4()
    {
        if (Cr1.IsAlive())
        {
            Cr1.SetTargetNode(MeetingPoint);
            StartCoroutine("PatroleStep1");
            yield break;
        }
        base.StopCoroutine(nameof(PatroleStep4));
        yield break;
    }
}
