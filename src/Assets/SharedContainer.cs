/*
 * Queues sound clips with priorities and plays at most one at a time, and holds game-wide shared
 * references in a static class. Callers add clips to SoundQueue. Each frame, once the last started
 * source has stopped, entries older than three seconds are dropped and the highest-priority entry
 * with a live player is played. The static class is filled by Set at game start and cleared by
 * OnGameEnd, while CreatePlayers fills Players separately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class QueueElement
{
  public AudioSource player;
  public AudioClip clip;
  public int priority;
  public float expire;
}

internal class SoundQueue : MonoBehaviour
{
  private const float Timeout = 3.0f;
  private AudioSource lastAudioSource;

  private List<QueueElement> queue = new List<QueueElement> ();

  public void Add (SoundPool pool, AudioSource player, int priority)
  {
    Add (pool.GetRandomSound (), player, priority);
  }

  public void Add (AudioClip clip, AudioSource player, int priority)
  {
    // A null player falls back to the shared game audio source, so The.Set must have run first.
    if (player == null) {
      player = The.gameLogic.audio;
    }
    // An entry added at time 10.0 is dropped if it is still waiting after 13.0.
    queue.Add (new QueueElement () {
      player = player,
      priority = priority,
      clip = clip,
      expire = Timeout + Time.time
    });
  }

  private void Update ()
  {

    // Nothing new starts while the last started source is playing, so queued clips wait or expire.
    if (lastAudioSource == null || !lastAudioSource.isPlaying) {
      queue.RemoveAll (x => {
        return x.expire < Time.time;
      });

      // Ascending order puts the highest priority at the end, where the loop takes entries from.
      queue.Sort ((x, y) => {
        return x.priority - y.priority;
      });

      while (queue.Count > 0) {

        QueueElement lel = queue [queue.Count - 1];
        queue.RemoveAt (queue.Count - 1);
        // Entries whose player was destroyed are discarded, and the loop tries the next one.
        if (lel.player != null) {
          lastAudioSource = lel.player;
          lastAudioSource.clip = lel.clip;
          lastAudioSource.Play ();
          break;
        }
      }
    }
  }
}

public static class The
{
  public static GameLogic gameLogic { get; private set; }

  public static NetworkLogic networkLogic { get; private set; }

  public static Graph Graph { get; private set; }

  public static PlayerGraph AllGraph { get; private set; }

  public static Players Players { get; private set; }

  public static UnitContainer Cells { get; private set; }

  public static UnitContainer DeadCells { get; private set; }

  public static UI ui { get; private set; }

  public static Camera camera { get; private set; }

  public static bool IsMultiPlayer { get { return Session.GameType == GameType.Network || Session.GameType == GameType.AfterNetwork; } }

  public static bool IsSingleplayer { get { return Session.GameType == GameType.Campaign || Session.GameType == GameType.Skirmish; } }

  public static IntegrationService UserInfoService { get { return Session.IntegrationServiceExists() ? Session.IntegrationService : null; } }

  public static void Set(GameLogic gl, NetworkLogic nl, List<PrefabConfig> pc, Graph g, PlayerGraph ag, UI ui1)
  {
    The.gameLogic = gl;
    The.networkLogic = nl;
    PrefabLibrary.Add (pc);
    The.Graph = g;
    The.AllGraph = ag;
    The.Cells = new UnitContainer ();
    The.DeadCells = new UnitContainer ();
    The.ui = ui1;
    The.camera = Camera.main;
  }

  /// <summary>
  /// Statistics are flushed before the shared references are cleared, and Players is rebuilt only
  /// by CreatePlayers, not by Set.
  /// </summary>
  public static void OnGameEnd() {
    StatisticCollector.Flush ();
    gameLogic = null;
    networkLogic = null;
    Graph = null;
    Cells = null;
    DeadCells = null;
    Players = null;
    AllGraph = null;
    ui = null;
  }

  public static void CreatePlayers ()
  {
    Players = new Players ();
    Players.DetectGameType();
  }
}
