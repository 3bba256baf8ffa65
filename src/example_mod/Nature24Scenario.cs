/*
 * Runs a mission with no scripted events: the hero is spawned, MainScenario finishes at once, and
 * only the lose and win checks run.
 */
using System.Collections;
using UnityEngine;

internal class Nature24Scenario : NativeScenario
{
    public Node HeroSpawn;

    public Node SpawnPoint;

    public Node SpawnPoint1;

    public Node SpawnPoint2;

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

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

    /// <summary>
    /// Win fires in the same frame DefaultWinCondition finishes, right after a literal goal text is
    /// set and monsters are moved right.
    /// </summary>
    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        The.ui.SetGoal("Good game!");
        MoveAllMonstersToRight();
        Win();
        yield break;
    }
}
