/*
 * Runs a level where, after a two-line intro, the goal is set and Creep1 places fifteen scorpions,
 * eight of them grouped around a ScorpionBoss. The win sequence is a long scripted cutscene. The
 * hero is made invulnerable and walked by per-frame MoveHero calls to about 15 units from Main. A
 * Neutral army led by an invulnerable Garoff is then spawned and attached to the hero with Follow.
 * Finally the hero is walked up to Garoff and a four-line dialog plays before Win. LoseCondition
 * and WinCondition are both started at level start and run in parallel.
 */
using System.Collections;
using Assets.Scripts.Common.Maths;
using UnityEngine;

internal class Level19scenario : NativeScenario
{
    public Node HeroSpawn;

    /// <summary>
    /// Anchor for the ending. It is the camera target, the spawn node for most of the Neutral army,
    /// and the reference point for the hero's first scripted walk.
    /// </summary>
    public Node Main;
    public Node Tank1;
    public Node Tank2;
    public Node Copter1;

    //NODES
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;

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

    /// <summary>
    /// Assigned only in WinCondition. It is made invulnerable, and the final walk and dialog both
    /// read it.
    /// </summary>
    private Monster Garoff;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);

        StartCoroutine(MainScenario());

        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);

        yield return new WaitForSeconds(1.0f);

        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_19_in_01_vince", 3f, null, "start"),
            new DialogConfig(hero, "hum_mis_19_in_02_vince", 2.5f, null, "start")
            ));

        yield return new WaitForSeconds(1f);
        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("tut_step_07R_goa_02");

        // Creeps spawn only after the intro dialog and the goal, not at level start.
        StartCoroutine(Creep1());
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
        // Invulnerability is set before the scripted walk, so the hero should survive the
        // cutscene; the walk loops still check IsAlive.
        hero.attackable.SetInvul();
        PreWin();
        MoveAllMonstersToLeft();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        The.ui.CameraFollow(Main.transform, 25f, 0);
        The.ui.LockCamera();
        // Each frame issues one MoveHero call. This loop walks right until the hero is within 15
        // units of Main. The next loop walks left while closer than 15, leaving the hero at about
        // that radius. For example, starting 40 away, the first loop stops near 15 and the second
        // pushes back just past it.
        while (Monster.IsAlive(hero) && Vector3.Distance(hero.transform.position, Main.transform.position) > 15f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }

        while (Monster.IsAlive(hero) && Vector3.Distance(hero.transform.position, Main.transform.position) < 15f)
        {
            The.Players.Local.MoveHero(GraphDirection.Left);
            yield return null;
        }

        yield return new WaitForSeconds(1f);

        // The ending army belongs to Player.Neutral rather than Computer, and only Garoff is made
        // invulnerable.
        Garoff = Spawn(MonsterKind.SteamHeroEnemy, Player.Neutral, Main);
        Garoff.attackable.SetInvul();


        var tank1 = Spawn(MonsterKind.SteamTankSmall, Player.Neutral, Tank2);
        var tank2 = Spawn(MonsterKind.SteamTankSmall, Player.Neutral, Main);
        // ham3 and ham4 spawn in this first wave but are attached to the hero only after the 1.5 s
        // wait.
        var ham1 = Spawn(MonsterKind.Hammer, Player.Neutral, Main);
        var ham2 = Spawn(MonsterKind.Hammer, Player.Neutral, Main);
        var ham3 = Spawn(MonsterKind.Hammer, Player.Neutral, Main);
        var ham4 = Spawn(MonsterKind.Hammer, Player.Neutral, Main);
        var ham5 = Spawn(MonsterKind.Hammer, Player.Neutral, Tank2);
        var ham6 = Spawn(MonsterKind.Hammer, Player.Neutral, Tank2);


        // Follow spacings spread this wave along the hero's path, from 3 (ham1, ham2) out to 6.5
        // (tank2).
        tank1.Follow(hero.graphTraveler, 5.7f);
        tank2.Follow(hero.graphTraveler, 6.5f);
        ham1.Follow(hero.graphTraveler, 3f);
        // SetSpeed is called before Follow only on ham2, ham6 and later ham4 and girl4; every
        // other unit keeps its spawn speed.
        ham2.graphTraveler.SetSpeed(2f);
        ham2.Follow(hero.graphTraveler, 3f);
        ham5.Follow(hero.graphTraveler, 4f);
        ham6.graphTraveler.SetSpeed(2f);
        ham6.Follow(hero.graphTraveler, 5f);

        yield return new WaitForSeconds(1.5f);

        var tank3 = Spawn(MonsterKind.SteamTank, Player.Neutral, Main);
        var tank4 = Spawn(MonsterKind.SteamTank, Player.Neutral, Tank1);
        var girl1 = Spawn(MonsterKind.RevoGirl, Player.Neutral, Main);
        var girl2 = Spawn(MonsterKind.RevoGirl, Player.Neutral, Main);
        var girl3 = Spawn(MonsterKind.RevoGirl, Player.Neutral, Tank1);
        var girl4 = Spawn(MonsterKind.RevoGirl, Player.Neutral, Tank1);
        var girl5 = Spawn(MonsterKind.RevoGirl, Player.Neutral, Tank1);
        var copter1 = Spawn(MonsterKind.SteamoCopterBoss, Player.Neutral, Main, true);
        var copter2 = Spawn(MonsterKind.SteamoCopterBoss, Player.Neutral, Copter1, true);

        // Both copters get a MeetingPoint–MeetingPoint2 patrol and then, a few lines later, a
        // Follow on the hero.
        Patrol(copter1, MeetingPoint, MeetingPoint2);
        Patrol(copter2, MeetingPoint, MeetingPoint2);

        tank3.Follow(hero.graphTraveler, 9.5f);
        // tank4 follows tank1 rather than the hero, which chains it behind that tank.
        tank4.Follow(tank1.graphTraveler, 2.5f);
        copter1.Follow(hero.graphTraveler, 5.5f);
        copter2.Follow(hero.graphTraveler, 7.5f);
        ham3.Follow(hero.graphTraveler, 3.5f);
        ham4.graphTraveler.SetSpeed(2f);
        ham4.Follow(hero.graphTraveler, 4f);
        girl1.Follow(hero.graphTraveler, 4.3f);
        girl3.Follow(hero.graphTraveler, 4.5f);
        girl4.graphTraveler.SetSpeed(2f);
        girl4.Follow(hero.graphTraveler, 5.6f);

        yield return new WaitForSeconds(.5f);
        girl2.Follow(hero.graphTraveler, 4.8f);
        // Garoff walks toward MeetingPoint, and the hero is later walked until within 5 units of
        // him.
        Garoff.SetTargetNode(MeetingPoint);
        girl5.Follow(hero.graphTraveler, 4.9f);

        yield return new WaitForSeconds(1.5f);
        // Second MoveAllMonstersToLeft call. The first ran before this army existed, so only this
        // call can reach these units.
        MoveAllMonstersToLeft();

        // Uses the same per-frame input as above and stops once the hero is within 5 units of
        // Garoff or is dead.
        while (Monster.IsAlive(hero) && Vector3.Distance(hero.transform.position, Garoff.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }

        yield return new WaitForSeconds(2.5f);

        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(Garoff, "hum_mis_19_ou_01_garoff", 2f, null, "end"),
            new DialogConfig(Garoff, "hum_mis_19_ou_02_garoff", 2.5f, null, "end"),
            new DialogConfig(hero, "hum_mis_19_ou_03_vince", 2.5f, null, "end"),
            new DialogConfig(Garoff, "hum_mis_19_ou_04_garoff", 3f, null, "end")
            ));
        yield return new WaitForSeconds(2.5f);
        The.ui.ClearGoal();

        Win();
    }

    private IEnumerator Creep1()
    {
        // Seven untracked scorpions are placed at MonsterSpawn through MonsterSpawn6; only the
        // eight stored below are grouped.
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn1, true, null, true);
        Spawn(MonsterKind.Scorpion, Player.Computer, MonsterSpawn2, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn3, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn4, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn5, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn6, true, null, true);
        var cr1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn7, true, null, true);
        var cr2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn8, true, null, true);
        var cr3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn9, true, null, true);
        var crB = Spawn(MonsterKind.ScorpionBoss, Player.Computer, MonsterSpawn10, true, null, true);
        var cr4 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn11, true, null, true);
        var cr5 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn12, true, null, true);
        var cr6 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn13, true, null, true);
        var cr7 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn14, true, null, true);


        // Seven small scorpions trail the ScorpionBoss at spacings 1 to 7, with cr5 closest and
        // cr7 farthest, and StartLookAtTarget keeps each one facing the boss.
        cr1.Follow(crB.graphTraveler, 3f);
        cr2.Follow(crB.graphTraveler, 2f);
        cr3.Follow(crB.graphTraveler, 4f);
        cr4.Follow(crB.graphTraveler, 5f);
        cr5.Follow(crB.graphTraveler, 1f);
        cr6.Follow(crB.graphTraveler, 6f);
        cr7.Follow(crB.graphTraveler, 7f);
        cr1.StartLookAtTarget(crB.attackable);
        cr2.StartLookAtTarget(crB.attackable);
        cr3.StartLookAtTarget(crB.attackable);
        cr4.StartLookAtTarget(crB.attackable);
        cr5.StartLookAtTarget(crB.attackable);
        cr6.StartLookAtTarget(crB.attackable);
        cr7.StartLookAtTarget(crB.attackable);

        yield break;
    }
}
