/*
 * Scripts a mission guarded by two Dragons owned by Player.AgainstAll. Guard spawns both as
 * stationary simple-AI units and starts an HP watcher and a death watcher for each. Each dragon
 * cycles: Dragon1HP or Dragon2HP waits for damage and lets it walk to its meeting point.
 * Dragon1Range or Dragon2Range then waits for its arrival, walks it back to its spawn point, makes
 * it stationary again and restarts the HP watcher after 3 s. When a dragon dies, its death watcher
 * stops that dragon's HP and Range coroutines by name, which is why those are started with string
 * names.
 */
using System.Collections;
using UnityEngine;

internal class Nature22Scenario : NativeScenario
{
    public Node HeroSpawn;

    public Node SpawnPoint;

    public Node SpawnPoint1;

    public Node SpawnPoint2;

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public AudioClip helloSound;

    private Monster Dragon1;

    private Monster Dragon2;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(Guard());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(
            ShowDialogsList(0.5f, new[]
            {
                new DialogConfig(hero, "nature_mis_22_in_1_atara", 4f, null, "start", false)
            })
        );
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02");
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
    /// The win path has no closing dialog: Win is called 3 s after cinematic mode starts.
    /// </summary>
    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        MoveAllMonstersToRight();
        yield return new WaitForSeconds(3f);
        Win();
        yield break;
    }

    private IEnumerator Guard()
    {
        // SetSimpleAi with AllowMove off keeps the dragon on its spawn node until Dragon1HP sets
        // AllowMove.
        Dragon1 = Spawn(MonsterKind.Dragon, Player.AgainstAll, SpawnPoint, true, null, true);
        Dragon1.SetSimpleAi();
        Dragon1.ai.AllowMove = false;
        Dragon1.ai.Enable();
        Dragon2 = Spawn(MonsterKind.Dragon, Player.AgainstAll, SpawnPoint1, true, null, true);
        Dragon2.SetSimpleAi();
        Dragon2.ai.AllowMove = false;
        Dragon2.ai.Enable();
        StartCoroutine("Dragon1HP");
        StartCoroutine(Dragon1Death());
        StartCoroutine("Dragon2HP");
        StartCoroutine(Dragon2Death());
        yield break;
    }

    /// <summary>
    /// StopCoroutine with a string only stops coroutines started with that same string, which
    /// matches the StartCoroutine("Dragon1HP") and StartCoroutine("Dragon1Range") calls.
    /// </summary>
    private IEnumerator Dragon1Death()
    {
        yield return StartCoroutine(WaitForDeath(Dragon1));
        base.StopCoroutine(nameof(Dragon1HP));
        base.StopCoroutine(nameof(Dragon1Range));
        yield break;
    }

    private IEnumerator Dragon2Death()
    {
        yield return StartCoroutine(WaitForDeath(Dragon2));
        base.StopCoroutine(nameof(Dragon2HP));
        base.StopCoroutine(nameof(Dragon2Range));
        yield break;
    }

    private IEnumerator Dragon1HP()
    {
        // Health below 0.99, as reported by WaitForUnitHpLessPercent, is the trigger that lets the
        // dragon leave its post for MeetingPoint.
        yield return StartCoroutine(WaitForUnitHpLessPercent(Dragon1.attackable, 0.99f));
        Dragon1.ai.AllowMove = true;
        Dragon1.SetTargetNode(MeetingPoint);
        StartCoroutine("Dragon1Range");
        yield break;
    }

    private IEnumerator Dragon2HP()
    {
        yield return StartCoroutine(WaitForUnitHpLessPercent(Dragon2.attackable, 0.99f));
        Dragon2.ai.AllowMove = true;
        Dragon2.SetTargetNode(MeetingPoint1);
        StartCoroutine("Dragon2Range");
        yield break;
    }

    /// <summary>
    /// Each wait is followed by a liveness check because the dragon can die while this coroutine is
    /// suspended; a dead dragon ends the cycle instead of being steered or re-armed.
    /// </summary>
    private IEnumerator Dragon1Range()
    {
        if (!Monster.IsAlive(Dragon1))
        {
            yield break;
        }
        yield return StartCoroutine(WaitForUnitAppearsAt(Dragon1, MeetingPoint, 12f));
        if (Dragon1.IsAlive())
        {
            // AI is disabled for the walk back so SetTargetNode, not the AI, decides where the
            // dragon goes.
            Dragon1.ai.Disable();
            Dragon1.SetTargetNode(SpawnPoint);
        }
        if (!Monster.IsAlive(Dragon1))
        {
            yield break;
        }
        yield return StartCoroutine(WaitForUnitAppearsAt(Dragon1, SpawnPoint, 2f));
        if (Dragon1.IsAlive())
        {
            // Back on SpawnPoint (2f), it is reset to the same stationary setup Guard gave it.
            Dragon1.SetSimpleAi();
            Dragon1.ai.AllowMove = false;
            Dragon1.ai.Enable();
        }
        yield return new WaitForSeconds(3f);
        if (!Monster.IsAlive(Dragon1))
        {
            yield break;
        }
        // Restarting the HP watcher by name closes the loop, so the next qualifying drop in health
        // sends the dragon out again.
        StartCoroutine("Dragon1HP");
        yield break;
    }

    /// <summary>
    /// Mirrors Dragon1Range for Dragon2, using MeetingPoint1, SpawnPoint1 and 11f for the outward
    /// arrival in place of 12f.
    /// </summary>
    private IEnumerator Dragon2Range()
    {
        if (!Monster.IsAlive(Dragon2))
        {
            yield break;
        }
        yield return StartCoroutine(WaitForUnitAppearsAt(Dragon2, MeetingPoint1, 11f));
        if (Dragon2.IsAlive())
        {
            Dragon2.ai.Disable();
            Dragon2.SetTargetNode(SpawnPoint1);
        }
        if (!Monster.IsAlive(Dragon2))
        {
            yield break;
        }
        yield return StartCoroutine(WaitForUnitAppearsAt(Dragon2, SpawnPoint1, 2f));
        if (Dragon2.IsAlive())
        {
            Dragon2.SetSimpleAi();
            Dragon2.ai.AllowMove = false;
            Dragon2.ai.Enable();
        }
        yield return new WaitForSeconds(3f);
        if (!Monster.IsAlive(Dragon2))
        {
            yield break;
        }
        StartCoroutine("Dragon2HP");
        yield break;
    }
}
