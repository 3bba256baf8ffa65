/*
 * Runs a mission as coroutines that StartScenario launches together: a scripted opening, a lose
 * watcher and a win watcher. The opening spawns an enlarged wall plant and a boss that fights in
 * place. It walks the hero right in cinematic mode, then sets a goal to destroy the wall. If the
 * boss is still alive when the wall dies, it turns neutral, moves right in stages and is destroyed
 * at LastPoint. The EntKiller field is shared: WinCondition overwrites it with a new boss that
 * must die before Win is called.
 */
using System.Collections;
using UnityEngine;

internal class Nature08Scenario : NativeScenario
{
  public Node HeroSpawn;
  public Node SpawnPoint;
  public Node SpawnPoint1;
  public Node SpawnPoint2;
  public Node MeetingPoint;
  public Node MeetingPoint1;
  public Node MeetingPoint2;
  public Node PointOne;
  public Node PointTwo;
  public Node PointThree;
  public Node LastPoint;
  public UnityEngine.AudioClip helloSound;
  public Monster EntKiller;
  /// <summary>
  /// The hero is spawned before the coroutines start because MainScenario reads hero.transform on
  /// its first step.
  /// </summary>
  protected override void StartScenario()
  {
    this.SpawnHero(Player.Human, this.HeroSpawn);
    this.StartCoroutine(this.MainScenario());
    this.StartCoroutine(this.LoseCondition());
    this.StartCoroutine(this.WinCondition());
  }

