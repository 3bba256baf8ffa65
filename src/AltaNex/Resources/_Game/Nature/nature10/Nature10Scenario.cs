/*
 * Runs a mission as parallel coroutines: opening dialogs in cinematic mode, two steam copters
 * patrolling between MeetingPoint and MeetingPoint1, and a ground squad. The squad is a Hammer
 * leader with five units trailing it at set distances, plus a SawMachine on its own. The win path
 * collects resources, moves all monsters right, plays one closing line and calls Win.
 */
using System.Collections;
using UnityEngine;

internal class Nature10Scenario : NativeScenario
{
  public Node HeroSpawn;
  public Node SpawnPoint;
  public Node SpawnPoint1;
  public Node SpawnPoint2;
  public Node MeetingPoint;
  public Node MeetingPoint1;
  public Node MeetingPoint2;
  public AudioClip helloSound;
  private Monster patrolingCopter1;
  private Monster patrolingCopter2;
  protected override void StartScenario()
  {
    this.SpawnHero(Player.Human, this.HeroSpawn);
    this.StartCoroutine(this.MainScenario());
    this.StartCoroutine(this.Creep2Start());
    this.StartCoroutine(this.Creep3());
    this.StartCoroutine(this.LoseCondition());
    this.StartCoroutine(this.WinCondition());
    // The first copter is spawned here in StartScenario, after the coroutines have started. It
    // patrols the same two nodes as the copter from Creep2Start.
    this.patrolingCopter1 = this.Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true, new int?(), true);
    Patrol(patrolingCopter1, new Node[2]
      {
        MeetingPoint,
        MeetingPoint1
      });
  }

  private IEnumerator MainScenario()
  {
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(1.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[2]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_10_in_1_atara", 3.5f, (Texture2D) null, "start", false),
        new DialogConfig(NativeScenario.hero, "nature_mis_10_in_2_atara", 4.5f, (Texture2D) null, "start", false)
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
  /// After the default win condition, play freezes into cinematic mode with resources collected.
  /// Win comes 2 s after the single closing line.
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
        new DialogConfig(NativeScenario.hero, "nature_mis_10_ou_1_atara", 4f, (Texture2D) null, "end", false)
      }));
    yield return (object) new WaitForSeconds(2f);
    this.Win();
  }

  /// <summary>
  /// The 5 s delay staggers the second copter so the two copters on the shared route do not
  /// overlap.
  /// </summary>
  private IEnumerator Creep2Start()
  {
    yield return (object) new WaitForSeconds(5f);
    this.patrolingCopter2 = this.Spawn(MonsterKind.SteamoCopter, Player.ComputerAlly, null, true, new int?(), true);
    Patrol(patrolingCopter2, new Node[2]
      {
        MeetingPoint,
        MeetingPoint1
      });
  }

  /// <summary>
  /// SL leads the squad, and the five units spawned at SpawnPoint1 follow its graphTraveler. At
  /// distances 1, 2, 3, 4 and 2.5, SM5 sits between SM2 and SM3. The SawMachine at SpawnPoint2 does
  /// not follow anyone.
  /// </summary>
  private IEnumerator Creep3()
  {
    Monster SL = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint);
    Monster SM1 = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM2 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM3 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM4 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    Monster SM5 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    this.Spawn(MonsterKind.SawMachine, Player.ComputerAlly, this.SpawnPoint2);
    SM1.Follow(SL.graphTraveler, 1f);
    SM2.Follow(SL.graphTraveler, 2f);
    SM3.Follow(SL.graphTraveler, 3f);
    SM4.Follow(SL.graphTraveler, 4f);
    SM5.Follow(SL.graphTraveler, 2.5f);
    yield break;
  }
}
