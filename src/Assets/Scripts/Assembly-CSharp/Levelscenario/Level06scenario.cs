/*
 * Runs level six's scripted scenario: it spawns the hero, then launches parallel coroutines for
 * the opening dialog, a scripted Atara creature, waves of small scorpions, the lose and win
 * endings, and night lighting. StartScenario starts every coroutine without waiting, so they all
 * advance together frame by frame. MotherScenario is the gate for the scorpions: four waves start
 * once the hero reaches MeetingPoint, and four more once the hero reaches MeetingPoint1. Each wave
 * releases four scorpions one after another from a single node, and each scorpion stays
 * invulnerable until it reaches that wave's checkpoint. The node fields are public and are only
 * read here.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Builds on Tutorial's helpers (Spawn, SpawnHero, the WaitFor… coroutines, dialog display,
/// DefaultWinCondition and DefaultLoseCondition) and drives them from coroutines.
/// </summary>
internal class Level06scenario : Tutorial
{
    /// <summary>
    /// The hero is spawned before any coroutine starts. None of the StartCoroutine calls is
    /// yielded, so this method returns at once and the five scripts run concurrently.
    /// </summary>
    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(MotherScenario());
        StartCoroutine(LoseCondition1());
        StartCoroutine(WinCondition());
        // SetNight gets the number 5 and a colour whose components all lie inside Unity's 0–1
        // Color range.
        StartCoroutine(SetNight((float)5, new Color((float)0.25882354, (float)0.2784314, (float)0.3882353)));
    }

    /// <summary>
    /// The intro is played in cinematic mode, the goal text is shown, and after seven more seconds
    /// the tier-upgrade tutorial starts. The HeroHP coroutine starts too, but only if healing has
    /// not already been used. Both later coroutines are started without yield, so this script
    /// finishes as soon as they are launched.
    /// </summary>
    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        // (float)5 / (float)10 evaluates to 0.5, so this pauses half a second. The same expression
        // recurs through the file.
        yield return new WaitForSeconds((float)5 / (float)10);
        // Yielding on the nested coroutine holds cinematic mode until both dialog entries have
        // finished. The entries carry the values 2.5 (5/2) and 3.5 (7/2).
        yield return StartCoroutine(ShowDialogsList((float)5 / (float)10, new DialogConfig[] { new DialogConfig(NativeScenario.hero, "hum_mis_06_in_01_vince", (float)5 / (float)2, null, "start", false),
                                                   new DialogConfig(NativeScenario.hero, "hum_mis_06_in_02_vince", (float)7 / (float)2, null, "start", false) }));
        The.ui.SetCinematicMode(false, false);
        yield return new WaitForSeconds((float)5 / (float)10);
        The.ui.SetGoal("tut_step_07R_goa_02");
        yield return new WaitForSeconds((float)7);
        // The goal key passed here is the same one set on the goal line above.
        StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_02_ig_03_vince", "tut_step_07R_goa_02"));
        if (!Healing.wereUsed)
        {
            StartCoroutine(HeroHP(true, true));
        }
    }

    /// <summary>
    /// Spawns the invulnerable Atara at SpawnPoint and waits for the hero at MeetingPoint. It then
    /// freezes the Atara facing the hero and releases waves 1–4. After ten seconds it walks the
    /// Atara to WaitPoint and destroys it there. Only after that does it wait for the hero at
    /// MeetingPoint1 and release waves 5–8. SetInvul is never cleared, so the Atara leaves only
    /// through Destroy.
    /// </summary>
    private IEnumerator MotherScenario()
    {
        Monster Mother = Spawn(MonsterKind.Atara, Player.Computer, SpawnPoint, true, null, true);
        Mother.attackable.SetInvul();
        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint, (float)1));
        // With AI disabled, the Atara moves only by the scripted calls below for the rest of its
        // life.
        Mother.ai.Disable();
        Mother.StopMove();
        Mother.StartLookAtTarget(NativeScenario.hero.attackable);

        // The four waves start together and are not yielded, so the ten-second wait below overlaps
        // them rather than following them.
        StartCoroutine(AntWave());
        StartCoroutine(AntWave2());
        StartCoroutine(AntWave3());
        StartCoroutine(AntWave4());

        yield return new WaitForSeconds((float)10);
        Mother.StopLookAt();
        Mother.SetTargetNode(WaitPoint);
        // The coroutine suspends until the Atara reaches WaitPoint. If it never arrives, Destroy
        // is not reached and waves 5–8 are never started.
        yield return StartCoroutine(WaitForUnitAppearsAt(Mother, WaitPoint, (float)1));
        Mother.Destroy();

        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint1, (float)1));
        StartCoroutine(AntWave5());
        StartCoroutine(AntWave6());
        StartCoroutine(AntWave7());
        StartCoroutine(AntWave8());
    }

    /// <summary>
    /// DefaultLoseCondition is yielded as a nested coroutine, so the cinematic switch and Lose run
    /// only after it completes. Lose follows a fixed three-second pause.
    /// </summary>
    private IEnumerator LoseCondition1()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds((float)3);
        Lose();
    }

    /// <summary>
    /// Once DefaultWinCondition yields back, the method may grant a reward and then runs the
    /// ending. It calls PreWin, locks the UI in cinematic mode, collects resources, clears the
    /// goal, sends monsters right, plays the outro line (value 9/2 = 4.5) between short pauses, and
    /// finally calls Win.
    /// </summary>
    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        // Both conditions must hold: the current level is not yet recorded as completed for the
        // session player at this moment, and the partner configuration does not disable real-money
        // purchases. Otherwise no artifact is created.
        if (!Session.sessionPlayer.IsLevelCompleted(Session.CurrentLevel.Name) && !PartnerSetup.CurrentPartnerConfig.RealMoneyPurchaseDisabled)
        {
            // The expiry is local DateTime.Now plus one day. For example, a win at 18:00 gives an
            // UltimateRuby, count 1, expiring at 18:00 the next day.
            Artifact artifact = Session.sessionPlayer.CreateArtifact(ArtifactKind.UltimateRuby, 1, DateTime.Now + TimeSpan.FromDays((double)1));
            Session.sessionPlayer.CollectArtifact(artifact);
        }
        PreWin();
        The.ui.SetCinematicMode(true, false);
        GameLogic.CollectAllResources();
        The.ui.ClearGoal();
        // Monster movement and resource collection happen while cinematic mode is on and before
        // the two-second pause, so the outro dialog starts after they have begun.
        MoveAllMonstersToRight();
        yield return new WaitForSeconds((float)2);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "hum_mis_06_ou_01_vince", (float)9 / (float)2, null, null, false), false);
        yield return new WaitForSeconds((float)1 / (float)2);
        Win();
    }

    /// <summary>
    /// Wave 1 spawns from SpawnPoint1 and checkpoints at Antpoint. The four scorpions, in order,
    /// get scale/max HP 0.55/50, 0.6/65, 0.7/100 and 0.65/85, for 300 HP per wave. Each heads for
    /// HeroSpawn and is invulnerable until it reaches the checkpoint, and only then is the next one
    /// spawned. A scorpion that never arrives stays invulnerable and stops the rest of its wave.
    /// </summary>
    private IEnumerator AntWave()
    {
        // The fourth Spawn argument is false here but true for the Atara.
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint1, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        // The yield is what spaces the spawns: the next scorpion appears only when this one
        // reaches Antpoint.
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint1, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint1, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint1, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same four-scorpion sequence and stats as AntWave, spawned from SpawnPoint2 with Antpoint1 as
    /// the checkpoint.
    /// </summary>
    private IEnumerator AntWave2()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint2, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint1, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint2, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint1, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint2, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint1, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint2, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint1, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same sequence as AntWave, spawned from SpawnPoint3 with Antpoint2 as the checkpoint.
    /// </summary>
    private IEnumerator AntWave3()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint3, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint2, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint3, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint2, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint3, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint2, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint3, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint2, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same sequence as AntWave, spawned from SpawnPoint4 with Antpoint3 as the checkpoint. It is
    /// the last of the four waves MotherScenario starts at MeetingPoint.
    /// </summary>
    private IEnumerator AntWave4()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint4, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, Antpoint3, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint4, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, Antpoint3, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint4, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, Antpoint3, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, SpawnPoint4, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, Antpoint3, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same sequence as AntWave, spawned from AntSpawn with AntWait as the checkpoint. It belongs
    /// to the second group, which starts only after the Atara is destroyed and the hero reaches
    /// MeetingPoint1.
    /// </summary>
    private IEnumerator AntWave5()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, AntWait, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, AntWait, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, AntWait, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, AntWait, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same sequence as AntWave, spawned from AntSpawn1 with AntWait1 as the checkpoint.
    /// </summary>
    private IEnumerator AntWave6()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn1, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, AntWait1, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn1, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, AntWait1, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn1, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, AntWait1, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn1, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, AntWait1, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same sequence as AntWave, spawned from AntSpawn2 with AntWait2 as the checkpoint.
    /// </summary>
    private IEnumerator AntWave7()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn2, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, AntWait2, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn2, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, AntWait2, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn2, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, AntWait2, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn2, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, AntWait2, (float)1));
        Ant3.attackable.ClearInvul();
    }

    /// <summary>
    /// Same sequence as AntWave, spawned from AntSpawn3 with AntWait3 as the checkpoint. Like the
    /// others, its invulnerability is lifted one scorpion at a time as each reaches the checkpoint.
    /// </summary>
    private IEnumerator AntWave8()
    {
        Monster Ant = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn3, false, null, true);
        Ant.SetScale((float)0.55);
        Ant.attackable.SetInvul();
        Ant.attackable.SetMaxHpCinematic((float)50);
        Ant.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant, AntWait3, (float)1));
        Ant.attackable.ClearInvul();
        Monster Ant1 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn3, false, null, true);
        Ant1.SetScale((float)0.6);
        Ant1.attackable.SetInvul();
        Ant1.attackable.SetMaxHpCinematic((float)65);
        Ant1.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant1, AntWait3, (float)1));
        Ant1.attackable.ClearInvul();
        Monster Ant2 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn3, false, null, true);
        Ant2.SetScale((float)0.7);
        Ant2.attackable.SetInvul();
        Ant2.attackable.SetMaxHpCinematic((float)100);
        Ant2.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant2, AntWait3, (float)1));
        Ant2.attackable.ClearInvul();
        Monster Ant3 = Spawn(MonsterKind.ScorpionSmall, Player.Computer, AntSpawn3, false, null, true);
        Ant3.SetScale((float)0.65);
        Ant3.attackable.SetInvul();
        Ant3.attackable.SetMaxHpCinematic((float)85);
        Ant3.SetTargetNode(HeroSpawn);
        yield return StartCoroutine(WaitForUnitAppearsAt(Ant3, AntWait3, (float)1));
        Ant3.attackable.ClearInvul();
    }

    // Fields
    public Node AntSpawn;

    /// <summary>
    /// AntSpawn through AntSpawn3 are the spawn nodes for waves 5, 6, 7 and 8 in that order.
    /// </summary>
    public Node AntSpawn1;

    public Node AntSpawn2;

    public Node AntSpawn3;

    /// <summary>
    /// AntWait through AntWait3 are the checkpoints that end invulnerability for waves 5–8.
    /// </summary>
    public Node AntWait;

    public Node AntWait1;

    public Node AntWait2;

    public Node AntWait3;

    /// <summary>
    /// Antpoint through Antpoint3 are the checkpoints that end invulnerability for waves 1–4.
    /// </summary>
    public Node Antpoint;

    public Node Antpoint1;

    public Node Antpoint2;

    public Node Antpoint3;

    /// <summary>
    /// HeroSpawn is both where the hero appears and the target node every scorpion is sent toward.
    /// </summary>
    public Node HeroSpawn;

    public Node LastPoint;

    /// <summary>
    /// Reaching MeetingPoint stops the Atara and releases waves 1–4.
    /// </summary>
    public Node MeetingPoint;

    /// <summary>
    /// Reaching MeetingPoint1 releases waves 5–8, but only after the Atara has been destroyed.
    /// </summary>
    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public Node MeetingPoint3;

    public Slot NatureMain;

    /// <summary>
    /// SpawnPoint is where the Atara appears. SpawnPoint1 through SpawnPoint4 feed waves 1–4.
    /// </summary>
    public Node SpawnPoint;

    public Node SpawnPoint1;

    public Node SpawnPoint2;

    public Node SpawnPoint3;

    public Node SpawnPoint4;

    public AudioClip helloSound;

    public Node TrapPoint;

    public Node TrapPoint2;

    /// <summary>
    /// The Atara walks to WaitPoint and is destroyed on arrival.
    /// </summary>
    public Node WaitPoint;

    public Node WaitPoint1;

    public Node WaitPoint2;
}
