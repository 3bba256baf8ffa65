/*
 * Runs one level's scripted play: it spawns the hero, then starts four coroutines that run side by
 * side: the main cinematic flow, the placement of stationary archers, and the lose and win
 * watchers. MainScenario plays an intro with an Atara boss, removes her, and waits for the hero to
 * reach LastBossWait. It then stages a second Atara scene and starts Drakon and Tarelka, which
 * share the Drako and UFO1 fields. The dragon switches sides, hunts the hero, then chases the UFO
 * until both are removed in DrakoUFO. That routine sets DragonVsUfO, which WinCondition reads to
 * choose its outro.
 */
using UnityEngine;
using System.Collections;

class Level09scenario : NativeScenario
{
    /// <summary>
    /// Spawn point of the human hero; Drakon also uses it as the dragon's first target node.
    /// </summary>
    public Node HeroSpawn;
    public Node MeetTheBoss;
    public Node LastBoss;
    public Node LastBossWait;
    public Node RunAway;
    public Node UfoSpawn;
    public Node UfoWait;
    public Node UfoEnd;
    public Node DrakoWait;

    /// <summary>
    /// CreepScenario places one archer on each of these nodes.
    /// </summary>
    public Node MonsterSpawn;
    public Node MonsterSpawn02;
    public Node MonsterSpawn03;
    public Node MonsterSpawn1;
    public Node MonsterSpawn102;
    public Node MonsterSpawn103;
    public Node MonsterSpawn2;
    public Node MonsterSpawn3;
    public Node MonsterSpawn4;
    public Node MonsterSpawn5;
    public Node MonsterSpawn6;
    public Node MonsterSpawn7;
    public Node MonsterSpawn8;
    public Node MonsterSpawn9;
    public Node MonsterSpawn10;
    public Node MonsterSpawn105;
    public Node MonsterSpawn106;
    public Node MonsterSpawn11;
    public Node MonsterSpawn115;
    public Node MonsterSpawn116;
    public Node MonsterSpawn12;

    public Node TankNode;

    public AudioClip DragonCall;
    public AudioClip Lightning;

    /// <summary>
    /// Drakon assigns Drako before its first yield. Tarelka is started right after Drakon and reads
    /// Drako.attackable, so it relies on that order.
    /// </summary>
    private Monster Drako;
    private Monster UFO1;
    /// <summary>
    /// Set only by DrakoUFO; when true, WinCondition skips the hero's walk back to LastBossWait.
    /// </summary>
    public bool DragonVsUfO;

    /// <summary>
    /// The hero is spawned before the coroutines start so that each of them can read hero.
    /// StartCoroutine runs each body up to its first yield at once, so all of CreepScenario's
    /// archers exist when this method returns.
    /// </summary>
    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        
        StartCoroutine(MainScenario());
        StartCoroutine(CreepScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true);
        // The first Atara is scenery only: hidden health bar, invulnerable, AI off and standing
        // still, facing the hero.
        Monster Mother = Spawn(MonsterKind.Atara, Player.Computer, MeetTheBoss);
        Mother.healthBar.visible = false;
        Mother.attackable.SetInvul();
        Mother.ai.Disable();
        Mother.StopMove();
        Mother.StartLookAtTarget(hero.attackable);
        Mother.attackable.SetMaxHpCinematic(10000f);

