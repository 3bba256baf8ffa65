/*
 * Scripts a level whose intro is hero dialog and that has three hostile groups, each a leader with
 * three followers. StartScenario spawns the hero and starts four coroutines in the same frame, so
 * the win and lose watchers are live even during the intro cinematic. MainScenario runs the intro,
 * spawns two archers, and later starts the upgrade-tier tutorial. The win outro collects
 * resources, clears the goal and pushes monsters right before Win.
 */
using System.Collections;
using UnityEngine;


internal class Level08scenario : Tutorial {


    public Slot NatureMain;



    public Node HeroSpawn;
    public Node SpawnPoint;
    public Node SpawnPoint2;
    public Node SpawnPoint3;
    public Node SpawnPoint4;
    public Node SpawnPoint5;

    public Node MastaSpawn1;
    public Node MastaSpawn2;
    public Node MastaSpawn3;
    public Node MastaSpawn4;
    public Node MastaSpawn5;
    public Node MastaSpawn6;

    [Space]
    public AudioClip helloSound;
    public AudioClip DragonCall;



    /// <summary>
    /// The hero is spawned first because the coroutines below address NativeScenario.hero.
    /// MastaCreeps has no waiting yield, so it finishes within its StartCoroutine call.
    /// </summary>
    protected override void StartScenario() {
        SpawnHero(Player.Human, HeroSpawn);

        StartCoroutine(MainScenario());
        StartCoroutine(WinCondition());
        StartCoroutine(LoseCondition1());
        StartCoroutine(MastaCreeps());
    }




    private IEnumerator MainScenario() {
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(1.5f);

        yield return StartCoroutine(ShowDialogsList(0.5f, new[] {
            new DialogConfig (NativeScenario.hero, "hum_mis_08_in_01_vince", 4),
            new DialogConfig (NativeScenario.hero, "hum_mis_08_in_02_vince", 3.5f)
        }));

        yield return new WaitForSeconds(0.5f);

        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02");

        // These two archers appear only once control has returned to the player.
        this.Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint4);
        this.Spawn(MonsterKind.ElfArcher, Player.Computer, SpawnPoint5);

        // The upgrade-tier tutorial starts 65 seconds after the goal is set.
        yield return new WaitForSeconds(65);
        StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_02_ig_03_vince", "tut_step_07R_goa_02"));
    }

    /// <summary>
    /// Clears the goal and holds the cinematic for three seconds before Lose.
    /// </summary>
    private IEnumerator LoseCondition1() {
        yield return StartCoroutine (DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        The.ui.ClearGoal();
        yield return new WaitForSeconds (3);

        Lose();
    }




    /// <summary>
    /// After PreWin, the outro locks input, collects all resources, clears the goal and moves
    /// monsters right. It waits 1.5 seconds, plays the hero's line, then waits 2 seconds before
    /// Win.
    /// </summary>
    private IEnumerator WinCondition() {
        yield return DefaultWinCondition();
        PreWin();
            The.ui.SetCinematicMode(true, false);

            GameLogic.CollectAllResources();

            The.ui.ClearGoal();
            MoveAllMonstersToRight();

            yield return new WaitForSeconds(1.5f);

            yield return ShowDialog(new DialogConfig(NativeScenario.hero, "hum_mis_08_ou_01_vince", 3.5f));

            yield return new WaitForSeconds (2);
        Win();
    }

    /// <summary>
    /// Builds three groups, each a leader and three followers tied to the leader's graphTraveler
    /// with arguments 3, 1 and 5. Followers spawn on different nodes from their leader; MastaSpawn2
    /// holds both group one's followers and group two's leader.
    /// </summary>
    private IEnumerator MastaCreeps () {

        var Masta1 = this.Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MastaSpawn1);
        var MastaS1 = this.Spawn(MonsterKind.Eagle, Player.Computer, MastaSpawn2, false, null, true);
        var MastaS2 = this.Spawn(MonsterKind.ElfArcher, Player.Computer, MastaSpawn2, false, null, true);
        var MastaS3 = this.Spawn(MonsterKind.ScorpionSmall, Player.Computer, MastaSpawn2, false, null, true);
        MastaS1.Follow(Masta1.graphTraveler, 3);
        MastaS2.Follow(Masta1.graphTraveler, 1);
        MastaS3.Follow(Masta1.graphTraveler, 5);

        var Masta2 = this.Spawn (MonsterKind.Scorpion, Player.Computer, MastaSpawn2);
        var MastaS4 = this.Spawn (MonsterKind.ScorpionSmall, Player.Computer, MastaSpawn3, false, null, true);
        var MastaS5 = this.Spawn(MonsterKind.ScorpionSmall, Player.Computer, MastaSpawn5, false, null, true);
        var MastaS6 = this.Spawn(MonsterKind.ScorpionSmall, Player.Computer, MastaSpawn5, false, null, true);
        MastaS4.Follow(Masta2.graphTraveler, 3);
        MastaS5.Follow(Masta2.graphTraveler, 1);
        MastaS6.Follow(Masta2.graphTraveler, 5);

        var Masta3 = this.Spawn (MonsterKind.EntSmall, Player.Computer, MastaSpawn4);
        var MastaS7 = this.Spawn(MonsterKind.MastadontSmall, Player.Computer, MastaSpawn5, false, null, true);
        var MastaS8 = this.Spawn(MonsterKind.MastadontSmall, Player.Computer, MastaSpawn6, false, null, true);
        var MastaS9 = this.Spawn(MonsterKind.MastadontSmall, Player.Computer, MastaSpawn6, false, null, true);
        MastaS7.Follow(Masta3.graphTraveler, 3);
        MastaS8.Follow(Masta3.graphTraveler, 1);
        MastaS9.Follow(Masta3.graphTraveler, 5);
        yield break;
    }
}
