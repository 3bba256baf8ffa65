/*
 * Scripts one level as a set of Unity coroutines that run side by side. They drive dialogs, camera
 * and goal, spawn two scripted squads and, after the win check passes, play an outro battle.
 * StartScenario spawns the hero and starts the intro, the first squad and the lose and win
 * watchers together. The intro starts the cannon scene and, once the hero reaches MeetingPoint2,
 * the second squad. Each squad is spawned small, hidden and invulnerable; per-unit watchers
 * restore it on reaching a reveal node, and the squad fields are shared between the spawner and
 * its watchers.
 */
using System.Collections;
using UnityEngine;

class Level10scenario : NativeScenario
{
    /// <summary>
    /// Scene nodes set on the component. MonsterSpawn and MonsterSpawn1 are the squad spawn nodes,
    /// MeetingPoint1 and MeetingPoint3 their reveal nodes, and MeetingPoint and MeetingPoint4 their
    /// destinations. LastPoint is both the outro enemy spawn and the reference for the hero's
    /// scripted moves; LastPoint2 spawns the outro's human units.
    /// </summary>
    public Node HeroSpawn;
    public Node CaneraPoint;
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;
    public Node MeetingPoint3;
    public Node MeetingPoint4;
    public Node MonsterSpawn;
    public Node MonsterSpawn1;
    public Node MonsterSpawn2;
    public Node LastPoint;
    public Node LastPoint2;
    public Node LastPoint3;

    public AudioClip helloSound;

    // ----------------------SQUADE1----------------------

    private Monster Leader1;
    /// <summary>
    /// Units of SquadeOne, each assigned once at spawn and later read by its matching waitL1 or
    /// waitS1M* watcher. S1member5 is assigned by Cannon1, not by SquadeOne.
    /// </summary>
    private Monster S1member3;
    private Monster S1member5;
    private Monster S1member6;
    private Monster S1member7;
    private Monster S1member8;
    private Monster S1member9;


    /// <summary>
    /// Units of SquadeTwo, filled by SquadeTwo and read by the waitL2 and waitS2M* watchers.
    /// </summary>
    private Monster Leader2;
    private Monster S2member1;
    private Monster S2member4;
    private Monster S2member7;
    private Monster S2member8;
    private Monster S2member9;


