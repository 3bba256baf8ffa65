/*
 * Mission script that auto-researches, spawns the human hero and then drives a short spawn
 * sequence from a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RalrizoScenario : NativeScenario
{
    public Node weaponDrop;
    public Transform weaponPrefab;

    protected override void StartScenario()
    {
        DevSetup.AutoResearch();
        SpawnHero(Player.Human);
        StartCoroutine(MainScenario());
    }

    IEnumerator MainScenario()
    {
        var can1 = new WaveInfo(MonsterKind.AlienWithGun, The.Players.Computer);
        var can2 = new WaveInfo(MonsterKind.EntBoss, The.Players.Computer);
        var can3 = new WaveInfo(MonsterKind.Ent, The.Players.Computer);
        var can4 = new WaveInfo(MonsterKind.ScorpionBoss, The.Players.Computer);
        var can5 = new WaveInfo(MonsterKind.Scorpion, The.Players.Computer);

        var can6 = new WaveInfo(MonsterKind.Mastadont, The.Players.Computer);

        var alien = new WaveInfo(MonsterKind.RevoGirl, The.Players.Human);
        var alien2 = new WaveInfo(MonsterKind.Airship, The.Players.Human);

        // Only the Mastadont wave is spawned here, and level: 1 fixes its monster level.
        SpawnWave(can6, 0, 1, 1, level: 1);
        yield return new WaitForSeconds(1);

        // The loop runs once, so the coroutine finishes about three seconds after the spawn (1 s
        // plus 2 s).
        for (int i = 0; i < 1; i++)
        {
            yield return new WaitForSeconds(2f);
        }
    }
}