  private IEnumerator MainScenario()
  {
    Monster Wall= this.Spawn(MonsterKind.WallPlant, Player.AgainstAll, this.SpawnPoint, false);
    // The wall is scaled by 1.5 and given 1000 max HP. Its death is what moves the script on to
    // the boss sequence.
    Wall.SetScale(1.5f);
    Wall.attackable.SetMaxHpCinematic(1000f);
    // The boss is hostile to everyone and has AllowMove off, so its simple AI attacks without
    // walking until the script moves it.
    EntKiller = this.Spawn(MonsterKind.EntBoss, Player.AgainstAll, this.SpawnPoint1, true, new int?(), true);
    EntKiller.SetSimpleAi();
    EntKiller.ai.AllowMove = false;
    EntKiller.ai.Enable();
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(1f);
    // Each frame pushes the local hero right until it is within 6 units of SpawnPoint. The loop
    // has no timeout and ends only when that distance is reached.
    while(Vector3.Distance(SpawnPoint.transform.position, hero.transform.position) > 6.0f)
    {
      The.Players.Local.MoveHero(GraphDirection.Right);
      yield return null;
    }

    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[2]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_8_in_1_atara", 2.5f, (Texture2D) null, "start", false),
        new DialogConfig(NativeScenario.hero, "nature_mis_8_in_2_atara", 3.5f, (Texture2D) null, "start", false)
      }));
    yield return (object) new WaitForSeconds(0.5f);
    // After the first dialogs, the hero is pushed on until it is within 4 units, which places it
    // for the third line.
    while(Vector3.Distance(SpawnPoint.transform.position, hero.transform.position) > 4.0f)
    {
      The.Players.Local.MoveHero(GraphDirection.Right);
      yield return null;
    }

    yield return (object) new WaitForSeconds(0.5f);
    yield return (object) this.StartCoroutine(this.ShowDialogsList(0.5f, new DialogConfig[1]
      {
        new DialogConfig(NativeScenario.hero, "nature_mis_8_in_3_atara", 4f, (Texture2D) null, "start", false)
      }));
    yield return (object) new WaitForSeconds(0.5f);
    // Player control returns here. Everything before this point plays with cinematic mode on.
    The.ui.SetCinematicMode(false);

    The.ui.SetGoal("nature_mis_8_goa_1", new object[0]);
    // initialGoal starts only after the wall has died, so its goal cannot replace the wall goal
    // early.
    yield return (object) this.StartCoroutine(this.WaitForDeath(Wall));
    this.StartCoroutine(this.initialGoal());
    // If the player already killed the boss during the wall fight, the whole escape sequence is
    // skipped.
    if(EntKiller.IsAlive())
    {
      EntKiller.SetPlayer(The.Players.GetPlayer(Player.Neutral));
      yield return (object) new WaitForSeconds(1.5f);
      this.ShowDialog(new DialogConfig(EntKiller, "nature_mis_8_ig_1_ent", 4f, (Texture2D) null, (string) null, false), false);
      yield return (object) new WaitForSeconds(2.5f);
      EntKiller.StartMove(GraphDirection.Right);
      The.ui.SetGoal("nature_mis_8_goa_2", new object[0]);
      // Each leg follows the same steps. The boss walks right until it is within 2 units of the
      // point, then stops. Its stationary AI is re-enabled and it faces the hero. The script then
      // waits on WaitForHeroAppearsWith for the EntBoss kind at 5, and disables the AI again
      // before the next leg.
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(EntKiller, this.PointOne, 2f));
      EntKiller.StopMove();
      EntKiller.SetSimpleAi();
      EntKiller.ai.AllowMove = false;
      EntKiller.ai.Enable();
      EntKiller.StartLookAtTarget(NativeScenario.hero.attackable);
      yield return (object) this.StartCoroutine(this.WaitForHeroAppearsWith(MonsterKind.EntBoss, 5f));
      EntKiller.ai.Disable();
      EntKiller.StartMove(GraphDirection.Right);
      this.ShowDialog(new DialogConfig(EntKiller, "nature_mis_8_ig_2_ent", 2.5f, (Texture2D) null, (string) null, false), false);
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(EntKiller, this.PointTwo, 2f));
      EntKiller.StopMove();
      EntKiller.SetSimpleAi();
      EntKiller.ai.AllowMove = false;
      EntKiller.ai.Enable();
      EntKiller.StartLookAtTarget(NativeScenario.hero.attackable);
      yield return (object) this.StartCoroutine(this.WaitForHeroAppearsWith(MonsterKind.EntBoss, 5f));
      EntKiller.ai.Disable();
      EntKiller.StartMove(GraphDirection.Right);
      this.ShowDialog(new DialogConfig(EntKiller, "nature_mis_8_ig_3_ent", 3f, (Texture2D) null, (string) null, false), false);
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(EntKiller, this.PointThree, 2f));
      EntKiller.StopMove();
      EntKiller.SetSimpleAi();
      EntKiller.ai.AllowMove = false;
      EntKiller.ai.Enable();
      EntKiller.StartLookAtTarget(NativeScenario.hero.attackable);
      yield return (object) this.StartCoroutine(this.WaitForHeroAppearsWith(MonsterKind.EntBoss, 5f));
      EntKiller.ai.Disable();
      EntKiller.StartMove(GraphDirection.Right);
      this.ShowDialog(new DialogConfig(EntKiller, "nature_mis_8_ig_4_ent", 3f, (Texture2D) null, (string) null, false), false);
      yield return (object) this.StartCoroutine(this.WaitForUnitAppearsAt(EntKiller, this.LastPoint, 2f));
      // The death animation flag is set first. The AI and movement are cut 0.2 s later, and the
      // object is destroyed after a further 2 s so the animation can play.
      EntKiller.animator.Death = true;
      yield return (object) new WaitForSeconds(0.2f);
      EntKiller.ai.Disable();
      EntKiller.StopMove();
      yield return (object) new WaitForSeconds(2f);
      EntKiller.Destroy();
    }
  }

  /// <summary>
  /// Replaces the goal once the EntKiller held at start time has died.
  /// </summary>
  private IEnumerator initialGoal()
  {
    yield return (object) this.StartCoroutine(this.WaitForDeath(this.EntKiller));
    The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
  }

  /// <summary>
  /// After the default lose check fires, the screen locks for 3 s before Lose.
  /// </summary>
  private IEnumerator LoseCondition()
  {
    yield return (object) this.StartCoroutine(this.DefaultLoseCondition());
    The.ui.SetCinematicMode(true);
    yield return (object) new WaitForSeconds(3f);
    this.Lose();
  }

  /// <summary>
  /// Winning has two stages. The default win condition only unlocks a final fight in which Human
  /// spawning is allowed, a new boss is spawned into EntKiller and the hero's invulnerability is
  /// cleared. Win comes 3 s after that boss dies.
  /// </summary>
  private IEnumerator WinCondition()
  {
    yield return this.DefaultWinCondition();
    this.PreWin();
    The.gameLogic.AllowSpawn(Player.Human);
    The.ui.SetGoal("nature_mis_8_goa_3", new object[0]);
    this.EntKiller = this.Spawn(MonsterKind.EntBoss, Player.AgainstAll, null, false, new int?(), false);
    this.ShowDialog(new DialogConfig(this.EntKiller, "nature_mis_8_ou_1_ent", 3f, (Texture2D) null, (string) null, false), false);
    NativeScenario.hero.attackable.ClearInvul();
    yield return (object) this.StartCoroutine(this.WaitForDeath(this.EntKiller));
    The.ui.SetCinematicMode(true);
    GameLogic.CollectAllResources();
    this.MoveAllMonstersToRight();
    yield return (object) new WaitForSeconds(3f);
    this.Win();
  }
}