        yield return new WaitForSeconds(1.5f);
        // Drives the hero right each frame until he is within 5 units of the boss. The loop also
        // ends if hero becomes null.
        while (hero != null && Vector3.Distance(hero.transform.position, Mother.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }

        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(Mother, "hum_mis_09_in_01_atara", 4f),
            new DialogConfig(Mother, "hum_mis_09_in_02_atara", 4.5f),
            new DialogConfig(hero, "hum_mis_09_in_03_vince", 4f)
        ));
        
        PlayAudio(DragonCall);
        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_09_in_04_vince", 3f),
            new DialogConfig(Mother, "hum_mis_09_in_05_atara", 3f)
        ));
        
        yield return new WaitForSeconds(0.2f);
        The.ui.SetCinematicMode(false);
        yield return new WaitForSeconds(0.5f);

        Mother.StopLookAt();
        yield return new WaitForSeconds(1f);

        // Calling Shooting with true and then false plays one lightning cast. The boss is hidden
        // 0.1 s later and destroyed 0.5 s after that.
        Mother.animator.Shooting(SpellKind.GlobalLightning, true, Mother.attackable);
        Mother.animator.Shooting(SpellKind.GlobalLightning, false);
        PlayAudio(Lightning);
        yield return new WaitForSeconds(0.1f);
        Mother.attackable.HideForced();
        yield return new WaitForSeconds(0.5f);
        Mother.Destroy();

        // Not awaited, so the tank scene can play while this routine waits for the hero at
        // LastBossWait.
        StartCoroutine(TankSupport());
        The.ui.SetGoal("tut_step_07R_goa_02");
        yield return StartCoroutine(WaitForHeroAppearsAt(LastBossWait, 5f));
        // The hero stays invulnerable through the whole second cinematic; Drakon clears this at
        // its end.
        hero.attackable.SetInvul();
        The.ui.SetCinematicMode(true);
        // Uses the computer player's current hero, or OldHero if there is none, so an earlier
        // Atara is cleared before the new one spawns. The cast effect is played only if she is
        // still alive.
        Monster oldMother = The.Players.Computer.Hero ?? The.Players.Computer.OldHero;
        if (oldMother != null)
        {
            if (oldMother.IsAlive())
            {
                oldMother.ai.Disable();
                oldMother.StopMove();
                oldMother.animator.Shooting(SpellKind.GlobalLightning, true, oldMother.attackable);
                oldMother.animator.Shooting(SpellKind.GlobalLightning, false);
                PlayAudio(Lightning);
                yield return new WaitForSeconds(0.1f);
            }
            if (oldMother != null)
            {
                oldMother.attackable.HideForced();
                oldMother.Destroy();
            }
        }

        // The second Atara spawns hidden. After the lightning cast, ClearVisibility reveals her,
        // so she appears with the strike.
        Monster mother2 = Spawn(MonsterKind.Atara, Player.Computer, LastBossWait);
        mother2.attackable.SetInvul();
        mother2.attackable.HideForced();
        mother2.ai.Disable();
        mother2.StopMove();
        mother2.StartLookAtTarget(hero.attackable);
        mother2.animator.Shooting(SpellKind.GlobalLightning, true, mother2.attackable);
        mother2.animator.Shooting(SpellKind.GlobalLightning, false);
        PlayAudio(Lightning);
        yield return new WaitForSeconds(0.1f);
        mother2.attackable.ClearVisibility();
        mother2.healthBar.visible = false;

        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(mother2, "hum_mis_09_ig_03_atara", 2.5f, session: "mid"),
            new DialogConfig(mother2, "hum_mis_09_ig_04_atara", 3f, session: "mid")
        ));

        yield return new WaitForSeconds(0.5f);

        mother2.StopLookAt();
        mother2.StartMove(GraphDirection.Right);

        // Drakon must start before Tarelka because Tarelka reads Drako right away.
        StartCoroutine(Drakon());
        StartCoroutine(Tarelka());

        // The boss walks right for 4.5 s before she is destroyed.
        yield return new WaitForSeconds(4.5f);
        mother2.Destroy();
    }

    private IEnumerator TankSupport()
    {
        // Waits until the human player has any SteamTank, then takes one from FindAnyMonster. It
        // grants vision of radius 7 around the tank so the player can see it while the camera is
        // locked on it.
        yield return StartCoroutine(WaitForUnitAppears(Player.Human, MonsterKind.SteamTank));
        Monster TankSupport = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.SteamTank);
        The.Players.Human.Vision.UpdateVision(TankSupport.transform, 7f);
        The.ui.CameraFollow(TankSupport.transform, 30f);
        The.ui.LockCamera();
        yield return new WaitForSeconds(0.5f);
        ShowDialog(new DialogConfig(TankSupport, "hum_mis_09_ig_01_tank", 3.5f, session: "mid"));
        yield return new WaitForSeconds(1f);
        ShowDialog(new DialogConfig(hero, "hum_mis_09_ig_02_vince", 5f, session: "mid"));
        // ShowDialog is not awaited here, so the camera returns to the hero as soon as the second
        // line starts.
        The.ui.UnlockCamera();
        The.ui.CameraFollow(hero.transform, 10f);
    }

    private IEnumerator Drakon()
    {
        // If Spawn returns null, the routine ends before anything else uses Drako.
        Drako = Spawn(MonsterKind.Dragon, Player.Neutral, LastBoss, false);
        if (Drako == null) yield break;

        Drako.attackable.SetMaxHpCinematic(25000f);
        Drako.attackable.AutoHealSpeed = 100f;
        Drako.SetScale(1.5f);

        // Damage is taken from a clone of the original config, so the shared config is left
        // unchanged. The level-1 damage is multiplied by 20 and the result is made the level-1
        // config; for example, 50 becomes 1000.
        Spell dragonAttack = Drako.SpellContainer.Get(SpellKind.FireWindAir);
        SpellConfig cloned = dragonAttack.config.OriginalConfig.Clone();
        cloned.AttackDamage = (lfloat)(cloned.AttackDamage.GetValue(1) * 20f);
        dragonAttack.config = cloned.MakeLevel(1);

        // Runs alongside and raises the dragon's healing as its HP drops.
        StartCoroutine(DrakonHP());

        Drako.SetTargetNode(HeroSpawn);

        ShowDialog(new DialogConfig(hero, "hum_mis_09_ig_05_vince", 2.5f, session: "mid"));
        yield return new WaitForSeconds(1f);
        PlayAudio(DragonCall);
        yield return new WaitForSeconds(1f);

        StartCoroutine(HeroRun());
        // The dragon fights for ComputerAlly while the hero is driven left. It goes back to
        // Computer once it has moved away from LastBossWait.
        Drako.SetPlayer(The.Players.GetPlayer(Player.ComputerAlly));
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_09_ig_06_vince", 2.5f, session: "mid"));

        MoveAllMonstersToLeft();
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_09_ig_07_vince", 3.5f, session: "mid"));

        The.ui.CameraFollow(Drako.transform, 5f);
        The.ui.LockCamera();

        // Waits until Drako has moved away from LastBossWait, with 13f passed to the helper.
        yield return StartCoroutine(WaitForUnitMovedFrom(Drako, LastBossWait, 13f));

        Drako.ClearTargetNode();
        Drako.SetPlayer(The.Players.GetPlayer(Player.Computer));

        ShowDialog(new DialogConfig(hero, "hum_mis_09_ig_08_vince", 3.5f, session: "mid"));

        // AI is off so that following UFO1 at 8f sets the dragon's movement. UFO1 has to be
        // spawned by Tarelka by this point.
        Drako.ai.Disable();
        Drako.Follow(UFO1.graphTraveler, 8f);

        MoveAllMonstersToRight();
        yield return new WaitForSeconds(0.5f);

        ShowDialog(new DialogConfig(hero, "hum_mis_09_ig_09_vince", 2.5f, session: "mid"));

        The.ui.UnlockCamera();
        The.ui.CameraFollow(hero.transform, 10f);

        // When the dragon reaches UfoWait it stops following, and DrakoUFO takes over the chase.
        yield return StartCoroutine(WaitForUnitAppearsAt(Drako, UfoWait, 9f));

        Drako.Unfollow();
        StartCoroutine(DrakoUFO());

        yield return new WaitForSeconds(2f);

        // Ends the cinematic mode turned on in MainScenario. The hero's invulnerability is cleared
        // and the camera follows him again.
        The.ui.SetCinematicMode(false);

        hero.attackable.ClearInvul();
        The.ui.UnlockCamera();
        The.ui.CameraFollow(hero.transform, 20f, 0.1f);
    }

    private IEnumerator HeroRun()
    {
        // Forces the hero left each frame until he is within 9 units of RunAway. It runs alongside
        // Drakon's dialogs.
        while (hero != null && Vector3.Distance(hero.transform.position, RunAway.transform.position) > 9f)
        {
            The.Players.Local.MoveHero(GraphDirection.Left);
            yield return null;
        }
    }

    /// <summary>
    /// Each HP threshold is awaited only after the previous one, so healing only rises: 100, then
    /// 1000 below 0.55, 2500 below 0.35, and 5000 below 0.25. Below 0.15 the dragon becomes
    /// invulnerable.
    /// </summary>
    private IEnumerator DrakonHP()
    {
        yield return StartCoroutine(WaitForUnitHpLessPercent(Drako.attackable, 0.55f));
        Drako.attackable.AutoHealSpeed = 1000f;
        yield return StartCoroutine(WaitForUnitHpLessPercent(Drako.attackable, 0.35f));
        Drako.attackable.AutoHealSpeed = 2500f;
        yield return StartCoroutine(WaitForUnitHpLessPercent(Drako.attackable, 0.25f));
        Drako.attackable.AutoHealSpeed = 5000f;
        yield return StartCoroutine(WaitForUnitHpLessPercent(Drako.attackable, 0.15f));
        Drako.attackable.SetInvul();
    }

    private IEnumerator Tarelka()
    {
        // The UFO belongs to AgainstAll. It has 250000 HP, is invulnerable, and has its AI off
        // while it flies to UfoWait facing the dragon.
        UFO1 = Spawn(MonsterKind.Ufo, Player.AgainstAll, UfoSpawn, false);
        if (UFO1 == null) yield break;

        UFO1.attackable.SetMaxHpCinematic(250000f);

        UFO1.healthBar.visible = false;
        UFO1.ai.Disable();
        UFO1.attackable.SetInvul();
        UFO1.SetTargetNode(UfoWait);
        UFO1.StartLookAtTarget(Drako.attackable);
        // After 4.5 s the camera locks on the UFO; Drakon moves it back to the hero later.
        yield return new WaitForSeconds(4.5f);
        The.ui.CameraFollow(UFO1.transform, 5f);
        The.ui.LockCamera();
    }

    /// <summary>
    /// Makes the UFO vulnerable, then sends it to UfoEnd after 1 s. A further 1.5 s later the
    /// dragon's AI is re-enabled and it follows the UFO at 10f. Both are destroyed once the UFO
    /// reaches UfoEnd.
    /// </summary>
    private IEnumerator DrakoUFO()
    {
        UFO1.attackable.ClearInvul();
        UFO1.ai.Disable();
        yield return new WaitForSeconds(1f);
        UFO1.SetTargetNode(UfoEnd);
        yield return new WaitForSeconds(1.5f);

        Drako.ai.Enable();
        Drako.Follow(UFO1.graphTraveler, 10f);
        DragonVsUfO = true;

        yield return StartCoroutine(WaitForUnitAppearsAt(UFO1, UfoEnd, 3f));
        UFO1.Destroy();
        Drako.Destroy();
    }

    /// <summary>
    /// After the shared lose check finishes, the level switches to cinematic mode and calls Lose 3
    /// s later.
    /// </summary>
    IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true);
        yield return new WaitForSeconds(3f);
        Lose();
    }

    IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        The.ui.SetCinematicMode(true);

        // The first loop moves the hero left until he is at least 5 units from LastBossWait. The
        // second brings him back right to within 5 units.
        if (!DragonVsUfO)
        {
            while (hero != null && Vector3.Distance(hero.transform.position, LastBossWait.transform.position) < 5f)
            {
                The.Players.Local.MoveHero(GraphDirection.Left);
                yield return null;
            }

            while (hero != null && Vector3.Distance(hero.transform.position, LastBossWait.transform.position) > 5f)
            {
                The.Players.Local.MoveHero(GraphDirection.Right);
                yield return null;
            }
        }

        yield return new WaitForSeconds(1f);

        // While the dragon still exists and is alive, the outro waits another 30 s.
        if (Drako != null && Drako.IsAlive() != false) yield return new WaitForSeconds(30f);

        // Collects all resources, clears the goal and sends all monsters right before the closing
        // dialogs and Win.
        GameLogic.CollectAllResources();
        The.ui.ClearGoal();
        MoveAllMonstersToRight();
        yield return new WaitForSeconds(1.5f);

        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_09_ou_01_vince", 4.5f, session: null),
            new DialogConfig(hero, "hum_mis_09_ou_02_vince", 4.5f, session: null)
        ));

        yield return new WaitForSeconds(1.5f);
        Win();
    }

    /// <summary>
    /// Places one Computer ElfArcher on each MonsterSpawn node. Each uses simple AI with AllowMove
    /// off, so it attacks from its post. The archers on 4, 5, 8 and 9 are scaled to 1.1, and the
    /// others to 0.9. The archers on the 02, 03, 102, 103, 6, 7, 10, 105, 106, 11, 115 and 116
    /// nodes are flagged as flying.
    /// </summary>
    IEnumerator CreepScenario()
    {
        var archer = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn);
        archer.SetScale(0.9f);
        // The simple AI is set first, then movement is turned off, then the AI is enabled; the
        // same order is used for every archer below.
        archer.SetSimpleAi();
        archer.ai.AllowMove = false;
        archer.ai.Enable();

        var archer02 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn02);
        archer02.SetScale(0.9f);
        archer02.attackable.SetFlying();
        archer02.SetSimpleAi();
        archer02.ai.AllowMove = false;
        archer02.ai.Enable();

        var archer03 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn03);
        archer03.SetScale(0.9f);
        archer03.attackable.SetFlying();
        archer03.SetSimpleAi();
        archer03.ai.AllowMove = false;
        archer03.ai.Enable();

        var archer1 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn1);
        archer1.SetScale(0.9f);
        archer1.SetSimpleAi();
        archer1.ai.AllowMove = false;
        archer1.ai.Enable();

        var archer102 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn102);
        archer102.SetScale(0.9f);
        archer102.attackable.SetFlying();
        archer102.SetSimpleAi();
        archer102.ai.AllowMove = false;
        archer102.ai.Enable();

        var archer103 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn103);
        archer103.SetScale(0.9f);
        archer103.attackable.SetFlying();
        archer103.SetSimpleAi();
        archer103.ai.AllowMove = false;
        archer103.ai.Enable();

        var archer2 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2);
        archer2.SetScale(0.9f);
        archer2.SetSimpleAi();
        archer2.ai.AllowMove = false;
        archer2.ai.Enable();

        var archer3 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn3);
        archer3.SetScale(0.9f);
        archer3.SetSimpleAi();
        archer3.ai.AllowMove = false;
        archer3.ai.Enable();

        var archer4 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn4);
        archer4.SetScale(1.1f);
        archer4.SetSimpleAi();
        archer4.ai.AllowMove = false;
        archer4.ai.Enable();

        var archer5 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn5);
        archer5.SetScale(1.1f);
        archer5.SetSimpleAi();
        archer5.ai.AllowMove = false;
        archer5.ai.Enable();

        var archer6 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn6);
        archer6.SetScale(0.9f);
        archer6.attackable.SetFlying();
        archer6.SetSimpleAi();
        archer6.ai.AllowMove = false;
        archer6.ai.Enable();

        var archer7 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn7);
        archer7.SetScale(0.9f);
        archer7.attackable.SetFlying();
        archer7.SetSimpleAi();
        archer7.ai.AllowMove = false;
        archer7.ai.Enable();

        var archer8 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn8);
        archer8.SetScale(1.1f);
        archer8.SetSimpleAi();
        archer8.ai.AllowMove = false;
        archer8.ai.Enable();

        var archer9 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn9);
        archer9.SetScale(1.1f);
        archer9.SetSimpleAi();
        archer9.ai.AllowMove = false;
        archer9.ai.Enable();

        var archer10 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn10);
        archer10.SetScale(0.9f);
        archer10.attackable.SetFlying();
        archer10.SetSimpleAi();
        archer10.ai.AllowMove = false;
        archer10.ai.Enable();

        var archer105 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn105);
        archer105.SetScale(0.9f);
        archer105.attackable.SetFlying();
        archer105.SetSimpleAi();
        archer105.ai.AllowMove = false;
        archer105.ai.Enable();

        var archer106 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn106);
        archer106.SetScale(0.9f);
        archer106.attackable.SetFlying();
        archer106.SetSimpleAi();
        archer106.ai.AllowMove = false;
        archer106.ai.Enable();

        var archer11 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn11);
        archer11.SetScale(0.9f);
        archer11.attackable.SetFlying();
        archer11.SetSimpleAi();
        archer11.ai.AllowMove = false;
        archer11.ai.Enable();

        var archer115 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn115);
        archer115.SetScale(0.9f);
        archer115.attackable.SetFlying();
        archer115.SetSimpleAi();
        archer115.ai.AllowMove = false;
        archer115.ai.Enable();

        var archer116 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn116);
        archer116.SetScale(0.9f);
        archer116.attackable.SetFlying();
        archer116.SetSimpleAi();
        archer116.ai.AllowMove = false;
        archer116.ai.Enable();

        // This archer keeps its default scale and is not flying.
        var archer12 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn12);
        archer12.SetSimpleAi();
        archer12.ai.AllowMove = false;
        archer12.ai.Enable();

        // There is no earlier yield, so all spawning happens in the StartCoroutine call in
        // StartScenario.
        yield break;
    }
}
