/*
 * Scripts a tutorial level as several coroutines that StartScenario launches side by side. The
 * main one plays a cinematic intro: it spawns a held Mastadont, an allied RevoGirl and four fixed
 * archers, then gives control to the player with building and upgrade goals. Other coroutines
 * react to a copter reinforcement, keep the girl near the hero, run her low-health retreat, and
 * end the level when the hero is defeated, the girl dies or the default win condition is met. They
 * coordinate through shared fields: girlScripted tells the follow loop to leave the girl alone,
 * and Masta1 and girl must be spawned before the coroutines that read them start.
 */
using System.Collections;
using UnityEngine;

class Level03scenario : Tutorial {
    /// <summary>
    /// The Mastadont starts at 350 of 1500 HP. MastaGotHit waits for its HP fraction to fall below
    /// 350/1500 - 0.01 ≈ 0.223, which is about 335 HP, so the first real hit releases it.
    /// </summary>
    float mastaCurrentHp = 350;
    float mastaMaxHp = 1500;
    public Node AdditionalCameraNode;
    public Node HeroSpawn;
    public Node StartPoint;
    public Node MeetingPoint;
    public Node MeetingPoint1;
    public Node MeetingPoint2;
    public Node MeetingPoint3;
    public Node DeadEnd;
    public Node UFOSpawn;
    public Node WallSpawn;
    public Node MonsterSpawn;
    public Node MonsterSpawn1;
    public Node MonsterSpawn2;
    public Node MonsterSpawn3;
    public Node MonsterSpawn4;
    public Node MonsterSpawn5;
    public Node MonsterSpawn6;
    public Node DisenergizerSpawn;
    public BuildingSpawn BuildingSpawnFirst;
    public BuildingSpawn BuildingSpawn;
    Monster Charlie, girl, Masta1, Disen, Tarelka;
    /// <summary>
    /// Set while GirlHP or the win cutscene is driving the girl. GirlFollow then skips its AI and
    /// invulnerability toggling so it doesn't undo the scripted state.
    /// </summary>
    bool girlScripted;

