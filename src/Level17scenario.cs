/*
 * Runs a short level script by spawning the hero, playing a two-line intro under cinematic mode
 * and then setting the goal, while the win and lose watchers run alongside. On winning, monsters
 * are sent right, all resources are collected, a single closing line plays, and the goal is
 * cleared before Win.
 */
using System.Collections;
using UnityEngine;

//============================================================//
// Level17scenario
//============================================================//
internal class Level17scenario : NativeScenario
{
    public Node       HeroSpawn;
	public Node       MeetingPoint;
	public Node       MeetingPoint1;
	public Node       MeetingPoint2;
    public Node       MonsterSpawn;
    public Node       MonsterSpawn1;
    public Node       MonsterSpawn2;

    //------------------------------------------------------------//

    public AudioClip helloSound;
	
	private Monster MegaCannon;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
		
    }

    //------------------------------------------------------------//
    // Dialogs and animations
    //------------------------------------------------------------//
    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "hum_mis_17_in_01_vince", 2.5f, null, "start"),
			new DialogConfig(hero, "hum_mis_17_in_02_vince", 3.5f, null, "start")));

        yield return new WaitForSeconds(1.5f);
        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("tut_step_07R_goa_02");
    }

    //------------------------------------------------------------//
    // win/lose conditions
    //------------------------------------------------------------//
    private IEnumerator LoseCondition()
    {
        // Three seconds pass between the base lose condition finishing and Lose being called.
        yield return StartCoroutine(DefaultLoseCondition());
        yield return new WaitForSeconds(3);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        // PreWin runs right after the base win condition completes and before the cinematic
        // sequence. Win is called only after the closing dialog and a 1.5-second pause.
        yield return DefaultWinCondition();
        PreWin();

        MoveAllMonstersToRight();
        The.ui.SetCinematicMode(true);
        // Collects resources during the win cinematic, before the closing dialog starts.
        GameLogic.CollectAllResources();

		yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
			new DialogConfig(hero, "hum_mis_17_ou_01_vince", 2.5f, null, "end")));

        yield return new WaitForSeconds(1.5f);
        The.ui.ClearGoal();
        Win();
    }
}
