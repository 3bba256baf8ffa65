/*
 * Runs a mission with a patrolling copter and two units that shuttle between pairs of nodes
 * through chains of coroutines started by name. The tank Cr2 loops between MeetingPoint2 and
 * MeetingPoint3, and the Hammer leader SL loops between MeetingPoint4 and MeetingPoint5 with five
 * followers. Each loop sets a target node, waits until the unit is within 3 units of it, pauses 3
 * s, retargets and restarts. A loop ends when a step finds its unit dead. The opening, lose and
 * win paths match the other scenarios.
 */
using System.Collections;
using UnityEngine;

internal class Nature12Scenario : NativeScenario
{
  public Node HeroSpawn;
  public Node SpawnPoint;
  public Node SpawnPoint1;
  public Node SpawnPoint2;
  public Node MeetingPoint;
  public Node MeetingPoint1;
  public Node MeetingPoint2;
  public Node MeetingPoint3;
  public Node MeetingPoint4;
  public Node MeetingPoint5;
  public AudioClip helloSound;
  private Monster Cr1;
  private Monster Cr2;
  private Monster SL;
  protected override void StartScenario()
  {
    this.SpawnHero(Player.Human, this.HeroSpawn);
    this.StartCoroutine(this.MainScenario());
    this.StartCoroutine(this.Creep1());
    this.StartCoroutine(this.Creep2());
    this.StartCoroutine(this.Creep3());
    this.StartCoroutine(this.LoseCondition());
    this.StartCoroutine(this.WinCondition());
  }

