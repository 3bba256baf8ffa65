/*
 * Runs a level in which the hero must protect a slow HumanAlly SawMachineCrystal while computer
 * forces stand in the way. The intro shows a neutral Atara that walks off to the right and is
 * destroyed, so no companion stays. After the intro, Creep1 spawns seven enemies at once and
 * SawCrystal sends the crystal toward MeetingPoint1. SawCrystal starts SawCrystalDeath first, so
 * the crystal dropping under 3% HP loses the level. WinCondition walks the hero to MeetingPoint
 * and plays a closing dialog before Win.
 */
using System.Collections;
using UnityEngine;

internal class Level23scenario : NativeScenario
{
    public Node HeroSpawn;

    public Node MeetingPoint;

    public Node MeetingPoint1;

    public Node MeetingPoint2;

    public Node MonsterSpawn;

    public Node MonsterSpawn1;

    public Node MonsterSpawn2;

    public Node MonsterSpawn3;

    public Node Spawn1;

    public Node Spawn2;

    public Node Spawn3;

    public AudioClip helloSound;

    private Monster Atara1;

    /// <summary>
    /// Set by SawCrystal before SawCrystalDeath starts, which reads it throughout.
    /// </summary>
    private Monster SawCrystal1;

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
        Atara1 = Spawn(MonsterKind.Atara, Player.Neutral, MeetingPoint2);
        Atara1.attackable.SetMaxHpCinematic(2500f);
        Atara1.attackable.AutoHealSpeed = 50f;
        Atara1.graphTraveler.SetSpeed(3.5f);
        Atara1.ai.Disable();
        Atara1.Follow(hero.graphTraveler, 3f);
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[1]
        {
            new DialogConfig(Atara1, "hum_mis_23_in_01_atara", 3.5f, null, "start")
        }));
        // Atara's AI is turned back on and it walks right during the hero's lines, then it is
        // destroyed once they end.
        Atara1.ai.Enable();
        Atara1.StartMove(GraphDirection.Right);
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[2]
        {
            new DialogConfig(hero, "hum_mis_23_in_02_vince", 3.5f, null, "start"),
            new DialogConfig(hero, "hum_mis_23_in_03_vince", 6.5f, null, "start")
        }));
        Atara1.Destroy();
        yield return new WaitForSeconds(1f);
        The.ui.SetCinematicMode(false);
        The.ui.SetGoal("hum_mis_23_ig_01_goa");
        StartCoroutine(Creep1());
        StartCoroutine(SawCrystal());
    }

    private IEnumerator SawCrystal()
    {
        // The cast gives null the Node type for overload selection. The crystal's next-spell flag
        // is then turned off and its speed set to 0.5.
        SawCrystal1 = Spawn(MonsterKind.SawMachineCrystal, Player.HumanAlly, (Node)null);
        SawCrystal1.SpellContainer.AllowNextSpell = false;
        SawCrystal1.graphTraveler.SetSpeed(0.5f);
        SawCrystal1.SetTargetNode(MeetingPoint1);
        // The death watcher starts before the crystal moves, so it covers the whole trip as well
        // as the time after arrival.
        StartCoroutine(SawCrystalDeath());
        // Arrival is tested with a range of 2. After it, the crystal is made invulnerable, given
        // auto-heal 50, has its health bar hidden and is stopped.
        yield return StartCoroutine(WaitForUnitAppearsAt(SawCrystal1, MeetingPoint1, 2f));
        SawCrystal1.attackable.SetInvul();
        SawCrystal1.attackable.AutoHealSpeed = 50f;
        SawCrystal1.healthBar.visible = false;
        SawCrystal1.StopMove();
        SawCrystal1.ai.Disable();
        // The goal is empty while the two lines play and is set again half a second after them.
        The.ui.SetGoal(string.Empty);
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_23_ig_01_vince", 2.5f, null, "crystal"), false);
        yield return ShowDialog(new DialogConfig(hero, "hum_mis_23_ig_02_vince", 4.5f, null, "crystal"), false);
        yield return new WaitForSeconds(0.5f);
        The.ui.SetGoal("tut_step_07R_goa_02");
    }

    private IEnumerator LoseCondition()
    {
        yield return StartCoroutine(DefaultLoseCondition());
        yield return new WaitForSeconds(3f);
        Lose();
    }

    private IEnumerator SawCrystalDeath()
    {
        // Waits for HP under 3% of maximum, for example below 3 of 100. It then freezes the
        // crystal, shows its death and calls Lose 3.5 seconds later.
        yield return StartCoroutine(WaitForUnitHpLessPercent(SawCrystal1.attackable, 0.03f));
        The.ui.SetCinematicMode(true);
        SawCrystal1.StopMove();
        SawCrystal1.ai.Disable();
        The.ui.CameraFollow(SawCrystal1.transform, 30f, 0f);
        yield return new WaitForSeconds(1.5f);
        SawCrystal1.animator.Death = true;
        The.ui.SetGoal("los_goa_01");
        yield return new WaitForSeconds(2f);
        Lose();
    }

    private IEnumerator WinCondition()
    {
        yield return DefaultWinCondition();
        PreWin();
        // Monsters are sent right here, and the hero is then walked right to MeetingPoint.
        MoveAllMonstersToRight();
        The.ui.SetCinematicMode(true);
        GameLogic.CollectAllResources();
        yield return new WaitForSeconds(1.5f);
        // Moves the hero one step per frame until it is within 5 units of MeetingPoint or hero is
        // null.
        while (hero != null && Vector3.Distance(hero.transform.position, MeetingPoint.transform.position) > 5f)
        {
            The.Players.Local.MoveHero(GraphDirection.Right);
            yield return null;
        }
        yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[2]
        {
            new DialogConfig(hero, "hum_mis_23_ou_01_vince", 3f, null, "start"),
            new DialogConfig(hero, "hum_mis_23_ou_02_vince", 3.5f, null, "start")
        }));
        yield return new WaitForSeconds(1f);
        Win();
    }

    private IEnumerator Creep1()
    {
        // All seven enemies are spawned in the same frame, and the coroutine ends without waiting.
        Spawn(MonsterKind.ElfArcherBoss, Player.Computer, MonsterSpawn, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn1, true, null, true);
        Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2, true, null, true);
        Spawn(MonsterKind.Druid, Player.Computer, MonsterSpawn3, true, null, true);
        Spawn(MonsterKind.EagleSmall, Player.Computer, Spawn1, true, null, true);
        Spawn(MonsterKind.Eagle, Player.Computer, Spawn2, true, null, true);
        Spawn(MonsterKind.EagleSmall, Player.Computer, Spawn3, true, null, true);
        yield break;
    }
}
