/*
 * Runs a level where, after a three-line intro, Creep1 places nine archers held on their spawn
 * nodes with their AI enabled. Winning triggers a cutscene. The hero is walked right until within
 * 12 units of SpawnP. A Neutral elf party is then spawned and sent to the Meet nodes. After 5 s,
 * six party members are switched to Player.AgainstAll, and half a second later four of them have
 * further spells blocked. A one-line dialog then plays before Win.
 */
using System.Collections;
using Assets.Scripts.Common.Maths;
using UnityEngine;

internal class Level20scenario : NativeScenario
{
    public Node HeroSpawn;

    //NODES
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;

    //CGSYSTEM WAYPOINTS
    public Node SpawnP;
    public Node SpawnP1;
    public Node SpawnP2;
    public Node SpawnP3;
    public Node SpawnP4;
    public Node SpawnP5;


    /// <summary>
    /// Destination nodes for the ending party, paired with units in WinCondition. Meet takes Atara
    /// and is also the camera anchor, and Meet2up takes the second druid.
    /// </summary>
    public Node Meet;
    public Node Meet1;
    public Node Meet2;
    public Node Meet2up;
    public Node Meet3;
    public Node Meet4;
    public Node Meet5;

    public Node MonsterSpawn;
    public Node MonsterSpawn1;
    public Node MonsterSpawn2;
    public Node MonsterSpawn3;
    public Node MonsterSpawn4;
    public Node MonsterSpawn5;
    public Node MonsterSpawn6;
    public Node MonsterSpawn7;
    public Node MonsterSpawn8;

    //OBJECTS

    public AudioClip helloSound;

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
            new DialogConfig(hero, "hum_mis_20_in_01_vince", 3.5f, null, "start"),
            new DialogConfig(hero, "hum_mis_20_in_02_vince", 3.5f, null, "start"),
            new DialogConfig(hero, "hum_mis_20_in_03_vince", 4.5f, null, "start")
        ));

        yield return new WaitForSeconds(1f);

        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("tut_step_07R_goa_02");
        // The archers spawn only once the intro has ended.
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
        PreWin();
        MoveAllMonstersToRight();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        // The camera is locked on Meet, Atara's destination, instead of following the hero.
        The.ui.CameraFollow(Meet.transform, 25f, 0);
        The.ui.LockCamera();

        // One MoveHero call per frame. The loop ends when hero is null or within 12 units of
        // SpawnP.
        while (hero != null && Vector3.Distance(hero.transform.position, SpawnP.transform.position) > 12f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }

        yield return new WaitForSeconds(1f);

        // Archer1 and Masta1 share SpawnP2 but are sent to different Meet nodes below.
        var Druid1 = Spawn(MonsterKind.Druid, Player.Neutral, SpawnP1);
        var Druid2 = Spawn(MonsterKind.Druid, Player.Neutral, SpawnP3);
        var Archer1 = Spawn(MonsterKind.ElfArcherBoss, Player.Neutral, SpawnP2);
        var Archer2 = Spawn(MonsterKind.ElfArcherBoss, Player.Neutral, SpawnP4);
        var Atara = Spawn(MonsterKind.Elf, Player.Neutral, SpawnP);
        var Masta1 = Spawn(MonsterKind.Mastadont, Player.Neutral, SpawnP2);
        var Masta2 = Spawn(MonsterKind.Mastadont, Player.Neutral, SpawnP5);


        Druid1.SetTargetNode(Meet1);
        Druid2.SetTargetNode(Meet2up);
        Archer1.SetTargetNode(Meet2);
        Archer2.SetTargetNode(Meet4);
        Masta1.SetTargetNode(Meet3);
        Masta2.SetTargetNode(Meet5);
        Atara.SetTargetNode(Meet);

        // Gives the party 5 s of travel before ownership changes. Atara is not passed to SetPlayer
        // and keeps its Neutral owner.
        yield return new WaitForSeconds(5f);

        Druid1.SetPlayer(The.Players.GetPlayer(Player.AgainstAll));
        Druid2.SetPlayer(The.Players.GetPlayer(Player.AgainstAll));
        Archer1.SetPlayer(The.Players.GetPlayer(Player.AgainstAll));
        Archer2.SetPlayer(The.Players.GetPlayer(Player.AgainstAll));
        Masta1.SetPlayer(The.Players.GetPlayer(Player.AgainstAll));
        Masta2.SetPlayer(The.Players.GetPlayer(Player.AgainstAll));

        yield return new WaitForSeconds(0.5f);

        // Blocks further spells only on the two ElfArcherBoss units and the two Mastadonts; both
        // druids keep theirs. This runs 0.5 s after the owner change.
        Archer1.SpellContainer.AllowNextSpell = false;
        Archer2.SpellContainer.AllowNextSpell = false;
        Masta1.SpellContainer.AllowNextSpell = false;
        Masta2.SpellContainer.AllowNextSpell = false;

        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_20_ou_01_vince", 3f, null, "end")
        ));

        Win();
    }

    private IEnumerator Creep1()
    {
        // Each archer gets SetSimpleAi first, so AllowMove = false and Enable act on the ai that
        // call leaves in place, holding the unit on its spawn node. ElfArcher and ElfArcherBoss
        // alternate across MonsterSpawn through MonsterSpawn8.
        var cr1 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn, true, null, true);
        cr1.SetSimpleAi();
        cr1.ai.AllowMove = false;
        cr1.ai.Enable();
        var cr2 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn1, true, null, true);
        cr2.SetSimpleAi();
        cr2.ai.AllowMove = false;
        cr2.ai.Enable();
        var cr3 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2, true, null, true);
        cr3.SetSimpleAi();
        cr3.ai.AllowMove = false;
        cr3.ai.Enable();
        var cr4 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn3, true, null, true);
        cr4.SetSimpleAi();
        cr4.ai.AllowMove = false;
        cr4.ai.Enable();
        var cr5 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn4, true, null, true);
        cr5.SetSimpleAi();
        cr5.ai.AllowMove = false;
        cr5.ai.Enable();
        var cr6 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn5, true, null, true);
        cr6.SetSimpleAi();
        cr6.ai.AllowMove = false;
        cr6.ai.Enable();
        var cr7 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn6, true, null, true);
        cr7.SetSimpleAi();
        cr7.ai.AllowMove = false;
        cr7.ai.Enable();
        var cr8 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn7, true, null, true);
        cr8.SetSimpleAi();
        cr8.ai.AllowMove = false;
        cr8.ai.Enable();
        var cr9 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn8, true, null, true);
        cr9.SetSimpleAi();
        cr9.ai.AllowMove = false;
        cr9.ai.Enable();

        yield break;
    }
}
