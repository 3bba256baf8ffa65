/*
 * Runs a scripted level: it spawns the hero, then starts four coroutines in parallel for the intro
 * cutscene, the enemy patrol setup and the lose and win watchers. The intro pans the camera to the
 * Boiler and back, then sets the goal. Patrols spawns two ElfArcherBoss leaders and attaches the
 * other units to them with Follow. The first leader, Archer, walks a loop between MeetingPoint and
 * MeetingPoint1, driven by four PatroleStep coroutines that start one another. Archer's AI starts
 * disabled and is enabled by whichever check finishes first: the hero-approach wait in Patrols or
 * the damage wait in ArcherHP.
 */
using System.Collections;
using Assets.Scripts.Common.Maths;
using UnityEngine;

internal class Level18scenario : NativeScenario
{
    public Node HeroSpawn;

    //NODES
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;

    public Node MonsterSpawn;
    public Node MonsterSpawn1;
    public Node MonsterSpawn2;
    public Node MonsterSpawn3;
    public Node MonsterSpawn4;

    public Node MonsterEndPoint;
    public Node MonsterEndPoint1;
    public Node MonsterEndPoint2;

    //OBJECTS
    public BuildingSpawn Boiler;

    public AudioClip helloSound;

    /// <summary>
    /// Patrol leader. Its AI is disabled at spawn so it walks the route set by SetTargetNode, and
    /// every PatroleStep checks IsAlive on it before acting.
    /// </summary>
    private Monster Archer;
    /// <summary>
    /// Second leader. StopMove holds it at MonsterSpawn1, and three followers attach to it.
    /// </summary>
    private Monster Archer1;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);

        // Started without waiting, so the patrol setup and both outcome watchers run alongside the
        // intro rather than after it.
        StartCoroutine(MainScenario());
        StartCoroutine(Patrols());

        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);

        yield return new WaitForSeconds(1.0f);

        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(hero, "hum_mis_18_in_01_vince", 3f, null, "start")));
        // The camera is locked on the Boiler for 3 seconds, then unlocked before it is handed back
        // to the hero.
        The.ui.CameraFollow(Boiler.transform, 25f, 0);
        The.ui.LockCamera();
        yield return new WaitForSeconds(3);
        The.ui.UnlockCamera();
        The.ui.CameraFollow(hero.transform, 35f, 0);

        The.ui.SetCinematicMode(false);
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_18_ig_01_vince", 3f));
        The.ui.SetGoal("tut_step_07R_goa_02");
    }

    private IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        yield return new WaitForSeconds(3f);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        // PreWin runs first. Remaining monsters are then sent right and resources collected, and
        // Win is called only after the closing dialog and a further 1.5 s.
        PreWin();
        MoveAllMonstersToRight();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(hero, "hum_mis_18_ou_01_vince", 3.5f, null, "end")));
        yield return new WaitForSeconds(1.5f);
        The.ui.ClearGoal();
        Win();
    }

    private IEnumerator Patrols()
    {
        Archer = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn, true, null, true);
        Archer.ai.Disable();
        Archer.SetTargetNode(MeetingPoint);
        // This 2 s gap lets Archer start toward MeetingPoint before its followers spawn on the
        // same node.
        yield return new WaitForSeconds(2f);

        var Mastadont1 = Spawn(MonsterKind.Mastadont, Player.Computer, MonsterSpawn, true, null, true);
        Mastadont1.Follow(Archer.graphTraveler, 4f);

        Archer1 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn1, true, null, true);
        Archer1.StopMove();

        var Mastadont0 = Spawn(MonsterKind.Mastadont, Player.Computer, MonsterSpawn, false, null, true);
        Mastadont0.Follow(Archer1.graphTraveler, 4f);

        yield return new WaitForSeconds(5f);

        var Archer2 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn, true, null, true);
        Archer2.Follow(Archer1.graphTraveler, 3f);
        yield return new WaitForSeconds(1f);

        var Archer3 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn, true, null, true);
        Archer3.Follow(Archer.graphTraveler, 2f);
        yield return new WaitForSeconds(.5f);

        var Archer4 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn, true, null, true);
        Archer4.Follow(Archer1.graphTraveler, 2f);
        yield return new WaitForSeconds(1f);

        var Mastadont2 = Spawn(MonsterKind.Mastadont, Player.Computer, MonsterSpawn, true, null, true);
        Mastadont2.Follow(Archer.graphTraveler, 7f);

        // The patrol loop and the damage watcher start only after all eight units exist, and they
        // run in parallel with the wait below.
        StartCoroutine(PatroleStep1());
        StartCoroutine(ArcherHP());

        // Either this wait or ArcherHP enables Archer's AI, whichever finishes first; the later
        // Enable call repeats it.
        yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.ElfArcherBoss, 6f));
        Archer.ai.Enable();
    }

    private IEnumerator ArcherHP()
    {
        yield return StartCoroutine(WaitForUnitHpLessPercent(Archer.attackable, 0.99f));
        Archer.ai.Enable();
    }

    private IEnumerator PatroleStep1()
    {
        // Each step checks IsAlive first. If the leader is dead, the chain ends here and no
        // further step is started.
        if (Archer.IsAlive())
        {
            yield return StartCoroutine(WaitForUnitAppearsAt(Archer, MeetingPoint, 3f));
            yield return new WaitForSeconds(3f);
            // The loop runs as follows: Step1 waits for arrival at MeetingPoint, Step2 retargets
            // to MeetingPoint1, Step3 waits there, and Step4 retargets to MeetingPoint and
            // restarts Step1. There is a 3 s pause at each end.
            StartCoroutine("PatroleStep2");
        }
        else
        {
            StopCoroutine("PatroleStep1");
        }
    }

    private IEnumerator PatroleStep2()
    {
        if (Archer.IsAlive())
        {
            Archer.SetTargetNode(MeetingPoint1);
            StartCoroutine("PatroleStep3");
            yield break;
        }
        else
        {
            StopCoroutine("PatroleStep2");
        }
    }

    private IEnumerator PatroleStep3()
    {
        if (Archer.IsAlive())
        {
            yield return StartCoroutine(WaitForUnitAppearsAt(Archer, MeetingPoint1, 3f));
            yield return new WaitForSeconds(3f);
            StartCoroutine("PatroleStep4");
        }
        else
        {
            StopCoroutine("PatroleStep3");
        }
    }

    private IEnumerator PatroleStep4()
    {
        if (Archer.IsAlive())
        {
            Archer.SetTargetNode(MeetingPoint);
            StartCoroutine("PatroleStep1");
            yield break;
        }
        else
        {
            StopCoroutine("PatroleStep4");
        }
    }
}
