/*
 * Runs a mission as parallel coroutines. A small steam tank patrols, and a squad is chained behind
 * it. A hidden, near-unkillable allied tree stands until one of three triggers removes it. A
 * Hammer at SpawnPoint4 stays idle until the hero comes close or hurts it, and speaks when the
 * hero approaches. The lose and win paths end the level in cinematic mode.
 */
using System.Collections;
using UnityEngine;

internal class Nature11Scenario : NativeScenario
{
  public Node HeroSpawn;
  public Node SpawnPoint;
  public Node SpawnPoint1;
  public Node SpawnPoint2;
  public Node SpawnPoint3;
  public Node SpawnPoint4;
  public Node MeetingPoint;
  public Node MeetingPoint1;
  public Node MeetingPoint2;
  public AudioClip helloSound;
  private Monster Cr1;
  private Monster Tree;
  private Monster Ham;
  protected override void StartScenario()
  {
    this.SpawnHero(Player.Human, this.HeroSpawn);
    // Creep1 must be started before Creep2. Unity runs a coroutine up to its first yield inside
    // StartCoroutine, so Cr1 is assigned before Creep2 reads Cr1.graphTraveler.
    this.StartCoroutine(this.MainScenario());
    this.StartCoroutine(this.Creep1());
    this.StartCoroutine(this.Creep2());
    this.StartCoroutine(this.LoseCondition());
    this.StartCoroutine(this.WinCondition());
  }

  private IEnumerator MainScenario()
  {
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(1.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[2]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_11_in_1_atara", 4f, (Texture2D) null, "start", false),
        new DialogConfig(NativeScenario.hero, "nature_mis_11_in_2_atara", 4f, (Texture2D) null, "start", false)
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
        new DialogConfig(NativeScenario.hero, "nature_mis_11_ou_1_atara", 4f, (Texture2D) null, "end", false)
      }));
    yield return (object) new WaitForSeconds(2f);
    this.Win();
  }

  private IEnumerator Creep1()
  {
    this.Cr1 = this.Spawn(MonsterKind.SteamTankSmall, Player.ComputerAlly);
    Patrol(Cr1, new Node[2] {
        MeetingPoint,
        MeetingPoint1
      });
    yield break;
  }

  /// <summary>
  /// Builds a chain: SL follows the patrolling tank at distance 2, and five units follow SL at
  /// distances 1.5 to 4.5.
  /// </summary>
  private IEnumerator Creep2()
  {
    Monster SL = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, null, false);
    Monster SM1 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
    Monster SM2 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
    Monster SM3 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
    Monster SM4 = this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, null, false);
    Monster SM5 = this.Spawn(MonsterKind.SawMachine, Player.ComputerAlly, null, false);
    SL.Follow(this.Cr1.graphTraveler, 2f);
    SM1.Follow(SL.graphTraveler, 1.5f);
    SM2.Follow(SL.graphTraveler, 2.5f);
    SM3.Follow(SL.graphTraveler, 3.5f);
    SM4.Follow(SL.graphTraveler, 4.5f);
    SM5.Follow(SL.graphTraveler, 3f);
    // The tree is on HumanAlly with 100000 max HP, its bar hidden and its AI off. It is destroyed
    // by whichever comes first: 50 s passing, Ham dropping below 99% HP, or the hero coming within
    // 6 units of Ham. Each path checks IsAlive so that Destroy runs only once.
    this.Tree = this.Spawn(MonsterKind.Ent, Player.HumanAlly, this.SpawnPoint);
    Tree.attackable.SetMaxHpCinematic(100000f);
    Tree.attackable.HideForced();
    Tree.ai.Disable();
    this.StartCoroutine(this.TreeLife());
    this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint1, false);
    this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint2, false);
    this.Spawn(MonsterKind.RevoGirl, Player.ComputerAlly, this.SpawnPoint3, false);
    // Ham's AI is turned off so it waits. It is turned back on either by the proximity wait below
    // or by HamHP after the first damage.
    this.Ham = this.Spawn(MonsterKind.Hammer, Player.ComputerAlly, this.SpawnPoint4, false);
    Ham.ai.Disable();
    this.StartCoroutine(this.HamHP());
    this.StartCoroutine(this.HamTalk());
    yield return (object) this.StartCoroutine(this.WaitForHeroAppearsAt(Ham, 6f));
    Ham.ai.Enable();
    if(this.Tree.IsAlive())
      this.Tree.Destroy();
  }

  /// <summary>
  /// Time limit for the tree: it is removed after 50 s even if Ham has not been triggered.
  /// </summary>
  private IEnumerator TreeLife()
  {
    yield return (object) new WaitForSeconds(50f);
    if(this.Tree.IsAlive())
      this.Tree.Destroy();
  }

  /// <summary>
  /// A threshold of 0.99 means almost any damage wakes Ham, even when the hero has not come within
  /// 6 units.
  /// </summary>
  private IEnumerator HamHP()
  {
    yield return (object) this.StartCoroutine(this.WaitForUnitHpLessPercent(this.Ham.attackable, 0.99f));
    this.Ham.ai.Enable();
    if(this.Tree.IsAlive())
      this.Tree.Destroy();
  }

  /// <summary>
  /// This trigger has a wider 15-unit range than the 6-unit wake-up, so the Hammer speaks before it
  /// starts fighting.
  /// </summary>
  private IEnumerator HamTalk()
  {
    yield return (object) this.StartCoroutine(this.WaitForHeroAppearsAt(Ham, 15f));
    yield return (object) this.ShowDialog(new DialogConfig(Ham, "nature_mis_11_ig_1_hamm", 2.5f, (Texture2D) null, (string) null, false), false);
  }
}
