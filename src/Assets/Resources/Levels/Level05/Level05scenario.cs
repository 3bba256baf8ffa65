/*
 * Runs an escort level in which a small RevoGirl on the HumanAlly side follows the hero. The intro
 * dialog starts once the hero is within 3 units of her. GirlHP makes her run to MeetingPoint when
 * hurt and return once healed, restarting itself after each cycle. GirlFollow restarts itself
 * every few seconds and speeds her up when she lags behind. The public GirlRun flag is set by
 * GirlHP and read by GirlFollow, so catching up never overrides fleeing. Win and lose rely on the
 * default conditions.
 */
using Cyrivan;
using System;
using System.Collections;
using UnityEngine;

internal class Level05scenario : Tutorial
{
    public Node HeroSpawn;

    public Node SpawnPoint;

    public Node SpawnPoint1;

    public Node SpawnPoint2;

    public Node SpawnPoint3;

    public Node MeetingPoint;

    public Node GirlSpawn;

    public Node MonsterSpawn;

    public Node MonsterSpawn1;

    public Node MonsterSpawn2;

    public Node MonsterSpawn3;

    public AudioClip helloSound;

    public Texture2D PlayIccon;

    public bool GirlRun;

    private Monster girl;

    protected override void StartScenario()
    {
        SpawnHero(Player.Human, HeroSpawn);
        StartCoroutine(LittleGirl());
        StartCoroutine(MainScenario());
        StartCoroutine(LoseCondition());
        StartCoroutine(WinCondition());
    }

    private IEnumerator MainScenario()
    {
        The.ui.SetCinematicMode(true, false);
        // The RevoGirlSmall waited for here is the girl from LittleGirl, which is started earlier
        // in the same frame.
        yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.RevoGirlSmall, 3f));
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
		{
		    new DialogConfig(girl, "hum_mis_05_in_01_kid", 3f, null, "start", false),
		    new DialogConfig(NativeScenario.hero, "hum_mis_05_ig_01_vince", 4.5f, null, "start", false)
	    }));

        The.ui.SetCinematicMode(false, false);
        StartCoroutine(GirlFollow());
        The.ui.SetGoal("tut_step_07R_goa_02", new object[0]);
        yield return new WaitForSeconds(10f);
        // The HeroHP helper starts only when Healing.wereUsed is false; the tier-upgrade tutorial
        // is yielded on and runs in every case.
        if (!Healing.wereUsed)
        {
            StartCoroutine(HeroHP(true));
        }
        yield return StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_02_ig_03_vince", "tut_step_07R_goa_02"));        
    }

    private IEnumerator LittleGirl()
    {
        // The girl gets a cinematic max HP of 300000, auto-heals at 50, has AI and spells off and
        // a hidden health bar, and follows the hero at 1.5.
        girl = Spawn(MonsterKind.RevoGirlSmall, Player.HumanAlly, GirlSpawn, false, null, true);
        GirlRun = false;
        girl.graphTraveler.SetSpeed(1.5f);
        girl.SpellContainer.AllowNextSpell = false;
        girl.attackable.SetMaxHpCinematic(300000f);
        girl.attackable.AutoHealSpeed = 50f;
        girl.ai.Disable();
        girl.healthBar.visible = false;
        girl.Follow(NativeScenario.hero.graphTraveler, 1.5f);
        StartCoroutine(GirlHP());
        yield break;
    }

    private IEnumerator GirlHP()
    {
        yield return new WaitForSeconds(0.5f);
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }
        // The 0.9999999 threshold makes almost any damage trigger the flight: losing 1 HP out of
        // 300000 gives about 0.9999967, which is already below it.
        yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.9999999f));
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }
        // GirlRun is set before she leaves so that GirlFollow stops adjusting her speed;
        // Random.Range(0, 2) returns 0 or 1, so each of the two lines has an even chance.
        GirlRun = true;
        girl.Unfollow();
        girl.graphTraveler.SetSpeed(2.5f);
        if (UnityEngine.Random.Range(0, 2) == 1)
        {
            ShowDialog(new DialogConfig(girl, "gir_hp_dia_05", 2f, null, null, false), false);
        }
        else
        {
            ShowDialog(new DialogConfig(girl, "gir_hp_dia_06", 2f, null, null, false), false);
        }        
        // She stays invulnerable from here on and heads for MeetingPoint; after 10 seconds she
        // stops and faces the hero, if the hero is alive.
        girl.attackable.SetInvul();
        girl.SetTargetNode(MeetingPoint);
        yield return new WaitForSeconds(10f);
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }
        girl.StopMove();
        if (Monster.IsAlive(NativeScenario.hero))
        {
            girl.StartLookAtTarget(NativeScenario.hero.attackable);
        }        
        yield return new WaitForSeconds(1f);
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }        
        // She rejoins only after healing above 99.9 percent, and every wait is followed by a
        // liveness check that ends the cycle if she has died.
        yield return StartCoroutine(WaitForUnitHpMorePercent(girl.attackable, 0.999f));
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }
        if (UnityEngine.Random.Range(0, 2) == 1)
        {
            yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_07", 2f, null, null, false), false);
        }
        else
        {
            yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_08", 2f, null, null, false), false);
        }
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }
        GirlRun = false;
        girl.graphTraveler.SetSpeed(1.5f);
        if (Monster.IsAlive(NativeScenario.hero))
        {
            girl.Follow(NativeScenario.hero.graphTraveler, 1.5f);
        }
        // After she is back with the hero, there are 30 more seconds before she becomes vulnerable
        // again, and a fresh GirlHP coroutine starts the next cycle.
        yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.RevoGirlSmall, 3f));
        yield return new WaitForSeconds(30f);
        if (!Monster.IsAlive(girl))
        {
            yield break;
        }        
        girl.attackable.RestoreCategory();
        StartCoroutine(GirlHP());
    }  

    private IEnumerator GirlFollow()
    {
        // When the girl exists, is more than 2 units away and is not fleeing, she moves at 3.5
        // until within 3 units of the hero, then drops back to 1.5.
        if (girl != null && Vector3.Distance(NativeScenario.hero.transform.position, girl.transform.position) > 2f && !GirlRun)
        {
            girl.graphTraveler.SetSpeed(3.5f);
            yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.RevoGirlSmall, 3f));
            girl.graphTraveler.SetSpeed(1.5f);
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }
        yield return new WaitForSeconds(2f);
        // Each pass ends by starting a new copy of itself, so the check repeats about every 3
        // seconds for the rest of the level.
        StartCoroutine(GirlFollow());
    }

    private IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        The.ui.SetCinematicMode(true, false);
        yield return new WaitForSeconds(3f);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        // After DefaultWinCondition, the goal is cleared and monsters are sent right while the
        // three closing lines play; resources are collected 1.5 seconds before Win.
        yield return DefaultWinCondition();
        PreWin();
        The.ui.ClearGoal();
        The.ui.SetCinematicMode(true, false);
        MoveAllMonstersToRight();
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
		{
		    new DialogConfig(NativeScenario.hero, "hum_mis_05_ou_01_vince", 3f, null, "end", false),
		    new DialogConfig(girl, "hum_mis_05_ou_02_kid", 2f, null, "end", false),
		    new DialogConfig(NativeScenario.hero, "hum_mis_05_ou_04_vince", 2.5f, null, "end", false)
	    }));

        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        Win();
    }
}