    /// <summary>
    /// None of these four coroutines is awaited, so they all start in the same frame: SquadeOne's
    /// 2-second delay runs during the intro dialogs.
    /// </summary>
    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);

        StartCoroutine(MainScenario());
        StartCoroutine(SquadeOne());

        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(1.5f);
        // Plays both intro lines through ShowDialogsList with 0.5f between them; cinematic mode is
        // switched off only after both finish.
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_10_in_01_vince", 4.5f, null, "start", false),
            new DialogConfig(hero, "hum_mis_10_in_02_vince", 4.5f, null, "start", false)));
        The.ui.SetCinematicMode(false, false);

        The.ui.SetGoal("tut_step_07R_goa_02");

        // Started without waiting, so the cannon scene runs its 10-second delay while the hero is
        // already walking toward MeetingPoint2.
        StartCoroutine(Cannon1());

        // SquadeTwo is started only after this wait completes, so the second squad cannot appear
        // before the hero reaches MeetingPoint2.
        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint2, 2f));

        StartCoroutine(SquadeTwo());
    }

    /// <summary>
    /// Cannon cut-scene, 10 seconds after the goal is shown. It spawns the cannon, reveals vision
    /// 7f around it and holds the camera on it. It then returns to the hero: lock at 0s, cannon
    /// line at 0.5s, unlock at 2.9s, hero line at 3.9s.
    /// </summary>
    IEnumerator Cannon1()
    {
        yield return new WaitForSeconds(10);
        // Passes a null node, unlike the other Spawn calls here.
        S1member5 = Spawn(MonsterKind.Cannon, Player.Human, null, false, null, true);
        The.Players.Human.Vision.UpdateVision(S1member5.transform, 7f);
        The.ui.CameraFollow(S1member5.transform, 30f, 0f);
        The.ui.LockCamera();
        
        yield return new WaitForSeconds(0.5f);
        ShowDialog(new DialogConfig(S1member5, "hum_mis_10_ig_01_cannon", 3.5f));

        yield return new WaitForSeconds(2.4f);
        // UnlockCamera comes after CameraFollow so the hero follow is set before the camera is
        // released.
        The.ui.CameraFollow(hero.transform, 1f, 2f);
        The.ui.UnlockCamera();

        yield return new WaitForSeconds(1f);
        ShowDialog(new DialogConfig(hero, "hum_mis_10_ig_02_vince", 3f));
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Once the default lose check completes, the scene goes cinematic and Lose is called 3 seconds
    /// later.
    /// </summary>
    IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        Lose();
    }

    /// <summary>
    /// Starts the outro after the default win check completes instead of winning at once; the outro
    /// ends by calling Win.
    /// </summary>
    IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        // The outro moves the hero itself through MoveHero while enemy waves spawn, so the hero is
        // made invulnerable first.
        hero.attackable.SetInvul();

        // main Bro's go by left

        StartCoroutine(LastPush());
        // LastPush (started on the line above) and LastResist run in parallel: human waves spawn
        // at LastPoint2 while computer waves spawn at LastPoint.
        StartCoroutine(LastResist());
        

        The.ui.SetCinematicMode(true, false);

        // Runs in the same frame the outro coroutines start, since neither is awaited.
        GameLogic.CollectAllResources();
        The.ui.ClearGoal();
    }

    /// <summary>
    /// Outro for the human side. It spawns reinforcement waves, parks the hero near LastPoint, then
    /// walks the hero left until Win. Win also comes from End, 6 seconds after the final lines.
    /// </summary>
    IEnumerator LastPush()
    {

        // died BRO's
        Spawn(MonsterKind.RevoGirl, Player.Human, LastPoint2, false, null, false);
        // Four RevoGirls at LastPoint2, 0.5 seconds apart, so this group takes 2 seconds before
        // the hero line.
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.RevoGirl, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.RevoGirl, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.RevoGirl, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);

       
        ShowDialog(new DialogConfig(hero, "hum_mis_10_ou_03_vince", 2,null,"end",false));

        // One MoveHero step per frame, toward Left, while the hero is under 30 units from
        // LastPoint. If the hero already starts at 30 or more, the loop is skipped.
        while (Vector3.Distance(LastPoint.transform.position, hero.transform.position) < 30f)
        {
            The.Players.Local.MoveHero(GraphDirection.Left);

            yield return null;
        }

        // Moves right until the hero is within 30 units again. Together the two loops leave the
        // hero at about 30 units, e.g. starting at 10 it walks left past 30, then steps right back
        // to 30 or less.
        while (Vector3.Distance(LastPoint.transform.position, hero.transform.position) > 30f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);

            yield return null;
        }


        //light tanks

        Spawn(MonsterKind.SawMachine, Player.Human, LastPoint2, false, null, false);
        // Three SawMachines 1 second apart, then four Hammers 0.5 seconds apart: 5 seconds in
        // total.
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.SawMachine, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.SawMachine, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.Hammer, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Hammer, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Hammer, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Hammer, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(0.5f);


        // copters
        Spawn(MonsterKind.SteamoCopter, Player.Human, LastPoint2, false, null, false);
        // Three SteamoCopters 2 seconds apart, 6 seconds in total.
        yield return new WaitForSeconds(2f);
        Spawn(MonsterKind.SteamoCopter, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(2f);
        Spawn(MonsterKind.SteamoCopter, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(2f);

        //tanks

        Spawn(MonsterKind.SteamTankSmall, Player.Human, LastPoint2, false, null, false);
        // The 5-second pause after the second tank separates the last spawn from the closing
        // lines.
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.SteamTankSmall, Player.Human, LastPoint2, false, null, false);
        yield return new WaitForSeconds(5f);

        //last phrase

        yield return ShowDialog(new DialogConfig(hero, "hum_mis_10_ou_01_vince", 4, null,"end",false));
        // The line above waits on what ShowDialog returns; this second line is not waited on, so
        // the moves below start while it plays.
        ShowDialog(new DialogConfig(hero, "hum_mis_10_ou_02_vince", 3, null, "end", false));

        // Sends the remaining monsters left before the hero's final walk.
        MoveAllMonstersToLeft();

        // End calls Win after 6 seconds whether or not the loop below has reached 160 units. The
        // loop calls Win too when it gets there first.
        StartCoroutine(End());

        // Walks the hero left one step per frame until it is at least 160 units from LastPoint.
        while (Vector3.Distance(LastPoint.transform.position, hero.transform.position) < 160f)
        {
            The.Players.Local.MoveHero(GraphDirection.Left);

            yield return null;
        }

        Win();
    }

    /// <summary>
    /// Time limit on the outro walk: calls Win 6 seconds after LastPush starts it.
    /// </summary>
    IEnumerator End()
    {
        yield return new WaitForSeconds(6f);
        Win();
    }

    /// <summary>
    /// Computer waves at LastPoint. The first group (archers, mastadonts, scorpions, eagles) spans
    /// 9.5 seconds and the boss-heavy second group 7.2 seconds, about 16.7 seconds in all. The
    /// coroutine ends after the last spawn.
    /// </summary>
    IEnumerator LastResist()
    {
        // throw little boys
        Spawn(MonsterKind.ElfArcher, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.ElfArcher, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.ElfArcher, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.ElfArcher, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Mastadont, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.Mastadont, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.Scorpion, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Scorpion, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Scorpion, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.Scorpion, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.EagleBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.Eagle, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.Eagle, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1.5f);

        // throw big boys
        Spawn(MonsterKind.ElfArcher, Player.Computer, LastPoint, false, null, false);
        // The second group uses shorter gaps (0.3 seconds) between its first four archers.
        yield return new WaitForSeconds(0.3f);
        Spawn(MonsterKind.ElfArcher, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.3f);
        Spawn(MonsterKind.ElfArcherBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.3f);
        Spawn(MonsterKind.ElfArcherBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.3f);
        Spawn(MonsterKind.ScorpionBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.ScorpionBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(0.5f);
        Spawn(MonsterKind.MastadontBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(2f);
        Spawn(MonsterKind.EagleBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.EntBoss, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        Spawn(MonsterKind.Eagle, Player.Computer, LastPoint, false, null, false);
        yield return new WaitForSeconds(1f);
        

    }

   
    // ---------------------------SQUADE 1--------------------------


    IEnumerator SquadeOne()
    {
        // First squad, allied to the computer, starts 2 seconds into the level. The druid leader
        // is slowed, made tougher, shrunk to 0.85, hidden and invulnerable, with AI off so it only
        // walks to MeetingPoint. Members follow it in a chain and are restored by their watchers
        // at MeetingPoint1.
        yield return new WaitForSeconds(2f);
       
        // spawn druid
        Leader1 = Spawn(MonsterKind.Druid, Player.ComputerAlly, MonsterSpawn, true, null, true);
        // SetMaxHpCinematic(1000) and AutoHealSpeed 500 are set while the leader travels; the heal
        // speed drops to 100 on arrival.
        Leader1.attackable.SetMaxHpCinematic(1000);
        Leader1.SetScale(0.85f);
        Leader1.attackable.AutoHealSpeed = 500;
        Leader1.healthBar.visible = false;
        Leader1.attackable.SetInvul();
        Leader1.ai.Disable();
        Leader1.graphTraveler.SetSpeed(2.5f);


        // spawn 3
       
        S1member3 = Spawn(MonsterKind.ElfArcher, Player.ComputerAlly, MonsterSpawn, false, null, true);
        S1member3.attackable.SetInvul();
        S1member3.SetScale(0.85f);
        S1member3.healthBar.visible = false;       
        // Follow chain: S1member3 trails Leader1 at 3 and S1member6 trails S1member3 at 5. The
        // watchers restore these same targets and values later.
        S1member3.Follow(Leader1.graphTraveler, 3);

        // spawn 6        
        S1member6 = Spawn(MonsterKind.Mastadont, Player.ComputerAlly, MonsterSpawn, false, null, true);
        S1member6.attackable.SetInvul();
        S1member6.SetScale(0.85f);
        S1member6.healthBar.visible = false;
        S1member6.Follow(S1member3.graphTraveler, 5);

       

        // Only the leader gets a target node; followers reach MeetingPoint by trailing it.
        Leader1.SetTargetNode(MeetingPoint);
      



        // The air units spawn 6, 9 and 11 seconds after the ground group. S1member8 and S1member9
        // trail S1member7 rather than the leader.
        yield return new WaitForSeconds(6f);

        // spawn 7   
        S1member7 = Spawn(MonsterKind.Eagle, Player.ComputerAlly, MonsterSpawn, false, null, true);
        S1member7.attackable.SetInvul();
        S1member7.SetScale(0.85f);
        S1member7.healthBar.visible = false;
        S1member7.Follow(Leader1.graphTraveler, 5);

        yield return new WaitForSeconds(3f);

        // spawn 8  
        
        S1member8 = Spawn(MonsterKind.EagleSmall, Player.ComputerAlly, MonsterSpawn, false, null, true);
        S1member8.attackable.SetInvul();
        S1member8.SetScale(0.85f);
        S1member8.healthBar.visible = false;
        S1member8.Follow(S1member7.graphTraveler, 2);

        yield return new WaitForSeconds(2f);

        // spawn 9        
        S1member9 = Spawn(MonsterKind.EagleSmall, Player.ComputerAlly, MonsterSpawn, false, null, true);
        S1member9.attackable.SetInvul();
        S1member9.SetScale(0.85f);
        S1member9.healthBar.visible = false;
        S1member9.Follow(S1member7.graphTraveler, 4);

        // Watchers start only after all six units are spawned, so none of them reads an unassigned
        // field.
        StartCoroutine(waitL1());
        StartCoroutine(waitS1M3());
        StartCoroutine(waitS1M6());
        StartCoroutine(waitS1M7());
        StartCoroutine(waitS1M8());
        StartCoroutine(waitS1M9());

        

        // AI is turned back on only once the leader reaches MeetingPoint, so it cannot leave its
        // scripted path early.
        yield return StartCoroutine(WaitForUnitAppearsAt(Leader1, MeetingPoint, 1f));


        Leader1.ai.Enable();

        // Lowers the travel-time heal speed of 500 now that the leader is placed.
        Leader1.attackable.AutoHealSpeed = 100;

        // Waits until the hero appears together with a Druid (7f), then enables the leader's AI
        // again.
        yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.Druid, 7f));

        Leader1.ai.Enable();


    }

    /// <summary>
    /// The leader keeps its target and gets no Unfollow; it only grows to full size, shows its bar
    /// and, 5 seconds later, loses invulnerability.
    /// </summary>
    IEnumerator waitL1()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(Leader1, MeetingPoint1, 1f));

        Leader1.SetScale(1f);
        Leader1.healthBar.visible = true;

        yield return new WaitForSeconds(5f);

        Leader1.attackable.ClearInvul();
    }

    /// <summary>
    /// Member watcher, mirrored by the other waitS1M* and waitS2M* methods. On reaching the reveal
    /// node the unit returns to full size and bar. It drops its follow to walk straight to the
    /// squad destination, then after 5 seconds rejoins its original chain link and becomes
    /// vulnerable.
    /// </summary>
    IEnumerator waitS1M3()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S1member3, MeetingPoint1, 1f));

        S1member3.SetScale(1f);
        S1member3.healthBar.visible =  true;
        S1member3.Unfollow();
        // Unfollow comes before SetTargetNode so that the direct walk to MeetingPoint is the
        // unit's only movement goal.
        S1member3.SetTargetNode(MeetingPoint);
        

        yield return new WaitForSeconds(5f);

        // Same target and value as at spawn, so the formation is rebuilt in its original shape.
        S1member3.Follow(Leader1.graphTraveler, 3);

        S1member3.attackable.ClearInvul();
    }

    IEnumerator waitS1M6()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S1member6, MeetingPoint1, 1f));

        S1member6.SetScale(1f);
        S1member6.healthBar.visible = true;
        S1member6.Unfollow();
        S1member6.SetTargetNode(MeetingPoint);

        yield return new WaitForSeconds(5f);

        S1member6.Follow(S1member3.graphTraveler, 5);

        S1member6.attackable.ClearInvul();
    }

    IEnumerator waitS1M7()
    {
        // Air units are checked with 3f where the ground units use 1f.
        yield return StartCoroutine(WaitForUnitAppearsAt(S1member7, MeetingPoint1, 3f));

        S1member7.SetScale(1f);
        S1member7.healthBar.visible = true;
        S1member7.Unfollow();
        S1member7.SetTargetNode(MeetingPoint);

        yield return new WaitForSeconds(5f);

        S1member7.Follow(Leader1.graphTraveler, 5);

        S1member7.attackable.ClearInvul();
    }

    IEnumerator waitS1M8()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S1member8, MeetingPoint1, 3f));

        S1member8.SetScale(1f);
        S1member8.healthBar.visible = true;
        S1member8.Unfollow();
        S1member8.SetTargetNode(MeetingPoint);

        yield return new WaitForSeconds(5f);

        S1member8.Follow(S1member7.graphTraveler, 2);

        S1member8.attackable.ClearInvul();
    }

    IEnumerator waitS1M9()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S1member9, MeetingPoint1, 3f));

        S1member9.SetScale(1f);
        S1member9.healthBar.visible = true;
        S1member9.Unfollow();
        S1member9.SetTargetNode(MeetingPoint);

        yield return new WaitForSeconds(5f);

        S1member9.Follow(S1member7.graphTraveler, 4);

        S1member9.attackable.ClearInvul();
    }

    //--------------------------------SQUADE 2------------------------------

    IEnumerator SquadeTwo()
    {
        // Second squad, hostile (Player.Computer), started only by MainScenario after the hero
        // reaches MeetingPoint2. It uses the same hidden, invulnerable setup as SquadeOne but
        // spawns at MonsterSpawn1. It reveals at MeetingPoint3 and heads for MeetingPoint4.
        yield return new WaitForSeconds(2f);



        // spawn druid
        Leader2 = Spawn(MonsterKind.Druid, Player.Computer, MonsterSpawn1, true, null, true);
        // Same leader setup as SquadeOne, with SetInvul called before SetMaxHpCinematic.
        Leader2.attackable.SetInvul();
        Leader2.attackable.SetMaxHpCinematic(1000);
        Leader2.SetScale(0.85f);
        Leader2.attackable.AutoHealSpeed = 500;
        Leader2.healthBar.visible = false;
        Leader2.ai.Disable();
        Leader2.graphTraveler.SetSpeed(2.5f);


        // spawn 1
        S2member1 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn1, false, null, true);
        S2member1.attackable.SetInvul();
        S2member1.SetScale(0.85f);
        S2member1.healthBar.visible = false;
        S2member1.Follow(Leader2.graphTraveler, 1);

        // spawn 4        
        S2member4 = Spawn(MonsterKind.Mastadont, Player.Computer, MonsterSpawn1, false, null, true);
        S2member4.attackable.SetInvul();
        S2member4.SetScale(0.85f);
        S2member4.healthBar.visible = false;
        S2member4.Follow(S2member1.graphTraveler, 3);

        // Set before the air units spawn, unlike SquadeOne.
        Leader2.SetTargetNode(MeetingPoint4);


        // spawn 7   
        S2member7 = Spawn(MonsterKind.Eagle, Player.Computer, MonsterSpawn1, false, null, true);
        S2member7.attackable.SetInvul();
        S2member7.SetScale(0.85f);
        S2member7.healthBar.visible = false;
        S2member7.Follow(Leader2.graphTraveler, 4);

        // spawn 8
        S2member8 = Spawn(MonsterKind.EagleSmall, Player.Computer, MonsterSpawn1, false, null, true);
        S2member8.attackable.SetInvul();
        S2member8.SetScale(0.85f);
        S2member8.healthBar.visible = false;
        S2member8.Follow(S2member7.graphTraveler, 5);

        // spawn 9        
        S2member9 = Spawn(MonsterKind.EagleSmall, Player.Computer, MonsterSpawn1, false, null, true);
        S2member9.attackable.SetInvul();
        S2member9.SetScale(0.85f);
        S2member9.healthBar.visible = false;
        S2member9.Follow(S2member7.graphTraveler, 2);

        // Start Coroutine


        StartCoroutine(waitL2());
        // Watchers start after all six spawns, so every squad field is assigned when they read it.
        StartCoroutine(waitS2M1()); 
        StartCoroutine(waitS2M4());
        StartCoroutine(waitS2M7());
        StartCoroutine(waitS2M8());
        StartCoroutine(waitS2M9());
       



        // Unlike SquadeOne there is no later wait on the hero; the leader's AI is enabled once, on
        // reaching MeetingPoint4.
        yield return StartCoroutine(WaitForUnitAppearsAt(Leader2, MeetingPoint4, 1f));


        Leader2.ai.Enable();

        Leader2.attackable.AutoHealSpeed = 100;




    }

    /// <summary>
    /// Leader reveal at MeetingPoint3: full size and bar at once, invulnerability cleared 5 seconds
    /// later, target left unchanged.
    /// </summary>
    IEnumerator waitL2()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(Leader2, MeetingPoint3, 1f));

        Leader2.SetScale(1f);
        Leader2.healthBar.visible = true;

        yield return new WaitForSeconds(5f);

        Leader2.attackable.ClearInvul();
    }

    /// <summary>
    /// Ground member watcher: reveals at MeetingPoint3, walks straight to MeetingPoint4, then
    /// rejoins Leader2 at 1 after 5 seconds.
    /// </summary>
    IEnumerator waitS2M1()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S2member1, MeetingPoint3, 1f));

        S2member1.SetScale(1f);
        S2member1.healthBar.visible = true;
        S2member1.Unfollow();
        S2member1.SetTargetNode(MeetingPoint4);

        yield return new WaitForSeconds(5f);

        S2member1.Follow(Leader2.graphTraveler, 1);

        S2member1.attackable.ClearInvul();
    }

    IEnumerator waitS2M4()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S2member4, MeetingPoint3, 1f));

        S2member4.SetScale(1f);
        S2member4.healthBar.visible = true;
        S2member4.Unfollow();
        S2member4.SetTargetNode(MeetingPoint4);

        yield return new WaitForSeconds(5f);

        S2member4.Follow(S2member1.graphTraveler, 3);

        S2member4.attackable.ClearInvul();
    }

    

    IEnumerator waitS2M7()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S2member7, MeetingPoint3, 3f));

        S2member7.SetScale(1f);
        S2member7.healthBar.visible = true;
        S2member7.Unfollow();
        S2member7.SetTargetNode(MeetingPoint4);

        yield return new WaitForSeconds(5f);

        S2member7.Follow(Leader2.graphTraveler, 4);

        S2member7.attackable.ClearInvul();
    }

    IEnumerator waitS2M8()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S2member8, MeetingPoint3, 3f));

        S2member8.SetScale(1f);
        S2member8.healthBar.visible = true;
        S2member8.Unfollow();
        S2member8.SetTargetNode(MeetingPoint4);

        yield return new WaitForSeconds(5f);

        S2member8.Follow(S2member7.graphTraveler, 5);

        S2member8.attackable.ClearInvul();
    }

    IEnumerator waitS2M9()
    {
        yield return StartCoroutine(WaitForUnitAppearsAt(S2member9, MeetingPoint3, 3f));

        S2member9.SetScale(1f);
        S2member9.healthBar.visible = true;
        S2member9.Unfollow();
        S2member9.SetTargetNode(MeetingPoint4);

        yield return new WaitForSeconds(5f);

        S2member9.Follow(S2member7.graphTraveler, 2);

        S2member9.attackable.ClearInvul();
    }
}