  private IEnumerator MainScenario()
  {
    // Cinematic mode covers 1.5 s, one 4.5 s line and a 0.5 s gap, then the goal is set.
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(1.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[1]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_12_in_1_atara", 4.5f, (Texture2D) null, "start", false)
      }));
    yield return (object) new WaitForSeconds(0.5f);
    The.ui.SetCinematicMode(false);

    The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
  }

  /// <summary>
  /// When the default lose condition completes, input is locked and Lose follows 3 s later.
  /// </summary>
  private IEnumerator LoseCondition()
  {
    yield return (object) this.StartCoroutine(this.DefaultLoseCondition());
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(3f);
    this.Lose();
  }

  /// <summary>
  /// After the default win condition, resources are collected and monsters are moved right. Win
  /// comes 2 s after the closing line.
  /// </summary>
  private IEnumerator WinCondition()
  {
    yield return this.DefaultWinCondition();
    this.PreWin();
    The.ui.SetCinematicMode(true);
    GameLogic.CollectAllResources();
    this.MoveAllMonstersToRight();
    yield return (object) new WaitForSeconds(1.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[1]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_12_ou_1_atara", 4.5f, (Texture2D) null, "end", false)
      }));
    yield return (object) new WaitForSeconds(2f);
    this.Win();
  }

  /// <summary>
  /// The copter patrols MeetingPoint and MeetingPoint1, and its AI is enabled once the hero is
  /// within 2 units.
  /// </summary>
  private IEnumerator Creep1()
  {
    this.Cr1 = this.Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly);
    Patrol(this.Cr1, new Node[2] {MeetingPoint,MeetingPoint1});
    yield return (object) this.StartCoroutine(this.WaitForHeroAppearsAt(this.Cr1, 2f));
    this.Cr1.ai.Enable();
  }

  /// <summary>
  /// The tank starts with its AI off and its first target set before Patrole2Step1 runs, so the
  /// step has a destination to wait for. Its AI is turned on by either the 6-unit proximity wait or
  /// Cr2HP, whichever comes first.
  /// </summary>
  private IEnumerator Creep2()
  {
    this.Cr2 = this.Spawn(MonsterKind.SteamTankSmall, Player.ComputerAlly, null, false);
    Cr2.ai.Disable();
    Cr2.SetTargetNode(this.MeetingPoint2);
    // The steps are started and stopped by string name, so renaming any Patrole2Step or
    // PatroleSLStep method breaks the loop without a compile error.
    this.StartCoroutine("Patrole2Step1");
    this.StartCoroutine(this.Cr2HP());
    yield return (object) this.StartCoroutine(this.WaitForHeroAppearsAt(Cr2, 6f));
    Cr2.ai.Enable();
  }

  /// <summary>
  /// A threshold of 0.99 means the first hit on the tank enables its AI.
  /// </summary>
  private IEnumerator Cr2HP()
  {
    yield return (object) this.StartCoroutine(this.WaitForUnitHpLessPercent(this.Cr2.attackable, 0.99f));
    Cr2.ai.Enable();
  }

  /// <summary>
  /// Loop cycle: Step1 waits for arrival at MeetingPoint2 and pauses 3 s, Step2 targets
  /// MeetingPoint3, Step3 waits and pauses there, and Step4 targets MeetingPoint2 and starts Step1
  /// again. Liveness is checked only when a step begins.
  /// </summary>
  private IEnumerator Patrole2Step1()
  {
    if(this.Cr2.IsAlive())
    {
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(this.Cr2, this.MeetingPoint2, 3f));
      yield return (object) new WaitForSeconds(3f);
      this.StartCoroutine("Patrole2Step2");
    }
    else
      this.StopCoroutine("Patrole2Step1");
  }

  /// <summary>
  /// If Cr2 is dead, no next step is started, so the chain ends here.
  /// </summary>
  private IEnumerator Patrole2Step2()
  {
    if(this.Cr2.IsAlive())
    {
      this.Cr2.SetTargetNode(this.MeetingPoint3);
      this.StartCoroutine("Patrole2Step3");
      yield break;
    }
    else
      this.StopCoroutine("Patrole2Step2");
  }

  private IEnumerator Patrole2Step3()
  {
    if(this.Cr2.IsAlive())
    {
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(this.Cr2, this.MeetingPoint3, 3f));
      yield return (object) new WaitForSeconds(3f);
      this.StartCoroutine("Patrole2Step4");
    }
    else
      this.StopCoroutine("Patrole2Step3");
  }

  private IEnumerator Patrole2Step4()
  {
    if(this.Cr2.IsAlive())
    {
      this.Cr2.SetTargetNode(this.MeetingPoint2);
      this.StartCoroutine("Patrole2Step1");
      yield break;
    }
    else
      this.StopCoroutine("Patrole2Step4");
  }

  /// <summary>
  /// Same formation as the squad in the nature10 scenario: followers at 1, 2, 3, 4 and 2.5 behind
  /// SL. Here SL also patrols, so the followers are carried along its route.
  /// </summary>
  private IEnumerator Creep3()
  {
    this.SL = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint);
    Monster SM1 = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM2 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM3 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM4 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM5 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    this.Spawn(MonsterKind.SawMachine, Player.ComputerAlly, this.SpawnPoint2);
    SM1.Follow(this.SL.graphTraveler, 1f);
    SM2.Follow(this.SL.graphTraveler, 2f);
    SM3.Follow(this.SL.graphTraveler, 3f);
    SM4.Follow(this.SL.graphTraveler, 4f);
    SM5.Follow(this.SL.graphTraveler, 2.5f);
    // As with Cr2, the first target is set before PatroleSLStep1 waits for arrival at
    // MeetingPoint4.
    this.SL.SetTargetNode(this.MeetingPoint4);
    this.StartCoroutine("PatroleSLStep1");
    yield break;
  }

  /// <summary>
  /// The leader's loop works like the Cr2 loop: wait for arrival at MeetingPoint4, pause 3 s,
  /// target MeetingPoint5, wait and pause, then target MeetingPoint4 again.
  /// </summary>
  private IEnumerator PatroleSLStep1()
  {
    if(this.SL.IsAlive())
    {
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(this.SL, this.MeetingPoint4, 3f));
      yield return (object) new WaitForSeconds(3f);
      this.StartCoroutine("PatroleSLStep2");
    }
    else
      this.StopCoroutine("PatroleSLStep1");
  }

  private IEnumerator PatroleSLStep2()
  {
    if(this.SL.IsAlive())
    {
      this.SL.SetTargetNode(this.MeetingPoint5);
      this.StartCoroutine("PatroleSLStep3");
      yield break;
    }
    else
      this.StopCoroutine("PatroleSLStep2");
  }

  private IEnumerator PatroleSLStep3()
  {
    if(this.SL.IsAlive())
    {
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(this.SL, this.MeetingPoint5, 3f));
      yield return (object) new WaitForSeconds(3f);
      this.StartCoroutine("PatroleSLStep4");
    }
    else
      this.StopCoroutine("PatroleSLStep3");
  }

  /// <summary>
  /// Closes the cycle by retargeting MeetingPoint4 and restarting Step1, but only while SL is
  /// alive.
  /// </summary>
  private IEnumerator PatroleSLStep4()
  {
    if(this.SL.IsAlive())
    {
      this.SL.SetTargetNode(this.MeetingPoint4);
      this.StartCoroutine("PatroleSLStep1");
      yield break;
    }
    else
      this.StopCoroutine("PatroleSLStep4");
  }
}
