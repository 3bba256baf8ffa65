/*
 * Runs a level in which the hero travels with an Atara companion that is spawned neutral, handed
 * to HumanAlly and kept going by coroutines that share the Atara1 field. AtaraHP makes it
 * self-heal at half HP. AtaraGone makes it vanish below a quarter HP and respawn 15 seconds later
 * until the win flag is set. Enemies are ten stationary units placed in one frame after the intro.
 * On victory a SawMachineCrystal appears at Main and the hero is walked there. The companion is
 * brought back if it is not alive, and a closing dialog plays before Win.
 */
using System.Collections;
using UnityEngine;

internal class Level22scenario : NativeScenario
{
    public Node HeroSpawn;

    public Node Main;

    public Node AtaraSpawn;

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public Node MonsterSpawn1_1;

    public Node MonsterSpawn1_2;

    public Node MonsterSpawn1_3;

    public Node MonsterSpawn2_1;

    public Node MonsterSpawn2_2;

    public Node MonsterSpawn2_3;

    public Node Spawn1;

    public Node Spawn2;

    public Node Spawn3;

    public Node Spawn4;

    public Node Spawn5;

    public AudioClip Lightning;

    /// <summary>
    /// Set only by WinCondition and read by AtaraGone. Once it is true, AtaraGone stops respawning
    /// the companion and WinCondition restores it instead.
    /// </summary>
    public bool win;

