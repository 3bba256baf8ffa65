/*
 * Runs the fourth level as several coroutines that StartScenario launches together. These are a
 * scripted opening walk and a tutorial for destroying and rebuilding a building, a cutscene that
 * begins once the human player has a Hammer, a fixed set of computer creeps, and separate lose and
 * win watchers. They share state only through the scene objects under The, the static
 * NativeScenario.hero and the Mother field. The only Hammer spawn in this file is the wave at the
 * end of MainScenario, so the cutscene in WaitForAnyHammer normally starts after the tutorial
 * ends.
 */
using Cyrivan;
using System.Collections;
using UnityEngine;

internal class Level04scenario : Tutorial
{
    public Node HeroSpawn;

    public Node MeetingPoint;

    public Node MonsterSpawn;

    public Node MonsterSpawn1;

    public Node MonsterSpawn2;

    public Node MonsterSpawn3;

    public Node MastaPlayPoint1;

    public Node MastaPlayPoint2;

    public Node GirlSpot;

    public Node CreepSpawn;

    public Node CreepSpawn1;

    public Node CreepSpawn2;

    public Node CreepSpawn3;

    public Node CreepSpawn4;

    public Node CreepSpawn5;

    public Node CreepSpawn6;

    public Node CreepSpawn7;

    public Node CreepSpawn8;

    public Node TrapPoint;

    public AudioClip Lightning;

    public BuildingSpawn BuildingSpawn;

    public BuildingSpawn DestroyBuildingTutorialSpawn;

    private Monster Mother;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        // HeroHP gets true only when Healing.wereUsed is false; what the flag changes lives inside
        // HeroHP.
        if (!Healing.wereUsed)
        {
            StartCoroutine(HeroHP(true));
        }
        else
        {
            StartCoroutine(HeroHP());
        }
        // All five coroutines start in the same frame and run side by side; none of them waits for
        // another here.
        StartCoroutine(MainScenario());
        StartCoroutine(Creep1());
        StartCoroutine(LoseCondition());
        StartCoroutine(WaitForAnyHammer());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        // Walks the hero right one frame at a time until it is within 5 units of the tutorial
        // spawn; the loop also ends if the hero no longer exists.
        while (NativeScenario.hero != null && Vector3.Distance(NativeScenario.hero.transform.position, DestroyBuildingTutorialSpawn.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
        {
		    new DialogConfig(NativeScenario.hero, "hum_mis_04_in_01_vince", 3f, null, "dialog01", false),
		    new DialogConfig(NativeScenario.hero, "hum_mis_04_in_02_vince", 3f, null, "dialog01", false)
	    }));

