/*
 * Scripts a night level. The hero walks right to a neutral elf boss, they trade lines, and then
 * the boss walks off to LastPoint while an elf ambush and a scorpion trap are set behind it.
 * StartScenario starts MainScenario once. MainScenario then launches AntDrop, the win and lose
 * watchers and the boss-exit coroutine, and these keep running in parallel after the intro.
 * WinCondition spawns a second neutral boss for an outro before Win, and LoseCondition1 pauses for
 * three seconds before Lose.
 */
using System.Collections;
using UnityEngine;


internal class Level07scenario : Tutorial {
    public Node HeroSpawn;
    public Node MeetingPoint;
    public Node SpawnPoint;
    public Node SpawnPoint2;
    public Node SpawnPoint3;
    public Node SpawnPoint4;
    public Node Point;

    public Node ElfSpawn01;
    public Node ElfSpawn02;
    public Node ElfSpawn03;

    /// <summary>
    /// ElfWaitNN is the destination of archerNN in Ambush. The spawn nodes are shared in pairs:
    /// ElfSpawn01 feeds archers 1 and 2, ElfSpawn02 feeds 3 and 4, and ElfSpawn03 feeds 5 and 6.
    /// </summary>
    public Node ElfWait01;
    public Node ElfWait02;
    public Node ElfWait03;
    public Node ElfWait04;
    public Node ElfWait05;
    public Node ElfWait06;

    /// <summary>
    /// The hero reaching AntTrapPoint releases the scorpions. Each AntPNN is both the node its
    /// scorpion is spawned on and the position it later drops to.
    /// </summary>
    public Node AntTrapPoint;
    public Node AntP01;
    public Node AntP02;
    public Node AntP03;
    public Node AntP04;
    public Node AntP05;
    public Node AntP06;

    /// <summary>
    /// Exit node for the intro boss; when it arrives there it is hidden and then destroyed.
    /// </summary>
    public Node LastPoint;

    /// <summary>
    /// Used by WinCondition for the second boss's entrance and stopping point.
    /// </summary>
    public Node ElfSpawnPoint;
    public Node ElfGoPoint;

    [Space]
    public AudioClip helloSound;

    /// <summary>
    /// Set by Ambush to the six hostile archers it spawns.
    /// </summary>
    private Monster archer01;
    private Monster archer02;
    private Monster archer03;
    private Monster archer04;
    private Monster archer05;
    private Monster archer06;


    public Slot NatureMain;



    /// <summary>
    /// The hero must exist before MainScenario starts, because the coroutine runs synchronously up
    /// to its first yield and reads NativeScenario.hero there to aim the boss's gaze.
    /// </summary>
    protected override void StartScenario() {
        SetNightImmediate(new Color(0.26063710451126099f, 0.2798707485198975f, 0.38805967569351196f));
        SpawnHero(Player.Human, HeroSpawn);

        StartCoroutine(MainScenario());
    }


