/*
 * Scripts a fight between Player.AgainstAll scorpions and a Player.ComputerAlly force of two
 * Hammers, a fixed cannon and a patrolling small steam tank, with no intro. Creep1 spawns
 * everything at start and stores the tank in Cr1. It then runs a four-step named patrol chain
 * between MeetingPoint and MeetingPoint1, which ends when the tank is found dead. The tank's AI
 * stays off until the hero comes within 5f of it or its health drops below 0.99. The win path
 * shows a literal goal text and calls Win with no delay.
 */
using System.Collections;
using UnityEngine;

internal class Nature23Scenario : NativeScenario
{
    public Node HeroSpawn;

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

    public Node SpawnPoint10;

    public Node SpawnPoint11;

    public Node SpawnPoint12;

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public AudioClip helloSound;

    private Monster Cr1;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(Creep1());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    /// <summary>
    /// Ends at once: this mission has no intro cinematic or goal line.
    /// </summary>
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
    /// Unlike LoseCondition there is no pause: goal text, monster move and Win all happen in the
    /// same frame.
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

    private IEnumerator Creep1()
    {
        // Ten small scorpions take SpawnPoint to SpawnPoint9, and two large ones share SpawnPoint9
        // and SpawnPoint7 with a small one each.
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint1, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint2, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint3, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint4, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint5, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint6, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint7, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint8, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.AgainstAll, SpawnPoint9, true, null, true);
        Spawn(MonsterKind.Scorpion, Player.AgainstAll, SpawnPoint9, true, null, true);
        Spawn(MonsterKind.Scorpion, Player.AgainstAll, SpawnPoint7, true, null, true);
        Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint10, true, null, true);
        Spawn(MonsterKind.Hammer, Player.ComputerAlly, SpawnPoint11, true, null, true);
        // The cannon gets the stationary simple-AI setup (AllowMove false, then Enable), so it
        // holds SpawnPoint12.
        Monster katjusha = Spawn(MonsterKind.CannonSmall, Player.ComputerAlly, SpawnPoint12, false, null, true);
        katjusha.SetSimpleAi();
        katjusha.ai.AllowMove = false;
        katjusha.ai.Enable();
        // The tank is spawned with no node and its AI off, so SetTargetNode alone steers it along
        // the patrol.
        Cr1 = Spawn(MonsterKind.SteamTankSmall, Player.ComputerAlly, null, false, null, true);
        Cr1.ai.Disable();
        Cr1.SetTargetNode(MeetingPoint);
        StartCoroutine("PatroleStep1");
        StartCoroutine(CR1HP());
        // Either the hero coming within 5f of the tank here or damage detected in CR1HP switches
        // its AI on, whichever happens first.
        yield return StartCoroutine(WaitForHeroAppearsAt(Cr1, 5f));
        Cr1.ai.Enable();
        yield break;
    }

    /// <summary>
    /// Enables the tank's AI as soon as WaitForUnitHpLessPercent reports health below 0.99, so
    /// being shot wakes it even while the hero is far away.
    /// </summary>
    private IEnumerator CR1HP()
    {
        yield return StartCoroutine(WaitForUnitHpLessPercent(Cr1.attackable, 0.99f));
        Cr1.ai.Enable();
        yield break;
    }

    /// <summary>
    /// Patrol loop: arrive at MeetingPoint (3f), wait 3 s, head to MeetingPoint1, arrive, wait 3 s,
    /// head back, repeat; each step checks IsAlive on entry, so the chain stops once the tank is
    /// dead.
    /// </summary>
    private IEnumerator PatroleStep1()
    {
        if (Cr1.IsAlive())
        {
            yield return StartCoroutine(WaitForUnitAppearsAt(Cr1, MeetingPoint, 3f));
            yield return new WaitForSeconds(3f);
            StartCoroutine("PatroleStep2");
        }
        else
        {
            base.StopCoroutine(nameof(PatroleStep1));
        }
        yield break;
    }

    private IEnumerator PatroleStep2()
    {
        if (Cr1.IsAlive())
        {
            Cr1.SetTargetNode(MeetingPoint1);
            StartCoroutine("PatroleStep3");
            yield break;
        }
        base.StopCoroutine(nameof(PatroleStep2));
        yield break;
    }

    private IEnumerator PatroleStep3()
    {
        if (Cr1.IsAlive())
        {
            yield return StartCoroutine(WaitForUnitAppearsAt(Cr1, MeetingPoint1, 3f));
            yield return new WaitForSeconds(3f);
            StartCoroutine("PatroleStep4");
        }
        else
        {
            base.StopCoroutine(nameof(PatroleStep3));
        }
        yield break;
    }

    private IEnumerator PatroleStep4()
    {
        if (Cr1.IsAlive())
        {
            Cr1.SetTargetNode(MeetingPoint);
            StartCoroutine("PatroleStep1");
            yield break;
        }
        base.StopCoroutine(nameof(PatroleStep4));
        yield break;
    }
}
