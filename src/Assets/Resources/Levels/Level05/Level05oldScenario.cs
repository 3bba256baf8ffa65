/*
 * Runs a base-defence level. A camera tour and a 30-second countdown come first, then the enemy
 * attack. The level is won when no computer units remain and lost when the human Main building
 * falls or DefaultLoseCondition completes. StartScenario also grants RevoGirl and Hammer build
 * spells, and each unit they create is set up by MonsterDelegate. Two endless tunnel coroutines
 * switch the hero's combat state on and off as it passes pairs of nodes. WinCondition is started
 * only from Timer, so victory is checked only after the countdown and its four dialog lines.
 */
using System.Collections;
using UnityEngine;

internal class Level05oldScenario : Tutorial
{
    public Node HeroSpawn;

    public Node TunnelPoint;

    public Node TunnelPoint1;

    public Node TunnelPoint2;

    public Node TunnelPoint3;

    public Node UnitCamera;

    public Node MonsterSpawn1;

    public Node MonsterSpawn2;

    public Node MonsterSpawn3;

    public AudioClip helloSound;

    public Texture2D PlayIccon;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(LoseCondition2());
        StartCoroutine(TunnelScenario());
        StartCoroutine(TunnelScenario2());
        StartCoroutine(Tutorial_LearnJetPack(NativeScenario.hero));
        if (!Healing.wereUsed)
        {
            StartCoroutine(HeroHP());
        }
        else
        {
            StartCoroutine(HeroHP());
        }
        // Fog is turned off for the local player, so the whole map is visible from the start.
        The.Players.Local.Vision.DisableFog();
        The.Players.Local.UnlockMonsterForScene(MonsterKind.RevoGirl, 1);
        // The spell's level is the player's MonsterLevel entry for that kind, cast to int, and
        // MonsterDelegate is passed so that every unit built this way gets the same stationary
        // setup.
        The.Players.Local.AddMonsterBuildSpell(MonsterKind.RevoGirl, (int)The.Players.Local.MonsterLevel[MonsterKind.RevoGirl], SpellKind.BuildUnitOnSlot, false, new UnitBuildSpell.MonsterSpawnDelegate(MonsterDelegate));
        The.Players.Local.UnlockMonsterForScene(MonsterKind.Hammer, 1);
        The.Players.Local.AddMonsterBuildSpell(MonsterKind.Hammer, (int)The.Players.Local.MonsterLevel[MonsterKind.Hammer], SpellKind.BuildUnitOnSlot, false, new UnitBuildSpell.MonsterSpawnDelegate(MonsterDelegate));
    }

    /// <summary>
    /// With AllowMove false, units built from the spells stay where they were placed while their
    /// simple AI is running.
    /// </summary>
    private void MonsterDelegate(Monster monster)
    {
        monster.SetSimpleAi();
        monster.ai.AllowMove = false;
        monster.ai.Enable();
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        The.ui.SetGoal("Reinforce your base and place your combat units", new object[0]);
        // A computer Scorpion at UnitCamera is frozen, made invulnerable and hidden, and used only
        // as a camera anchor and a vision source; it is destroyed 250 seconds after the cinematic
        // ends.
        Monster unitCamera = Spawn(MonsterKind.Scorpion, Player.Computer, UnitCamera, true, null, true);
        unitCamera.ai.Disable();
        unitCamera.StopMove();
        unitCamera.attackable.SetInvul();
        unitCamera.attackable.HideForced();
        Building humanMain = The.gameLogic.FindAnyBuilding(Player.Human, BuildingRole.Main);
        // The camera stays 1 second on the human Main building, then 13 seconds on the hidden
        // anchor, before it returns to the hero.
        The.ui.CameraFollow(humanMain.transform, 30f, 0f);
        The.ui.LockCamera();
        yield return new WaitForSeconds(1f);
        The.ui.UnlockCamera();
        The.ui.CameraFollow(unitCamera.transform, 7f, 0f);
        The.ui.LockCamera();
        yield return new WaitForSeconds(13f);
        The.ui.UnlockCamera();
        The.ui.CameraFollowHero(NativeScenario.hero, 1f, 2f);
        The.Players.Human.Vision.UpdateVision(unitCamera.transform, 10f);
        The.ui.SetCinematicMode(false, false);
        // The countdown runs as its own coroutine while this one goes on waiting out the anchor's
        // 250 seconds.
        StartCoroutine(Timer());
        yield return new WaitForSeconds(250f);
        unitCamera.Destroy();
    }

    private IEnumerator Timer()
    {
        // The goal text is rewritten once a second with timer.Left() under the "{0:0}" format, so
        // for example 29.6 seconds left shows as "30".
        Timer timer = new Timer(30f);
        while (!timer.IsEnded())
        {
            The.ui.SetInstantGoal("[FF0000]{0:0} seconds[-] till enemy arrival\nReinforce your base and place your combat units", new object[]
		{
		    timer.Left()
		});
            yield return new WaitForSeconds(1f);
        }
        The.ui.SetGoal("Guard your base from incoming enemy forces", new object[0]);
        // Each line yields, so the four lines play one after another before the win watcher
        // starts.
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "Incoming attack! Men, take your positions!", 2f, null, null, false), false);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "We need to defend this camp no matter what!", 2f, null, null, false), false);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "Battle horns..? Are you serious??", 2f, null, null, false), false);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "Lets see if our strategy will hold them!", 2f, null, null, false), false);
        StartCoroutine(WinCondition());
    }

    private IEnumerator TunnelScenario()
    {
        // Loops forever. Reaching TunnelPoint restores the hero's category, allows spells and
        // enables its AI, and reaching TunnelPoint1 makes it invulnerable, blocks spells and
        // disables the AI again.
        while (true)
        {
            yield return StartCoroutine(WaitForHeroAppearsAt(TunnelPoint, 1f));
            NativeScenario.hero.attackable.RestoreCategory();
            NativeScenario.hero.SpellContainer.AllowNextSpell = true;
            NativeScenario.hero.ai.Enable();
            yield return StartCoroutine(WaitForHeroAppearsAt(TunnelPoint1, 1f));
            NativeScenario.hero.attackable.SetInvul();
            NativeScenario.hero.SpellContainer.AllowNextSpell = false;
            NativeScenario.hero.ai.Disable();
        }
    }

    private IEnumerator TunnelScenario2()
    {
        // Same toggle as TunnelScenario, but here TunnelPoint3 switches the hero on and
        // TunnelPoint2 switches it off.
        while (true)
        {
            yield return StartCoroutine(WaitForHeroAppearsAt(TunnelPoint3, 1f));
            NativeScenario.hero.attackable.RestoreCategory();
            NativeScenario.hero.SpellContainer.AllowNextSpell = true;
            NativeScenario.hero.ai.Enable();
            yield return StartCoroutine(WaitForHeroAppearsAt(TunnelPoint2, 1f));
            NativeScenario.hero.attackable.SetInvul();
            NativeScenario.hero.SpellContainer.AllowNextSpell = false;
            NativeScenario.hero.ai.Disable();
        }
    }

    /// <summary>
    /// This is one of two independent lose paths: losing the human Main building plays a line and
    /// then calls Lose.
    /// </summary>
    private IEnumerator LoseCondition()
    {
        yield return WaitForBuildingDestruction(Player.Human, BuildingRole.Main);
        The.ui.SetCinematicMode(true, false);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "Our base is lost! Everyone retreat!", 2.5f, null, null, false), false);
        Lose();
    }

    private IEnumerator LoseCondition2()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        yield return StartCoroutine(WaitForNoUnits(Player.Computer));
        The.ui.SetCinematicMode(true, false);
        // Resources are collected and the goal cleared before the closing line; the hero is made
        // invulnerable right before Win.
        GameLogic.CollectAllResources();
        The.ui.ClearGoal();
        yield return new WaitForSeconds(1f);
        yield return ShowDialog(new DialogConfig(NativeScenario.hero, "I think that was the last wave.", 1.5f, null, null, false), false);
        yield return new WaitForSeconds(1f);
        NativeScenario.hero.attackable.SetInvul();
        Win();
    }
}