    private IEnumerator MainScenario() {
        The.ui.SetCinematicMode(true, false);

        // The boss is neutral, invulnerable, AI-less and stopped, so it stands still facing the
        // hero for the whole intro.
        var ElfArcher = this.Spawn (MonsterKind.ElfArcherBoss, Player.Neutral, SpawnPoint4);
        ElfArcher.attackable.SetInvul();
        ElfArcher.ai.Disable();
        ElfArcher.StopMove();
        ElfArcher.StartLookAtTarget(NativeScenario.hero.attackable);

        yield return new WaitForSeconds(1.5f);

        // Steers the hero right one frame at a time until it is within 9 units of the boss. The
        // null check ends the loop if the hero is gone.
        while (NativeScenario.hero != null && Vector3.Distance(NativeScenario.hero.transform.position, ElfArcher.transform.position) > 9) {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine (ShowDialogsList(0.5f, new[] {
            new DialogConfig (ElfArcher, "hum_mis_07_in_01_ator", 5),
            new DialogConfig (NativeScenario.hero, "hum_mis_07_in_02_vince", 5.5f),
            new DialogConfig (ElfArcher, "hum_mis_07_in_03_ator", 4),
            new DialogConfig (NativeScenario.hero, "hum_mis_07_in_04_vince", 4.5f),
            new DialogConfig (ElfArcher, "hum_mis_07_in_05_ator", 4)
        }));

        // AntDrop starts now, so the scorpions are placed off-path before the hero can reach
        // AntTrapPoint.
        ElfArcher.StopLookAt();
        ElfArcher.SetTargetNode(LastPoint);
        StartCoroutine(AntDrop());

        // The win and lose watchers start only after the intro dialog, so neither can fire during
        // it.
        StartCoroutine(LoseCondition1());
        StartCoroutine(WinCondition());

        // The ambush spawns two seconds after the boss starts leaving. Its invulnerability is
        // lifted only after that.
        yield return new WaitForSeconds (2);
        Ambush();

        ElfArcher.attackable.ClearInvul();

        StartCoroutine(WaitForArcherReachesFinalPoint(ElfArcher));


        // Player control returns only after the ambush, the trap and the boss exit are all set up.
        The.ui.SetCinematicMode(false, false);

        The.ui.SetGoal("tut_step_07R_goa_02");
        // The upgrade-tier tutorial starts 65 seconds after the goal is shown and runs alongside
        // play.
        yield return new WaitForSeconds (65);
        StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_02_ig_03_vince", "tut_step_07R_goa_02"));
    }

    /// <summary>
    /// Runs independently of win and lose: it waits for the boss to reach LastPoint, force-hides
    /// it, and destroys it three seconds later.
    /// </summary>
    private IEnumerator WaitForArcherReachesFinalPoint(Monster ElfArcher) {
        yield return StartCoroutine (WaitForUnitAppearsAt(ElfArcher, LastPoint));
        ElfArcher.attackable.HideForced();
        yield return new WaitForSeconds (3);

        ElfArcher.Destroy();
    }

    /// <summary>
    /// DefaultLoseCondition blocks until the level is lost; the cinematic then holds for three
    /// seconds before Lose.
    /// </summary>
    private IEnumerator LoseCondition1() {
        yield return StartCoroutine (DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds (3);

        Lose();
    }




    /// <summary>
    /// After PreWin, a second neutral boss is set up like the intro one at ElfSpawnPoint and sent
    /// to ElfGoPoint.
    /// </summary>
    private IEnumerator WinCondition() {
        yield return DefaultWinCondition();
        PreWin();
        

        
        var ElfArcher2 = this.Spawn(MonsterKind.ElfArcherBoss, Player.Neutral, ElfSpawnPoint, false, null, false);
        ElfArcher2.attackable.SetInvul();
        ElfArcher2.ai.Disable();
        ElfArcher2.StopMove();
        ElfArcher2.StartLookAtTarget(NativeScenario.hero.attackable);

        The.ui.SetCinematicMode(true, false);

        ElfArcher2.SetTargetNode(ElfGoPoint);
        // Once it arrives, MoveAllMonstersToRight runs and the camera locks on the boss for its
        // line. The boss then walks right and the camera goes back to the hero for his reply.
        yield return StartCoroutine(WaitForUnitAppearsAt(ElfArcher2, ElfGoPoint, 2)); MoveAllMonstersToRight();

        The.ui.CameraFollow(ElfArcher2.transform, 30, 0);
        The.ui.LockCamera();

        yield return ShowDialog(new DialogConfig(ElfArcher2, "hum_mis_07_ou_01_ator", 4));
        ElfArcher2.StartMove(GraphDirection.Right);

        The.ui.UnlockCamera();
        The.ui.CameraFollow(NativeScenario.hero.transform, 30, 0);
        
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "hum_mis_07_ou_02_vince", 3.5f));

        yield return new WaitForSeconds (2);
        Win();
    }