        // Cinematic mode is off during the tutorial because it needs the player to open build mode
        // and press buttons; it comes back on for the Hammer wave.
        The.ui.SetCinematicMode(false, false);
        yield return StartCoroutine(DestroyBuildingTutorial());
        The.ui.SetCinematicMode(true, false);
        yield return StartCoroutine(SpawnWave(MonsterKind.Hammer, Player.Human, 1f, 6));
    }

    private IEnumerator DestroyBuildingTutorial()
    {
        // A duration of 1000 seconds keeps the prompt on screen until it is closed explicitly at
        // the end of each step.
        SimpleDialog dialog = Dialogs.MakeSimple(new DialogConfig(NativeScenario.hero, "hum_mis_04_destroy_tutorial", 1000f));
        The.gameLogic.gui.AnimateBuildIcon(true, true);
        // Each wait loop here polls once per frame with no timeout, so the tutorial waits as long
        // as the player takes.
        while (The.ui.uiStatus != UIStatus.BuildingMode)
        {
            yield return null;
        }
        The.gameLogic.gui.AnimateBuildIcon(false, true);
        The.gameLogic.gui.AnimateSpawnDestroyButton(DestroyBuildingTutorialSpawn, true, true);
        // The spawn's building turning null marks the destruction step as done.
        while (DestroyBuildingTutorialSpawn.building != null)
        {
            yield return null;
        }
        The.gameLogic.gui.AnimateSpawnDestroyButton(DestroyBuildingTutorialSpawn, false, true);
        dialog.Close();
        dialog = Dialogs.MakeSimple(new DialogConfig(NativeScenario.hero, "hum_mis_04_destroy_buildnew", 1000f));
        The.gameLogic.gui.AnimateSpawnButton(DestroyBuildingTutorialSpawn, BuildingRole.WoodGenerator, true, true);
        // The prompt highlights WoodGenerator, but this loop ends as soon as any building stands
        // on the spawn.
        while (DestroyBuildingTutorialSpawn.building == null)
        {
            yield return null;
        }
        The.gameLogic.gui.AnimateSpawnButton(DestroyBuildingTutorialSpawn, BuildingRole.WoodGenerator, false, true);
        dialog.Close();
    }

    private IEnumerator WaitForAnyHammer()
    {
        // Blocks until the human player owns at least one Hammer, which is then the unit the
        // scripted death is staged on.
        yield return StartCoroutine(WaitForUnitAppears(Player.Human, MonsterKind.Hammer));
        Monster HammerOne = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.Hammer);
        HammerOne.healthBar.visible = false;
        The.Players.Human.Vision.UpdateVision(HammerOne.transform, 7f);
        // Following with 30f, 0f and then locking keeps the camera on the Hammer, so the player
        // cannot pan away during the scene.
        The.ui.CameraFollow(HammerOne.transform, 30f, 0f);
        The.ui.LockCamera();
        yield return new WaitForSeconds(0.5f);
        ShowDialog(new DialogConfig(HammerOne, "hum_mis_04_in_04_hammer", 3.5f));
        yield return new WaitForSeconds(1.7f);
        The.ui.CameraFollow(NativeScenario.hero.transform, 1f, 2f);
        yield return new WaitForSeconds(3f);

        // Mother is a hidden, invulnerable human-side Atara whose only role is to play the casting
        // animation at HammerOne; it is destroyed after the following dialog.
        Mother = Spawn(MonsterKind.Atara, Player.Human, null, true, null, true);
        Mother.attackable.SetInvul();
        Mother.attackable.HideForced();
        Mother.healthBar.visible = false;
        Mother.animator.Shooting(SpellKind.GlobalLightning, true, HammerOne.attackable);
        // The lightning itself is cast as Player.Computer, and the short waits afterwards let the
        // hit land before the death animation and the change of owner.
        Cast(SpellKind.ChainLightning, Player.Computer, HammerOne.attackable, false);
        PlayAudio(Lightning);
        yield return new WaitForSeconds(0.05f);
        HammerOne.animator.Death = true;
        yield return new WaitForSeconds(0.05f);
        HammerOne.StopMove();
        // After this HammerOne belongs to the neutral player, and its AI is turned off as well, so
        // the searches below that filter by Player.Human are not expected to return it.
        HammerOne.SetPlayer(The.Players.GetPlayer(Player.Neutral));
        yield return new WaitForSeconds(0.25f);
        HammerOne.ai.Disable();
        HammerOne.animator.Death = true;
        yield return new WaitForSeconds(0.25f);

        // Freezes every remaining human Hammer, one per 0.05 s, for the dialog; their AI is
        // switched back on only after the hero's scripted walk.
        foreach (var monster in The.Cells.FindAllMonsters(Player.Human, MonsterKind.Hammer))
        {
            monster.monster.ai.Disable();
            monster.monster.StopMove();
            yield return new WaitForSeconds(0.05f);
        }

        yield return new WaitForSeconds(2f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
		{
		    new DialogConfig(NativeScenario.hero, "hum_mis_04_in_05_vince", 2f, null, "start", false),
		    new DialogConfig(NativeScenario.hero, "hum_mis_04_in_06_vince", 3f, null, "start", false)
	    }));

        Mother.Destroy();
        // The Hammers first face the hero, then face HammerTwo while it speaks, then turn back to
        // the hero two seconds later.
        foreach (var monster in The.Cells.FindAllMonsters(Player.Human, MonsterKind.Hammer))
        {
            monster.monster.StartLookAtTarget(NativeScenario.hero.attackable);
        }
        Monster HammerTwo = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.Hammer);
        The.ui.CameraFollow(HammerTwo.transform, 1f, 2f);
        The.Players.Human.Vision.UpdateVision(HammerTwo.transform, 7f);
        The.ui.CameraFollow(HammerTwo.transform, 30f, 0f);
        HammerTwo.animator.Idle = true;
        ShowDialog(new DialogConfig(HammerTwo, "hum_mis_04_in_07_hammer", 2.5f));
        foreach (var monster in The.Cells.FindAllMonsters(Player.Human, MonsterKind.Hammer))
        {
            monster.monster.StartLookAtTarget(HammerTwo.attackable);
        }
        yield return new WaitForSeconds(2f);
        foreach (var monster in The.Cells.FindAllMonsters(Player.Human, MonsterKind.Hammer))
        {
            monster.monster.StartLookAtTarget(NativeScenario.hero.attackable);
        }
        HammerTwo.StopLookAt();
        The.ui.UnlockCamera();
        The.ui.CameraFollowHero(NativeScenario.hero, 1f, 2f);
        yield return new WaitForSeconds(1.5f);
        ShowDialog(new DialogConfig(NativeScenario.hero, "hum_mis_04_in_08_vince", 3f));
        // For 3 seconds the script keeps walking the hero right each frame before control is
        // handed back.
        Timer timer = new Timer(3f);

        while (!timer.IsEnded())
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        foreach (var monster in The.Cells.FindAllMonsters(Player.Human, MonsterKind.Hammer))
        {
            monster.monster.ai.Enable();
        }
        The.ui.SetCinematicMode(false, false);
        The.ui.SetGoal("tut_step_07R_goa_02");
        yield return new WaitForSeconds(5f);       

        // HammerOne's body stays in the scene for 5 seconds after control returns and is removed
        // only here.
        HammerOne.Destroy();
        
        // The jetpack tutorial and, 10 seconds later, the tier-upgrade tutorial run as separate
        // coroutines; this one ends without waiting for either.
        StartCoroutine(Tutorial_LearnJetPack(NativeScenario.hero));

        yield return new WaitForSeconds(10f);
        StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_02_ig_03_vince", "tut_step_07R_goa_02"));
    }

    private IEnumerator LoseCondition()
    {
        // After DefaultLoseCondition finishes, the scene stays in cinematic mode for 3 seconds
        // before Lose.
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        // After PreWin, monsters are sent right and the hero is walked right until within 5 units
        // of BuildingSpawn, where the closing scene plays.
        MoveAllMonstersToRight();
        The.ui.ClearGoal();
        The.ui.SetCinematicMode(true, false);
        while (Vector3.Distance(BuildingSpawn.transform.position, NativeScenario.hero.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        // Nica is spawned for the outro on the neutral side at GirlSpot and trails the hero at
        // distance 3 while the three closing lines play.
        Monster nica = Spawn(MonsterKind.RevoGirl, Player.Neutral, GirlSpot, false, null, false);
        nica.Follow(NativeScenario.hero.graphTraveler, 3f);
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
		{
		    new DialogConfig(nica, "hum_mis_04_ou_01_nica", 3.5f, null, "end", false),
		    new DialogConfig(NativeScenario.hero, "hum_mis_04_ou_02_vince", 5f, null, "end", false),
		    new DialogConfig(nica, "hum_mis_04_ou_03_nica", 2f, null, "end", false)
	    }));

        yield return new WaitForSeconds(1f);
        Win();
    }

    private IEnumerator Creep1()
    {
        // All nine computer units appear in the first frame at their own CreepSpawn nodes; the
        // yield break only makes this a coroutine, and nothing waits on it.
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, CreepSpawn, true, null, true);
        Spawn(MonsterKind.ScorpionSmall, Player.Computer, CreepSpawn1, true, null, true);
        Spawn(MonsterKind.Scorpion, Player.Computer, CreepSpawn2, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, CreepSpawn3, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, CreepSpawn4, true, null, true);
        Spawn(MonsterKind.MastadontSmall, Player.Computer, CreepSpawn5, true, null, true);
        Spawn(MonsterKind.MastadontSmall, Player.Computer, CreepSpawn6, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, CreepSpawn7, true, null, true);
        Spawn(MonsterKind.Mastadont, Player.Computer, CreepSpawn8, true, null, true);
        yield break;
    }
}
