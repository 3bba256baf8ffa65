/*
 * Runs a level script by spawning the human hero and then starting five coroutines that run side
 * by side on the scenario object. MainScenario plays the intro, and once the hero reaches
 * RobotSpot it starts RobotBash, which fills the Robot field that MainScenario and RobotLife both
 * read later. Creep1 places a hostile archer squad and scorpions at once. Creep2 and Distance
 * stage a group that later switches over to the computer ally. LoseCondition and WinCondition each
 * wait on a base-class condition and then end the level with Lose or Win.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//============================================================//
// Level15scenario
//============================================================//
internal class Level15scenario : NativeScenario
{
    public Node            HeroSpawn;
    public Node            RobotSpot;
    public Node            EntSpawn;
    public Node            HitTargetPoint;
    public Node            MastaPoint; 
    
    public Node            MeetingPoint;
    public Node            MeetingPoint1;
    public Node            GirlSpawn;
    public Node            MonsterSpawn;
    public Node            MonsterSpawn1;
    public Node            MonsterSpawn2;
    public Node            MonsterSpawn3;
    public Node            MonsterSpawn4;
    public Node            MonsterSpawn5;
    public Node            MonsterSpawn6;
    public Node			   MonsterSpawn7;
    public Node			   SpawnPoint;
    public Node			   SpawnPoint1;
    public Node			   SpawnPoint2;
    public Node			   SpawnPoint3;
	public Node			   SpawnPoint4;

    public AudioClip helloSound;
    
    /// <summary>
    /// Set only in WinCondition after the base win condition completes, so it is null during the
    /// rest of the level.
    /// </summary>
    private Monster girl;
    /// <summary>
    /// Assigned in RobotBash. MainScenario and RobotLife both check IsAlive before calling Destroy
    /// on it.
    /// </summary>
    private Monster Robot;
    /// <summary>
    /// Cr1 to Cr5 are assigned in Creep2 and read by Distance, which Creep2 starts only after all
    /// five exist.
    /// </summary>
    private Monster Cr1;
    private Monster Cr2;
    private Monster Cr3;
    private Monster Cr4;
    private Monster Cr5;

    /// <summary>
    /// All five coroutines start in the same frame and none of them waits on another, so the
    /// staging, the intro and both end conditions progress independently.
    /// </summary>
    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
        StartCoroutine(Creep1());
        StartCoroutine(Creep2());
    }
    
    //------------------------------------------------------------//
    // Dialogs and animations
    //------------------------------------------------------------//
    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);
        yield return new WaitForSeconds(1.5f);

        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_15_in_01_vince", 3, null, "start"),
            new DialogConfig(hero, "hum_mis_15_in_02_vince", 3, null, "start")));

        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("tut_step_07R_goa_02");

        yield return StartCoroutine(WaitForHeroAppearsAt(RobotSpot, 15));
        // Unity runs a coroutine up to its first yield inside StartCoroutine, and RobotBash
        // reaches yield break without yielding, so Robot is already assigned before the Ent spawn
        // below and before the IsAlive check later in this method.
        StartCoroutine(RobotBash());
        Spawn(MonsterKind.Ent, Player.ComputerAlly, EntSpawn);
		
		yield return StartCoroutine(WaitForHeroAppearsAt(RobotSpot, 6f));
		yield return ShowDialog(new DialogConfig(hero, "hum_mis_15_ig_01_vince", 2));
		// RobotLife may already have removed the robot after its 60-second timer, which is why
		// IsAlive is checked before Destroy.
		if (Robot.IsAlive())
            Robot.Destroy();
		
		yield return new WaitForSeconds(0.5f);
		
		yield return ShowDialog(new DialogConfig(hero, "hum_mis_15_ig_02_vince", 3));
    }

    //------------------------------------------------------------//
    // win/lose conditions
    //------------------------------------------------------------//
    private IEnumerator LoseCondition()
    {
        // After the base lose condition completes, a three-second pause runs before Lose is
        // called.
        yield return StartCoroutine(DefaultLoseCondition());
        yield return new WaitForSeconds(3);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();

        The.ui.SetCinematicMode(true);

        // Monsters are sent right first. The girl is then spawned neutral, with no health bar,
        // invulnerable and with AI off, so she only walks to MeetingPoint while the closing dialog
        // plays.
        MoveAllMonstersToRight();
        girl = Spawn(MonsterKind.RevoGirl, Player.Neutral, GirlSpawn, false, null, false);
        girl.healthBar.visible = false;
        girl.attackable.SetInvul();
        girl.ai.Disable();
        girl.SetTargetNode(MeetingPoint);

        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_15_ou_01_vince", 2.5f, null, "end"), 
            new DialogConfig(girl, "hum_mis_15_ou_02_nica", 3.5f, null, "end")));

        yield return new WaitForSeconds(1.5f);
        Win();
    }
	
	/// <summary>
	/// Places the opening enemy force in one frame. The archer boss leads, and four archers follow
	/// its graph traveler with follow values 3, 4, 5 and 6. Five small scorpions are placed at
	/// their own nodes.
	/// </summary>
	private IEnumerator Creep1()
    {
		Monster cr1 = Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn);
		Monster cr2 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn1, false);
		Monster cr3 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2, false);
		Monster cr4 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2, false);
		Monster cr5 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2, false);
		cr2.Follow(cr1.graphTraveler,3);
		cr3.Follow(cr1.graphTraveler,4);
		cr4.Follow(cr1.graphTraveler,5);
		cr5.Follow(cr1.graphTraveler,6);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn3);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn4);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn5);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn6);
		Spawn(MonsterKind.ScorpionSmall, Player.Computer, MonsterSpawn7);
		yield break;
    }
    /// <summary>
    /// Stages the scripted fight at HitTargetPoint: an Ent under Player.AgainstAll with 100000
    /// cinematic HP, forced hidden and with AI off, plus two allied Mastadonts at MastaPoint.
    /// RobotLife limits the Ent to 60 seconds.
    /// </summary>
    private IEnumerator RobotBash()
    {
    	Robot = Spawn(MonsterKind.Ent, Player.AgainstAll, HitTargetPoint);
    	Robot.attackable.SetMaxHpCinematic(100000);
    	Robot.attackable.HideForced();
		Robot.ai.Disable();
		StartCoroutine(RobotLife());
		Spawn(MonsterKind.Mastadont, Player.ComputerAlly, MastaPoint, false);
		Spawn(MonsterKind.Mastadont, Player.ComputerAlly, MastaPoint, false);
		yield break;
    }

    /// <summary>
    /// Removes the robot after 60 seconds if MainScenario has not already done so.
    /// </summary>
    private IEnumerator RobotLife()
	{
		yield return new WaitForSeconds(60);
		if (Robot.IsAlive())
            Robot.Destroy();
	}
    /// <summary>
    /// Builds a group of four neutral units facing the allied archer boss Cr5, which itself faces
    /// Cr3, all with AI off. The group is released either when Cr5 drops below 99% health or when
    /// Distance's wait ends. Both coroutines run the same hand-off, so units still alive when the
    /// second trigger fires receive it again.
    /// </summary>
    private IEnumerator Creep2()
    {
		Cr1 = Spawn(MonsterKind.ElfArcher, Player.Neutral, SpawnPoint); 
        Cr3 = Spawn(MonsterKind.ElfArcher, Player.Neutral, SpawnPoint1);
		Cr2 = Spawn(MonsterKind.Mastadont, Player.Neutral, SpawnPoint2);
		Cr5 = Spawn(MonsterKind.ElfArcherBoss, Player.ComputerAlly, SpawnPoint3);
		Cr4 = Spawn(MonsterKind.Mastadont, Player.Neutral, SpawnPoint4);
		Cr1.ai.Disable();
		Cr2.ai.Disable();
		Cr3.ai.Disable();
		Cr4.ai.Disable();
		Cr5.ai.Disable();
		Cr1.StartLookAtTarget(Cr5.attackable);
		Cr2.StartLookAtTarget(Cr5.attackable);
		Cr3.StartLookAtTarget(Cr5.attackable);
		Cr4.StartLookAtTarget(Cr5.attackable);
		Cr5.StartLookAtTarget(Cr3.attackable);
		StartCoroutine(Distance());
		
		yield return StartCoroutine(WaitForUnitHpLessPercent(Cr5.attackable, .99f));
		Cr5.ai.Enable();
		
		// Each surviving unit in turn switches to ComputerAlly, regains AI and heads left, with
		// gaps of 0.5, 0.5, 1 and 1 second. A dead unit is skipped together with its delay.
		if (Cr1.IsAlive())
		{
		Cr1.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr1.ai.Enable();
		Cr1.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(0.5f);
		}
		
		if (Cr2.IsAlive())
		{
		Cr2.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr2.ai.Enable();
		Cr2.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(0.5f);
		}
		
		if (Cr3.IsAlive())
		{
		Cr3.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr3.ai.Enable();
		Cr3.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(1);
		}
		
		if (Cr4.IsAlive())
		{
		Cr4.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr4.ai.Enable();
		Cr4.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(1);
		}
    }
	
	/// <summary>
	/// Second trigger for the same hand-off. It waits on WaitForHeroAppearsWith for an
	/// ElfArcherBoss with argument 5f, wakes Cr5 if it is alive, and then releases Cr1 to Cr4 in
	/// the same order and with the same delays as Creep2.
	/// </summary>
	private IEnumerator Distance()
    {
		yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.ElfArcherBoss, 5f));
		if (Cr5.IsAlive())
		{
		Cr5.ai.Enable();
		}
		if (Cr1.IsAlive())
		{
		Cr1.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr1.ai.Enable();
		Cr1.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(0.5f);
		}
		
		if (Cr2.IsAlive())
		{
		Cr2.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr2.ai.Enable();
		Cr2.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(0.5f);
		}
		
		if (Cr3.IsAlive())
		{
		Cr3.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr3.ai.Enable();
		Cr3.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(1);
		}
		
		if (Cr4.IsAlive())
		{
		Cr4.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
		Cr4.ai.Enable();
		Cr4.StartMove(GraphDirection.Left);
		yield return new WaitForSeconds(1);
		}
		
    }
}