    /// <summary>
    /// Spawns six hostile archers, two per ElfSpawn node, each sent to its own ElfWait node.
    /// </summary>
    private void Ambush () {
        archer01 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, ElfSpawn01, false, null, true);
        archer01.SetTargetNode(ElfWait01);
        archer02 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, ElfSpawn01, false, null, true);
        archer02.SetTargetNode(ElfWait02);
        archer03 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, ElfSpawn02, false, null, true);
        archer03.SetTargetNode(ElfWait03);
        archer04 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, ElfSpawn02, false, null, true);
        archer04.SetTargetNode(ElfWait04);
        archer05 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, ElfSpawn03, false, null, true);
        archer05.SetTargetNode(ElfWait05);
        archer06 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, ElfSpawn03, false, null, true);
        archer06.SetTargetNode(ElfWait06);
    }



    /// <summary>
    /// Each scorpion is spawned on its AntP node, detached from the graph and moved to the scene
    /// object named AntSpawnN, so those six objects must exist. It is then disabled, made
    /// invulnerable, stopped, shrunk and given a cinematic max HP.
    /// </summary>
    private IEnumerator AntDrop() {

        var Ant01 = this.Spawn(MonsterKind.Scorpion, Player.Computer, AntP01) as Monster;
        Ant01.graphTraveler.Detach();
            Ant01.transform.position = GameObject.Find("AntSpawn1").transform.position;
        Ant01.ai.Disable();
        Ant01.attackable.SetMaxHpCinematic(150);
        Ant01.SetScale(0.7f);
        Ant01.attackable.SetInvul();
        Ant01.StopMove();

        var Ant02 = this.Spawn(MonsterKind.Scorpion, Player.Computer, AntP02) as Monster;
        Ant02.graphTraveler.Detach();
            Ant02.transform.position = GameObject.Find("AntSpawn2").transform.position;
        Ant02.ai.Disable();
        Ant02.attackable.SetMaxHpCinematic(175);
        Ant02.SetScale(0.75f);
        Ant02.attackable.SetInvul();
        Ant02.StopMove();

        var Ant03 = this.Spawn(MonsterKind.Scorpion, Player.Computer, AntP03) as Monster;
        Ant03.graphTraveler.Detach();
            Ant03.transform.position = GameObject.Find("AntSpawn3").transform.position;
        Ant03.ai.Disable();
        Ant03.attackable.SetMaxHpCinematic(100);
        Ant03.SetScale(0.67f);
        Ant03.attackable.SetInvul();
        Ant03.StopMove();

        var Ant04 = this.Spawn(MonsterKind.Scorpion, Player.Computer, AntP04) as Monster;
        Ant04.graphTraveler.Detach();
            Ant04.transform.position = GameObject.Find("AntSpawn4").transform.position;
        Ant04.ai.Disable();
        Ant04.attackable.SetMaxHpCinematic(200);
        Ant04.SetScale(0.8f);
        Ant04.attackable.SetInvul();
        Ant04.StopMove();

        var Ant05 = this.Spawn(MonsterKind.Scorpion, Player.Computer, AntP05) as Monster;
        Ant05.graphTraveler.Detach();
            Ant05.transform.position = GameObject.Find("AntSpawn5").transform.position;
        Ant05.ai.Disable();
        Ant05.attackable.SetMaxHpCinematic(165);
        Ant05.SetScale(0.73f);
        Ant05.attackable.SetInvul();
        Ant05.StopMove();

        var Ant06 = this.Spawn(MonsterKind.Scorpion, Player.Computer, AntP06) as Monster;
        Ant06.graphTraveler.Detach();
            Ant06.transform.position = GameObject.Find("AntSpawn6").transform.position;
        Ant06.ai.Disable();
            Ant06.attackable.SetMaxHpCinematic(185);
        Ant06.SetScale(0.77f);
        Ant06.attackable.SetInvul();
        Ant06.StopMove();


        // Blocks until the hero reaches AntTrapPoint.
        yield return StartCoroutine(WaitForHeroAppearsAt(AntTrapPoint));


        // Each scorpion drops to its AntP position and becomes active and vulnerable. With five
        // 0.2-second gaps, all six land within one second.
        Ant01.Drop(AntP01.transform.position);
        Ant01.ai.Enable();
        Ant01.attackable.ClearInvul();
        yield return new WaitForSeconds(0.2f);

        Ant02.Drop(AntP02.transform.position);
        Ant02.ai.Enable();
        Ant02.attackable.ClearInvul();
        yield return new WaitForSeconds(0.2f);

        Ant03.Drop(AntP03.transform.position);
        Ant03.ai.Enable();
        Ant03.attackable.ClearInvul();
        yield return new WaitForSeconds(0.2f);

        Ant04.Drop(AntP04.transform.position);
        Ant04.ai.Enable();
        Ant04.attackable.ClearInvul();
        yield return new WaitForSeconds(0.2f);

        Ant05.Drop(AntP05.transform.position);
        Ant05.ai.Enable();
        Ant05.attackable.ClearInvul();
        yield return new WaitForSeconds(0.2f);

        Ant06.Drop(AntP06.transform.position);
        Ant06.ai.Enable();
        Ant06.attackable.ClearInvul();
    }
}
