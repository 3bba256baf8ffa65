/*
 * Runs a level in which the human hero travels with a companion of kind Atara. The companion is
 * spawned neutral and then handed to the HumanAlly player. StartScenario spawns the hero first,
 * because every coroutine it starts reads hero, and then runs the main script, the lose check and
 * the win check side by side. MainScenario plays the intro and launches the healing, self-heal,
 * vanish-and-return, creep and enemy-dialog coroutines, which share the Atara1 field. The win flag
 * set by WinCondition is what stops AtaraGone from bringing the companion back.
 */
using System.Collections;
using UnityEngine;

internal class Level21scenario : NativeScenario
{
    public Node HeroSpawn;

    public Node Main;

    public Node lastSpot;

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public Node MonsterSpawn;

    public Node MonsterSpawn1;

    public Node MonsterSpawn2;

    public Node MonsterSpawn3;

    public Node MonsterSpawn4;

    public AudioClip Lightning;

    /// <summary>
    /// Set only by WinCondition. AtaraGone checks it at loop entry and again after its 15 second
    /// wait, so a win during that wait prevents a respawn.
    /// </summary>
    public bool win;

    /// <summary>
    /// Replaced by AtaraGone on every respawn. AtaraHP and AtaraGone read the field anew on each
    /// step, so they act on the newest instance.
    /// </summary>
    private Monster Atara1;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);
        // The companion is spawned neutral, configured, and then moved to the HumanAlly player.
        // Its own AI is off, so its movement comes from following the hero at distance 3.
        Atara1 = Spawn(MonsterKind.Atara, Player.Neutral, MeetingPoint2);
        Atara1.attackable.SetMaxHpCinematic(2500f);
        Atara1.attackable.AutoHealSpeed = 50f;
        Atara1.graphTraveler.SetSpeed(3.5f);
        Atara1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
        Atara1.ai.Disable();
        Atara1.Follow(hero.graphTraveler, 3f);
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[2]
        {
            new DialogConfig(Atara1, "hum_mis_21_in_02_atara", 3.5f, null, "start"),
            new DialogConfig(hero, "hum_mis_21_in_01_vince", 3.5f, null, "start")
        }));
        yield return new WaitForSeconds(1f);
        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("hum_mis_21_ig_01_goa");
        // These coroutines run in parallel and outlive this method. The method itself continues
        // only to react to the hero's first damage.
        StartCoroutine(Creep1());
        StartCoroutine(HealHeroWithMonster(Atara1));
        StartCoroutine(AtaraHP());
        StartCoroutine(AtaraGone());
        StartCoroutine(Garoff());
        // Continues once the hero's HP falls below 95% of its maximum, for example from 100 of 100
        // to 94. It then plays the second exchange and swaps the goal.
        yield return StartCoroutine(WaitForUnitHpLessPercent(hero.attackable, 0.95f));
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[2]
        {
            new DialogConfig(Atara1, "hum_mis_21_ig_01_atara", 3.5f, null, null),
            new DialogConfig(hero, "hum_mis_21_ig_02_vince", 3.5f, null, null)
        }));
        yield return new WaitForSeconds(1f);
        The.ui.SetGoal("tut_step_07R_goa_02");
    }

    private IEnumerator AtaraHP()
    {
        while (true)
        {
            // Each round opens with a 2 second wait, so a freshly respawned companion is not
            // tested immediately.
            yield return new WaitForSeconds(2f);
            if (Atara1.IsAlive())
            {
                // Self-heal fires only when HP is under half and energy is over half. The
                // companion stays invulnerable from the cast until HP climbs back above half.
                yield return StartCoroutine(WaitForUnitHpLessPercent(Atara1.attackable, 0.5f));
                yield return StartCoroutine(WaitForUnitEnergyMorePercent(Atara1.attackable, 0.5f));
                Spell spellHealSelf = Atara1.SpellContainer.Get(SpellKind.Healing);
                spellHealSelf.Cast(Atara1.attackable, true);
                spellHealSelf.AllowAction();
                Atara1.attackable.SetInvul();
            }
            // This wait also runs when the companion is not alive, so the loop holds here until
            // the HP test passes.
            yield return StartCoroutine(WaitForUnitHpMorePercent(Atara1.attackable, 0.5f));
            Atara1.attackable.ClearInvul();
        }
    }

    private IEnumerator AtaraGone()
    {
        while (!win)
        {
            // When HP drops under 25%, the companion plays a lightning effect, hides and is
            // destroyed. Fifteen seconds later a new one appears at HeroSpawn, unless win was set
            // during the wait.
            yield return StartCoroutine(WaitForUnitHpLessPercent(Atara1.attackable, 0.25f));
            Atara1.attackable.SetInvul();
            // Shooting is switched on and then off at once, triggering a single lightning
            // animation aimed at itself.
            Atara1.animator.Shooting(SpellKind.GlobalLightning, true, Atara1.attackable);
            Atara1.animator.Shooting(SpellKind.GlobalLightning, false, null);
            PlayAudio(Lightning);
            yield return new WaitForSeconds(0.1f);
            Atara1.attackable.HideForced();
            yield return new WaitForSeconds(0.5f);
            Atara1.Destroy();
            yield return new WaitForSeconds(15f);
            if (!win)
            {
                // The replacement starts neutral, invulnerable and hidden, with AI and movement
                // stopped. It is revealed 0.1 seconds after its lightning and starts following the
                // hero 2 seconds later.
                Atara1 = Spawn(MonsterKind.Atara, Player.Neutral, HeroSpawn);
                Atara1.attackable.SetMaxHpCinematic(2500f);
                Atara1.attackable.AutoHealSpeed = 50f;
                Atara1.graphTraveler.SetSpeed(3.5f);
                Atara1.ai.Disable();
                Atara1.attackable.SetInvul();
                Atara1.attackable.HideForced();
                Atara1.ai.Disable();
                Atara1.StopMove();
                Atara1.StartLookAtTarget(hero.attackable);
                Atara1.animator.Shooting(SpellKind.GlobalLightning, true, Atara1.attackable);
                Atara1.animator.Shooting(SpellKind.GlobalLightning, false, null);
                PlayAudio(Lightning);
                yield return new WaitForSeconds(0.1f);
                Atara1.attackable.ClearVisibility();
                yield return new WaitForSeconds(2f);
                Atara1.Follow(hero.graphTraveler, 3f);
                Atara1.attackable.ClearInvul();
                yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.Atara, 6f));
                // The replacement rejoins HumanAlly only after WaitForHeroAppearsWith returns;
                // until then it follows as a neutral unit.
                Atara1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
                continue;
            }
            // Reached only when win was set during the 15 second wait, and the loop then ends.
            yield return null;
            break;
        }
    }

    private IEnumerator Garoff()
    {
        yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.SteamHeroEnemy, 10f));
        // If no computer-owned SteamHeroEnemy is found after the wait, the dialog is skipped.
        Monster Garoff = The.gameLogic.FindAnyMonster(Player.Computer, MonsterKind.SteamHeroEnemy);
        if (Garoff != null)
        {
            yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[2]
            {
                new DialogConfig(Garoff, "hum_mis_21_ig_03_garoff", 3.5f, null, null),
                new DialogConfig(Garoff, "hum_mis_21_ig_04_garoff", 3.5f, null, null)
            }));
        }
    }

    private IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        yield return new WaitForSeconds(3f);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        // Everything below is the outro. Setting win first keeps AtaraGone from respawning the
        // companion during it.
        yield return DefaultWinCondition();
        PreWin();
        win = true;
        MoveAllMonstersToLeft();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        // Drives the hero right one step per frame until it is within 5 units of Main or is no
        // longer alive.
        while (Monster.IsAlive(hero) && Vector3.Distance(hero.transform.position, Main.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        // A second figure is spawned through SpawnHero as a neutral unit at lastSpot and sent
        // toward Main. The camera then follows it and is locked.
        Monster Garoff = SpawnHero(Player.Neutral, lastSpot);
        // Energy is set to 1000 before the JetPack spell is added to this unit and cast.
        Garoff.attackable.SetEnergy(1000f);
        Garoff.SetTargetNode(Main);
        The.ui.CameraFollow(Garoff.transform, 8f, 0f);
        The.ui.LockCamera();
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[3]
        {
            new DialogConfig(hero, "hum_mis_21_ou_01_vince", 2f, null, "end"),
            new DialogConfig(Garoff, "hum_mis_21_ou_02_garoff", 2.5f, null, "end"),
            new DialogConfig(hero, "hum_mis_21_ou_03_vince", 2.5f, null, "end")
        }));
        // This call is not awaited, so the jet pack launch plays while the last line is shown.
        ShowDialog(new DialogConfig(Garoff, "hum_mis_21_ou_04_garoff", 3f, null, "end"), false);
        Garoff.SpellContainer.AddSpell(SpellsSetup.GetSpellLevelConfig(SpellKind.JetPack, MonsterKind.SteamHeroEnemy, 1, null), PrefabLibrary.GetSpellPrefabConfig(SpellKind.JetPack, true));
        Spell spell = Garoff.SpellContainer.Get(SpellKind.JetPack);
        spell.Cast(Garoff.attackable, true);
        spell.AllowAction();
        yield return new WaitForSeconds(1.5f);
        // Sent back to lastSpot 1.5 seconds after the cast; the level is won 1.5 seconds after
        // that.
        Garoff.SetTargetNode(lastSpot);
        yield return new WaitForSeconds(1.5f);
        Win();
    }

    private IEnumerator Creep1()
    {
        // The three copters appear only once the hero reaches MeetingPoint, tested with a range of
        // 3.
        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint, 3f));
        Spawn(MonsterKind.SteamoCopter, Player.Computer, MonsterSpawn2, true, null, true);
        Spawn(MonsterKind.SteamoCopter, Player.Computer, MonsterSpawn3, true, null, true);
        Spawn(MonsterKind.SteamoCopter, Player.Computer, MonsterSpawn4, true, null, true);
    }
}
