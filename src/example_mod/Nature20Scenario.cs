/*
 * Scripts a mission in which the hero meets a neutral ship crew and then fights a computer wave.
 * StartScenario spawns the hero and runs four coroutines side by side. MainScenario plays the
 * intro cinematic and starts Creep1 once it ends. GettingOffShip times the captain's exit, while
 * LoseCondition and WinCondition each wait on a base-class check and then end the mission. Cap1 is
 * the state these share: MainScenario assigns it before starting GettingOffShip, which later moves
 * and destroys it.
 */
using System.Collections;
using UnityEngine;

internal class Nature20Scenario : NativeScenario
{
    public Node HeroSpawn;

    public Node OffShipPoint1;

    public Node OffShipPoint2;

    public Node OffShipPoint3;

    public Node OffShipPoint4;

    public Node OffShipPoint5;

    public Node OffShipPoint6;

    public Node ShipPoint1;

    public Node ShipPoint2;

    public Node ShipPoint3;

    public Node ShipPoint4;

    public Node ShipPoint5;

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

    /// <summary>
    /// Captain of the neutral crew; MainScenario overwrites it with a fresh spawn, and
    /// GettingOffShip later moves and destroys that spawn.
    /// </summary>
    public Monster Cap1;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        // The tween on the ship points' parent is disabled so it stays still while the crew is
        // spawned on it and the dialog plays; it is replayed at the end of MainScenario.
        TweenPosition ss = OffShipPoint1.transform.parent.GetComponent<TweenPosition>();
        ss.enabled  = false;
        // The captain and four crew are Neutral, turn to face the hero and have their health bars
        // hidden, so no bars show on them during the cutscene.
        Cap1 = Spawn(MonsterKind.ElfArcherBoss, Player.Neutral, OffShipPoint1, true, null, true);
        var Crew1 = Spawn(MonsterKind.ElfArcher, Player.Neutral, OffShipPoint3, true, null, true);
        var Crew2 = Spawn(MonsterKind.Druid, Player.Neutral, OffShipPoint4, true, null, true);
        var Crew3 = Spawn(MonsterKind.ElfArcher, Player.Neutral, OffShipPoint5, true, null, true);
        var Crew4 = Spawn(MonsterKind.ElfArcher, Player.Neutral, OffShipPoint6, true, null, true);
        Cap1.StartLookAtTarget(hero.attackable);
        Cap1.healthBar.visible = false;
        Crew1.StartLookAtTarget(hero.attackable);
        Crew1.healthBar.visible = false;
        Crew2.StartLookAtTarget(hero.attackable);
        Crew2.healthBar.visible = false;
        Crew3.StartLookAtTarget(hero.attackable);
        Crew3.healthBar.visible = false;
        Crew4.StartLookAtTarget(hero.attackable);
        Crew4.healthBar.visible = false;
        
        // Computer spawning is held off for the whole intro and turned back on only after the
        // cinematic ends, together with wave spells and Creep1.
        The.gameLogic.DisallowSpawn(Player.Computer);
        
        yield return new WaitForSeconds(1.5f);
        
        // Started without waiting, so its 120 s timer runs alongside the dialog rather than after
        // it: the captain heads to OffShipPoint2 about 121.5 s after the scenario starts (1.5 s
        // delay plus 120 s) and is destroyed 10 s later.
        StartCoroutine(GettingOffShip());
        yield return StartCoroutine(ShowDialogsList(0.5f, new[]
        {
            new DialogConfig(Cap1, "nature_mis_20_in_1_ator", 4f, null, "start", false),
            new DialogConfig(hero, "nature_mis_20_in_2_atara", 5f, null, "start", false),
            new DialogConfig(Cap1, "nature_mis_20_in_3_ator", 4.5f, null, "start", false),
            new DialogConfig(hero, "nature_mis_20_in_4_atara", 2.5f, null, "start", false),
            new DialogConfig(Cap1, "nature_mis_20_in_5_ator", 3.5f, null, "start", false),
        }));
        // Crew take their ShipPoint places first; the captain follows 0.5 s later.
        Crew1.SetTargetNode(ShipPoint2);
        Crew2.SetTargetNode(ShipPoint3);
        Crew3.SetTargetNode(ShipPoint4);
        Crew4.SetTargetNode(ShipPoint5);
        yield return new WaitForSeconds(0.5f);
        Cap1.SetTargetNode(ShipPoint1);
        The.gameLogic.AllowWaveSpells = true;
        The.ui.SetCinematicMode(false, false);
        The.gameLogic.AllowSpawn(Player.Computer);
        // The computer wave is spawned only here, after AllowSpawn, so none of it exists during
        // the intro.
        StartCoroutine(Creep1());
        The.ui.SetGoal("tut_step_07R_goa_02");
        // After a 3 s pause the ship's tween is replayed from its start and re-enabled, so the
        // ship moves only once the fight has begun.
        yield return new WaitForSeconds(3f);
        ss.Reset();
        ss.PlayForward();
        ss.enabled = true;
    }

    private IEnumerator GettingOffShip()
    {
        yield return new WaitForSeconds(120f);
        Cap1.SetTargetNode(OffShipPoint2);
        yield return new WaitForSeconds(10f);
        Cap1.Destroy();
        yield break;
    }

    /// <summary>
    /// Once DefaultLoseCondition completes, cinematic mode holds the screen for 3 s before Lose
    /// ends the mission.
    /// </summary>
    private IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        Lose();
        yield break;
    }

    /// <summary>
    /// Order of the ending: PreWin first, then monsters pushed right, cinematic mode and resource
    /// collection, a 1.5 s pause, the closing line, and Win 2 s after that line ends.
    /// </summary>
    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        MoveAllMonstersToRight();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(
            ShowDialogsList(0.5f, new[]
            {
                new DialogConfig(hero, "nature_mis_20_ou_1_atara", 5f, null, "end", false)
            })
        );
        yield return new WaitForSeconds(2f);
        Win();
        yield break;
    }

    /// <summary>
    /// Spawns the whole wave in one frame: a boss at SpawnPoint, two archers at each of SpawnPoint1
    /// to SpawnPoint5, and one large eagle leading three small ones.
    /// </summary>
    private IEnumerator Creep1()
    {
        Spawn(MonsterKind.ElfArcherBoss, Player.Computer, SpawnPoint, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint1, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint1, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint2, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint2, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint3, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint3, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint4, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint4, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint5, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint5, true, null, true);
        Monster eM = Spawn(MonsterKind.Eagle, Player.Computer, SpawnPoint6, true, null, true);
        Monster eS1 = Spawn(MonsterKind.EagleSmall, Player.Computer, SpawnPoint7, true, null, true);
        // Each small eagle follows the large eagle's graphTraveler, with 2.5, 3.5 and 5 passed to
        // Follow, one value per follower.
        eS1.Follow(eM.graphTraveler, 2.5f);
        Monster eS2 = Spawn(MonsterKind.EagleSmall, Player.Computer, SpawnPoint8, true, null, true);
        eS2.Follow(eM.graphTraveler, 3.5f);
        Monster eS3 = Spawn(MonsterKind.EagleSmall, Player.Computer, SpawnPoint9, true, null, true);
        eS3.Follow(eM.graphTraveler, 5f);
        yield break;
    }
}