    /// <summary>
    /// Read by AtaraHP, AtaraGone and WinCondition. AtaraGone overwrites it on each respawn, and
    /// WinCondition may overwrite it once more.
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
        // Spawned neutral and then moved to HumanAlly. Its AI is disabled, so following the hero
        // at distance 3 is its only movement.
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
            new DialogConfig(hero, "hum_mis_22_in_01_vince", 3.5f, null, "start"),
            new DialogConfig(Atara1, "hum_mis_22_in_02_atara", 3.5f, null, "start")
        }));
        yield return new WaitForSeconds(1f);
        The.ui.SetCinematicMode(false);
        // The goal is set right after the intro, and no later step in this scenario changes it.
        The.ui.SetGoal("tut_step_07R_goa_02");
        // These start in parallel and outlive MainScenario, which ends here.
        StartCoroutine(Creep1());
        StartCoroutine(HealHeroWithMonster(Atara1));
        StartCoroutine(AtaraHP());
        StartCoroutine(AtaraGone());
    }

    private IEnumerator AtaraHP()
    {
        while (true)
        {
            // Each round opens with a 2 second wait before the alive check.
            yield return new WaitForSeconds(2f);
            if (Atara1.IsAlive())
            {
                // Self-heal needs HP under half and energy over half. The companion then stays
                // invulnerable until HP is back above half.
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
            // Below 25% HP the companion flashes lightning, hides and is destroyed.
            yield return StartCoroutine(WaitForUnitHpLessPercent(Atara1.attackable, 0.25f));
            Atara1.attackable.SetInvul();
            // Shooting is switched on and then off at once, giving one lightning animation on
            // itself.
            Atara1.animator.Shooting(SpellKind.GlobalLightning, true, Atara1.attackable);
            Atara1.animator.Shooting(SpellKind.GlobalLightning, false, null);
            PlayAudio(Lightning);
            yield return new WaitForSeconds(0.1f);
            Atara1.attackable.HideForced();
            yield return new WaitForSeconds(0.5f);
            Atara1.Destroy();
            yield return new WaitForSeconds(15f);
            // A win during the 15 second wait skips this branch, leaving no companion;
            // WinCondition covers that case.
            if (!win)
            {
                // The replacement starts neutral, hidden and invulnerable with AI and movement
                // off. It becomes visible 0.1 seconds after the lightning and starts following 2
                // seconds later.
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
                // It is handed back to HumanAlly only after WaitForHeroAppearsWith returns.
                Atara1.SetPlayer(The.Players.GetPlayer(Player.HumanAlly));
                continue;
            }
            yield return null;
            break;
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
        yield return DefaultWinCondition();
        PreWin();
        // The crystal is spawned at Main as a neutral unit before the hero is walked there.
        Spawn(MonsterKind.SawMachineCrystal, Player.Neutral, Main, true, null, false);
        // Set before the outro so AtaraGone cannot respawn the companion during it.
        win = true;
        MoveAllMonstersToLeft();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        // Moves the hero right one step per frame until it is within 5 units of Main or hero is
        // null.
        while (hero != null && Vector3.Distance(hero.transform.position, Main.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        // Covers the case where AtaraGone destroyed the companion and the win flag blocked its
        // respawn, so the outro dialog still has its speaker.
        if (!Atara1.IsAlive())
        {
            // Same setup as the AtaraGone respawn but at AtaraSpawn. It is revealed after 0.1
            // seconds and follows after 0.5 seconds instead of 2, and it stays neutral.
            Atara1 = Spawn(MonsterKind.Atara, Player.Neutral, AtaraSpawn, false, null, false);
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
            yield return new WaitForSeconds(0.5f);
            Atara1.Follow(hero.graphTraveler, 3f);
        }
        // The 2 second pause after this dialog is the last step before Win.
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[4]
        {
            new DialogConfig(hero, "hum_mis_22_ou_01_vince", 3f, null, "start"),
            new DialogConfig(Atara1, "hum_mis_22_ou_02_atara", 3.5f, null, "start"),
            new DialogConfig(hero, "hum_mis_22_ou_03_vince", 2.5f, null, "start"),
            new DialogConfig(hero, "hum_mis_22_ou_04_vince", 3f, null, "start")
        }));
        yield return new WaitForSeconds(2f);
        Win();
    }

    private IEnumerator Creep1()
    {
        // Each enemy gets simple AI with moving turned off before its AI is enabled, so all ten
        // act but stay at their spawn nodes.
        Monster Cr1 = Spawn(MonsterKind.CannonSmall, Player.Computer, MonsterSpawn1_1, true, null, true);
        Cr1.SetSimpleAi();
        Cr1.ai.AllowMove = false;
        Cr1.ai.Enable();
        Monster Cr2 = Spawn(MonsterKind.CannonSmall, Player.Computer, MonsterSpawn1_2, true, null, true);
        Cr2.SetSimpleAi();
        Cr2.ai.AllowMove = false;
        Cr2.ai.Enable();
        Monster Cr3 = Spawn(MonsterKind.CannonSmall, Player.Computer, MonsterSpawn2_1, true, null, true);
        Cr3.SetSimpleAi();
        Cr3.ai.AllowMove = false;
        Cr3.ai.Enable();
        Monster Cr4 = Spawn(MonsterKind.CannonSmall, Player.Computer, MonsterSpawn2_2, true, null, true);
        Cr4.SetSimpleAi();
        Cr4.ai.AllowMove = false;
        Cr4.ai.Enable();
        Monster Cr5 = Spawn(MonsterKind.CannonSmall, Player.Computer, MonsterSpawn2_3, true, null, true);
        Cr5.SetSimpleAi();
        Cr5.ai.AllowMove = false;
        Cr5.ai.Enable();
        Monster Gr1 = Spawn(MonsterKind.RevoGirl, Player.Computer, Spawn1, true, null, true);
        Gr1.SetSimpleAi();
        Gr1.ai.AllowMove = false;
        Gr1.ai.Enable();
        Monster Gr2 = Spawn(MonsterKind.RevoGirl, Player.Computer, Spawn2, true, null, true);
        Gr2.SetSimpleAi();
        Gr2.ai.AllowMove = false;
        Gr2.ai.Enable();
        Monster Gr3 = Spawn(MonsterKind.RevoGirl, Player.Computer, Spawn3, true, null, true);
        Gr3.SetSimpleAi();
        Gr3.ai.AllowMove = false;
        Gr3.ai.Enable();
        Monster Gr4 = Spawn(MonsterKind.RevoGirl, Player.Computer, Spawn4, true, null, true);
        Gr4.SetSimpleAi();
        Gr4.ai.AllowMove = false;
        Gr4.ai.Enable();
        Monster Gr5 = Spawn(MonsterKind.RevoGirl, Player.Computer, Spawn5, true, null, true);
        Gr5.SetSimpleAi();
        Gr5.ai.AllowMove = false;
        Gr5.ai.Enable();
        // All ten spawns happen in one frame, and the coroutine ends without waiting.
        yield break;
    }
}
