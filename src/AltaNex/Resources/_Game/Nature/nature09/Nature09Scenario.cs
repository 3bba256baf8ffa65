/*
 * Runs a short mission as coroutines started together: an opening in cinematic mode with two hero
 * lines before a goal is set, a one-step spawn of enemy-side units, and lose and win watchers. On
 * the win path the rest of the level is frozen, resources are collected and closing dialog plays
 * before Win.
 */
using System.Collections;
using UnityEngine;

internal class Nature09Scenario : NativeScenario
{
  public Node HeroSpawn;
  public Node SpawnPoint;
  public Node SpawnPoint1;
  public Node SpawnPoint2;
  public Node SpawnPoint3;
  public Node SpawnPoint4;
  public Node SpawnPoint5;
  public Node MeetingPoint;
  public Node MeetingPoint1;
  public Node MeetingPoint2;
  public AudioClip helloSound;
  protected override void StartScenario()
  {
    this.SpawnHero(Player.Human, this.HeroSpawn);
    this.StartCoroutine(this.MainScenario());
    this.StartCoroutine(this.Creep1());
    this.StartCoroutine(this.LoseCondition());
    this.StartCoroutine(this.WinCondition());
  }

  /// <summary>
  /// Cinematic mode stays on for 1.5 s plus both lines and a 0.5 s gap, so the player cannot act
  /// during that time.
  /// </summary>
  private IEnumerator MainScenario()
  {
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(1.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[2]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_9_in_1_atara", 3.5f, (Texture2D) null, "start", false),
        new DialogConfig(NativeScenario.hero, "nature_mis_9_in_2_atara", 4.5f, (Texture2D) null, "start", false)
      }));
    yield return (object) new WaitForSeconds(0.5f);
    The.ui.SetCinematicMode(false);

    The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
  }

  private IEnumerator LoseCondition()
  {
    // When the default lose condition completes, input is locked and Lose follows 3 s later.
    yield return (object) this.StartCoroutine(this.DefaultLoseCondition());
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(3f);
    this.Lose();
  }

  /// <summary>
  /// PreWin, resource collection and moving every monster right all happen before the closing
  /// lines. Win is called 2 s after the last line.
  /// </summary>
  private IEnumerator WinCondition()
  {
    yield return this.DefaultWinCondition();
    this.PreWin();
    The.ui.SetCinematicMode(true);
    GameLogic.CollectAllResources();
    this.MoveAllMonstersToRight();
    yield return (object) new WaitForSeconds(1.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[2]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_9_ou_1_atara", 4f, (Texture2D) null, "end", false),
        new DialogConfig(NativeScenario.hero, "nature_mis_9_ou_2_atara", 2.5f, (Texture2D) null, "end", false)
      }));
    yield return (object) new WaitForSeconds(2f);
    this.Win();
  }

  /// <summary>
  /// Places ten ComputerAlly units at once: two Hammers on each of the first three points, one
  /// RevoGirl on each of points 3 to 5, and a SawMachine sharing SpawnPoint3. The yield break only
  /// makes this a coroutine, and it finishes within StartCoroutine.
  /// </summary>
  private IEnumerator Creep1()
  {
    this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint);
    this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint);
    this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint1);
    this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint1);
    this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint2);
    this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint2);
    this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint3);
    this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint4);
    this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint5);
    this.Spawn(MonsterKind.SawMachine, Player.ComputerAlly, this.SpawnPoint3);
    yield break;
  }
}