    /// <summary>
    /// The hero is spawned before any coroutine starts because MainScenario and the follow, dialog
    /// and lose logic all read hero. The lose and win watchers run from the first frame, in
    /// parallel with the intro.
    /// </summary>
    protected override void StartScenario() {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(Reinforcements());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    IEnumerator MainScenario() {
        The.ui.SetCinematicMode(true);
        Masta1 = Spawn(MonsterKind.Mastadont, Player.Computer, MonsterSpawn, true);
        Masta1.attackable.SetMaxHpCinematic(mastaCurrentHp);
        Masta1.attackable.SetMaxHP(mastaMaxHp);
        // With auto-heal off the Mastadont stays at its reduced starting HP, which the MastaGotHit
        // threshold is measured against.
        Masta1.attackable.AutoHealSpeed = 0;
        // It takes a 0.1 s step right, then stops with AI off and holds its place until
        // MastaGotHit or MastaAIon switches its AI back on.
        Masta1.StartMove(GraphDirection.Right);
        Masta1.attackable.SetInvul();
        yield return new WaitForSeconds(0.1f);
        Masta1.StopMove();
        Masta1.ai.Disable();
        yield return new WaitForSeconds(0.5f);

        girl = Spawn(MonsterKind.RevoGirl, Player.Human);
        girl.attackable.SetMaxHpCinematic(2500);
        girl.attackable.AutoHealSpeed = 50;
        girl.graphTraveler.SetSpeed(2.5f);
        // These start only now because both read girl, which was unset until the spawn above.
        StartCoroutine(GirlHP());
        StartCoroutine(LoseCondition2());

        StartCoroutine(HeroHP(true, false));
        // Two archers stand at each of two spawn nodes. SimpleAi with AllowMove false lets them
        // attack without leaving their posts.
        Monster Archer = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn5, true);
        Archer.SetSimpleAi();
        Archer.ai.AllowMove = false;
        Archer.ai.Enable();
        Monster Archer1 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn5, true);
        Archer1.SetSimpleAi();
        Archer1.ai.AllowMove = false;
        Archer1.ai.Enable();
        Monster Archer2 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn6, true);
        Archer2.SetSimpleAi();
        Archer2.ai.AllowMove = false;
        Archer2.ai.Enable();
        Monster Archer3 = Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn6, true);
        Archer3.SetSimpleAi();
        Archer3.ai.AllowMove = false;
        Archer3.ai.Enable();

        yield return new WaitForSeconds(1.5f);
        girl.StartMove(GraphDirection.Right);
        yield return new WaitForSeconds(2f);
        girl.ai.Disable();
        girl.StopMove();
        girl.StartLookAtTarget(hero.attackable);
        girl.ai.Enable();
        // The girl trails the hero on the graph at distance 3; GirlHP restores this same follow
        // after her retreat.
        girl.Follow(hero.graphTraveler, 3);
        The.Players.Local.Vision.UpdateVision(Masta1.transform, 20);
        The.ui.CameraFollow(Masta1.transform, 3);
        The.ui.LockCamera();
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_03_in_01_vince", 4f, null, "start"),
            new DialogConfig(girl, "hum_mis_03_in_02_nica", 3.5f, null, "start")));
        girl.ai.Disable();
        The.ui.UnlockCamera();
        The.ui.CameraFollow(Masta1.transform, 30);
        The.ui.LockCamera();
        Masta1.SetTargetNode(MeetingPoint1);
        yield return new WaitForSeconds(1f);
        The.ui.UnlockCamera();
        The.ui.CameraFollow(hero.transform, 10);
        The.ui.LockCamera();
        // Scripted walk: each frame pushes the hero right until it is within 6 units of the
        // BuildingSpawn slot, then the camera moves to that slot.
        while (Vector3.Distance(BuildingSpawn.transform.position, hero.transform.position) > 6) {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        The.ui.UnlockCamera();
        girl.StartLookAtTarget(Masta1.attackable);
        The.ui.CameraFollow(BuildingSpawn.transform, 3);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig(hero, "hum_mis_03_in_03_vince", 2.5f, null, "dialog02")));
        // BaseUpgrade runs in parallel and is not awaited. Cinematic mode ends here, and the
        // Mastadont becomes damageable for the first time.
        StartCoroutine(BaseUpgrade());
        The.ui.SetCinematicMode(false);
        Masta1.attackable.ClearInvul();
        // The girl can't cast until the Mastadont is first damaged; MastaGotHit turns her spells
        // back on.
        girl.SpellContainer.AllowNextSpell = false;
        StartCoroutine(MastaGotHit());
        // Whichever comes first releases the Mastadont's AI: taking damage (MastaGotHit) or a
        // building placed or queued at BuildingSpawn (MastaAIon).
        StartCoroutine("MastaAIon");
        StartCoroutine(GirlFollow());
        StartCoroutine(Tutorial_LearnJetPack(hero));
        // The closing intro dialog and the next goal wait until the hero comes within 12 units of
        // WallSpawn.
        yield return StartCoroutine(WaitForHeroAppearsAt(WallSpawn, 12));
        yield return StartCoroutine(ShowDialogsList(0.5f,
            new DialogConfig(hero, "hum_mis_03_ig_01_vince", 3.2f, null, "dialog01"),
            new DialogConfig(girl, "hum_mis_03_ig_02_nica", 3f, null, "dialog01"),
            new DialogConfig(hero, "hum_mis_03_ig_03_vince", 3.2f, null, "dialog01")));
        The.ui.SetGoal("hum_mis_03_ig_05_goa");
    }

    IEnumerator Reinforcements() {
        // Waits for the player's first SteamoCopter, then plays one short cinematic on it. The
        // hero is invulnerable during the cinematic. This runs only once.
        yield return StartCoroutine(WaitForUnitAppears(Player.Human, MonsterKind.SteamoCopter));
        Monster Copter01 = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.SteamoCopter);
        The.ui.SetCinematicMode(true);
        hero.attackable.SetInvul();
        The.ui.CameraFollow(Copter01.transform, 10);
        The.ui.LockCamera();
        yield return new WaitForSeconds(0.5f);
        yield return ShowDialog(new DialogConfig(Copter01, "hum_mis_03_ig_09_copter", 3f));
        The.ui.UnlockCamera();
        yield return new WaitForSeconds(0.5f);
        The.ui.SetCinematicMode(false);
        hero.attackable.ClearInvul();
    }

    IEnumerator GirlFollow() {
        // Checked about every 5 s, plus any dialog time. If the girl is more than 10 units from a
        // living hero, she is frozen and made invulnerable and says one of two lines, each with a
        // 1/4 chance, or else waits 2 s. When she is close again her AI and vulnerability are
        // restored. Random.Range(0, 2) on ints returns 0 or 1.
        if (!girlScripted && hero != null && Vector3.Distance(hero.transform.position, girl.transform.position) > 10f ) {
            girl.ai.Disable();
            girl.attackable.SetInvul();
            if (UnityEngine.Random.Range(0, 2) == 1) {
                if (UnityEngine.Random.Range(0, 2) == 1) {
                    yield return ShowDialog(new DialogConfig(girl, "gir_fol_dia_01", 2));
                }
                else {
                    yield return ShowDialog(new DialogConfig(girl, "gir_fol_dia_02", 2));
                }
            }
            else
                yield return new WaitForSeconds(2f);
            yield return null;
        } else if (!girlScripted) {
            girl.ai.Enable();
            girl.attackable.ClearInvul();
        }

        yield return new WaitForSeconds(5f);

        // Each pass starts a fresh copy of itself and then ends, instead of looping, so the check
        // repeats for the rest of the level.
        StartCoroutine(GirlFollow());
    }

    IEnumerator MastaGotHit() {
        // Example: 350/1500 - 0.01 = 0.2233, so this resumes once the Mastadont drops under about
        // 335 of 1500 HP.
        yield return StartCoroutine(WaitForUnitHpLessPercent(Masta1.attackable, mastaCurrentHp / mastaMaxHp - 0.01f));
        Masta1.ClearTargetNode();
        Masta1.ai.Enable();
        girl.SpellContainer.AllowNextSpell = true;
        girl.ai.Enable();
    }

    IEnumerator MastaAIon() {
        yield return StartCoroutine(WaitForAnyBuildingAtSlotOrQueued(BuildingSpawn));
        // By the time a building appears, the Mastadont may already be dead, so its AI is only
        // re-enabled if it is still alive.
        if (Masta1.IsAlive()) {
            Masta1.ClearTargetNode();
            Masta1.ai.Enable();
        }
    }

    IEnumerator BaseUpgrade() {
        The.ui.SetGoal("hum_mis_03_ig_07_goa");

        // The WoodGenerator button at the slot pulses until a building is placed or queued there,
        // then the highlight is switched off.
        The.gameLogic.gui.AnimateSpawnButton(BuildingSpawn, BuildingRole.WoodGenerator);
        yield return StartCoroutine(WaitForAnyBuildingAtSlotOrQueued(BuildingSpawn));
        The.gameLogic.gui.AnimateSpawnButton(BuildingSpawn, BuildingRole.WoodGenerator, false);

        // While the slot's building is being built or upgraded, the goal text is refreshed each
        // physics step with the remaining time. The null check ends the loop if the slot becomes
        // empty.
        while (BuildingSpawn.building != null && BuildingSpawn.building.IsConstructionOrUpgrading()) {
            The.ui.SetGoalUntranslated(string.Format(Localization.Localize("tut_step_01_dia_02"), BuildingSpawn.building.upgradeProcess.Left()), true);
            yield return new WaitForFixedUpdate();
        }

        // If the first building is not upgrading and is below level 2, the player is prompted. The
        // code then polls once a second for up to 20 s and moves on whether or not level 2 was
        // reached.
        if (BuildingSpawnFirst.building.state != Building.State.Upgrading && BuildingSpawnFirst.building.level < 2) {
            The.ui.SetGoal("hum_mis_03_ig_08_goa");
            yield return ShowDialog(new DialogConfig(hero, "hum_mis_03_in_05_vince", 3f));
            Timer timer = new Timer(20);
            while (BuildingSpawnFirst.building.level < 2 && !timer.IsEnded())
                yield return new WaitForSeconds(1f);
        }

        The.ui.SetGoal("hum_mis_03_ig_04_goa");
        yield return StartCoroutine(Tutorial2_UpgradeTier(hero, "hum_mis_02_ig_03_vince", "hum_mis_03_ig_04_goa"));

        // The RevoGirl UI hint is shown for 3 s only after the hero reaches MeetingPoint1, and
        // only if ShouldBuildRevoGirl agrees.
        yield return StartCoroutine(WaitForHeroAppearsAt(MeetingPoint1, 2.5f));
        if (ShouldBuildRevoGirl(true)) {
            yield return ShowDialog(new DialogConfig(girl, "hum_mis_03_in_07_nica", 3.2f));
            The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, true);
            yield return new WaitForSeconds(3f);
            The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, false);
        }
    }

    /// <summary>
    /// Spawns the closing cutscene's pair, called only from WinCondition. Disen has 1 HP and is
    /// invulnerable and frozen; Charlie has 10000 HP and a hidden health bar. Disen is turned
    /// toward Charlie only after Charlie exists.
    /// </summary>
    void Characters() {
        Disen = Spawn(MonsterKind.Disenergizer, Player.AgainstAll, DisenergizerSpawn, true, null, false);
        Disen.attackable.SetMaxHpCinematic(1);
        Disen.attackable.SetInvul();
        Disen.ai.Disable();
        Disen.StopMove();

        Charlie = Spawn(MonsterKind.Hammer, Player.HumanAlly, MeetingPoint, true, null, false);
        Charlie.healthBar.visible = false;
        Charlie.attackable.SetMaxHpCinematic(10000);
        Charlie.attackable.AutoHealSpeed = 50;
        Charlie.ai.Disable();
        Charlie.StartLookAtTarget(hero.attackable);
        Charlie.StopMove();

        Disen.StartLookAtTarget(Charlie.attackable);
    }

    /// <summary>
    /// Staged health script: lines play at 65% and 45% HP. At 25% the girl takes scripted control
    /// and retreats left, invulnerable, for at least 6 s. She rejoins the hero above 50% and gives
    /// control back above 65%. It then restarts, so the cycle repeats every time her health falls
    /// again.
    /// </summary>
    IEnumerator GirlHP() {
        yield return new WaitForSeconds(0.05f);
        yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.65f));
        yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_01", 2));
        yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.45f));
        yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_02", 2));
        yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.25f));

        girlScripted = true;
        girl.ai.Disable();
        girl.attackable.SetInvul();
        girl.StartMove(GraphDirection.Left);
        yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_03", 1.5f));
        yield return new WaitForSeconds(4.5f);
        girl.StopMove();
        girl.StartLookAtTarget(hero.attackable);
        yield return StartCoroutine(WaitForUnitHpMorePercent(girl.attackable, 0.5f));
        girl.ai.Enable();
        girl.Follow(hero.graphTraveler, 3);
        yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_04", 2));
        yield return StartCoroutine(WaitForUnitHpMorePercent(girl.attackable, 0.65f));
        // Undoes the invulnerability set for the retreat before girlScripted is cleared, so
        // GirlFollow can manage her again.
        girl.attackable.RestoreCategory();
        girlScripted = false;

        StartCoroutine(GirlHP());
    }


    IEnumerator LoseCondition() {
        // After the default lose check fires, a 3 s cinematic pause comes before Lose.
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true);
        yield return new WaitForSeconds(3f);
        Lose();
    }

    IEnumerator LoseCondition2() {
        yield return StartCoroutine(WaitForDeath(girl));
        The.ui.SetCinematicMode(true);
        // Not awaited, so the line plays during the 3 s pause instead of delaying Lose.
        ShowDialog(new DialogConfig(hero, "los_dia_01", 2));
        yield return new WaitForSeconds(3f);
        Lose();
    }

    IEnumerator WinCondition() {
        // On the default win check, the level clears the field and runs a scripted ending before
        // calling Win.
        yield return DefaultWinCondition();
        PreWin();
        Characters();
        MoveAllMonstersToLeft();
        yield return new WaitForSeconds(0.25f);
        The.ui.SetCinematicMode(true);
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_03_ou_01_vince", 2.5f));
        // Making this node a camera node and rebuilding the scroller graph before following
        // Charlie brings that node into the camera's graph for the ending.
        AdditionalCameraNode.NodeKind = NodeKind.Camera;
        The.gameLogic.cameraScroller.RebuildGraph();
        The.ui.CameraFollow(Charlie.transform, 4);
        The.ui.LockCamera();
        while (Vector3.Distance(Charlie.transform.position, hero.transform.position) > 4) {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_03_ou_02_vince", 3f));
        Disen.StartLookAtTarget(Charlie.attackable);
        yield return ShowDialog(new DialogConfig(girl, "hum_mis_03_ou_03_nica", 3f));
        Charlie.StartLookAtTarget(Disen.attackable);
        yield return new WaitForSeconds(0.5f);
        yield return ShowDialog(new DialogConfig(Charlie, "hum_mis_03_ou_04_ham", 3));
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_03_ou_05_vince", 2f));
        yield return ShowDialog(new DialogConfig(Disen, "*#^%$!", 1.5f));
        yield return new WaitForSeconds(0.5f);

        // Charlie's collapse is staged with the animator's Death flag, which is cleared again at
        // 320 so he gets back up.
        Disen.SpellContainer.Get(SpellKind.ChainLightning).Cast(Charlie.attackable);
        yield return new WaitForSeconds(0.1f);
        Charlie.animator.Death = true;
        yield return new WaitForSeconds(2f);
        yield return ShowDialog(new DialogConfig(girl, "hum_mis_03_ou_06_nica", 1.5f));
        ShowDialog(new DialogConfig(hero, "hum_mis_03_ou_07_vince", 3f));
        girlScripted = true;
        girl.ai.Disable();
        girl.SpellContainer.AllowNextSpell = false;

        // The grenade is unlocked and researched for this scene only, and the player gets 200 wood
        // and 200 crystal. The hero's grenade is then fired at Disen from code: Cast, then a touch
        // at Disen's graph position, then AllowAction.
        The.Players.Local.UnlockSpellForScene(SpellKind.Grenade, 1);
        The.Players.Local.ResearchSpell(SpellKind.Grenade, false);
        Spell spell = hero.SpellContainer.Get(SpellKind.Grenade);
        The.Players.Local[ResourceType.Wood] += 200;
        The.Players.Local[ResourceType.Crystal] += 200;
        spell.Cast(Disen.attackable);
        spell.ProcessGraphTouchInput(Disen.graphTraveler.graphPosition);
        spell.AllowAction();

        // Disen stays invulnerable until the grenade is on its way, so nothing can kill it earlier
        // in the cutscene.
        Disen.attackable.ClearInvul();
        yield return new WaitForSeconds(2.5f);
        Charlie.animator.Death = false;
        yield return new WaitForSeconds(1f);
        Charlie.StartLookAtTarget(hero.attackable);
        yield return new WaitForSeconds(0.5f);
        // The UFO spawns with AI off and heads to MeetingPoint. Once it is within 2 units, it gets
        // AI and casts StealUnit on Charlie.
        Tarelka = Spawn(MonsterKind.Ufo, Player.AgainstAll, UFOSpawn, true, null, false);
        Tarelka.attackable.SetMaxHpCinematic(25000);
        Tarelka.healthBar.visible = false;
        Tarelka.ai.Disable();
        Tarelka.SetTargetNode(MeetingPoint);
        yield return ShowDialog(new DialogConfig(Charlie, "hum_mis_03_ou_08_ham", 2f));
        girl.StartLookAtTarget(Tarelka.attackable);
        hero.StartLookAtTarget(Tarelka.attackable);
        yield return ShowDialog(new DialogConfig(Charlie, "hum_mis_03_ou_09_ham", 2f));
        Charlie.StartLookAtTarget(Tarelka.attackable);
        ShowDialog(new DialogConfig(Charlie, "hum_mis_03_ou_09_ham2", 2f));
        yield return StartCoroutine(WaitForUnitAppearsAt(Tarelka, MeetingPoint, 2f));
        yield return new WaitForSeconds(1f);
        Tarelka.ai.Enable();
        Tarelka.SpellContainer.Get(SpellKind.StealUnit).Cast(Charlie.attackable);
        girl.SpellContainer.AllowNextSpell = true;
        girl.ai.Enable();
        yield return new WaitForSeconds(2.5f);
        ShowDialog(new DialogConfig(hero, "hum_mis_03_ou_10_vince", 2f));
        // Walks the hero right each frame until it is within 2 units of MeetingPoint, then waits
        // for Charlie's death.
        while (Vector3.Distance(MeetingPoint.transform.position, hero.transform.position) > 2) {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        yield return StartCoroutine(WaitForDeath(Charlie));
        hero.attackable.AddHP(10000);
        The.ui.ClearGoal();
        yield return new WaitForSeconds(0.3f);
        // Final beat: the scene fades to black over 4 s while the hero is cut off its graph and
        // falls, and the UFO flies off right. Win follows 4.5 s later.
        StartCoroutine(SetNight(4, new Color(0f, 0f, 0f)));
        hero.ai.Disable();
        hero.SpellContainer.AllowNextSpell = false;
        hero.graphTraveler.Detach();
        hero.animator.Death = true;
        Tarelka.ai.Disable();
        Tarelka.StartMove(GraphDirection.Right);
        yield return new WaitForSeconds(4.5f);
        Win();
    }
}
