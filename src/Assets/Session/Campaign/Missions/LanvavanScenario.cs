/*
 * Mission pairing a nature-race human with a human-race computer. On start it respawns the human
 * hero, auto-researches and launches the scripted spawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LanvavanScenario : NativeScenario
{
    public Node node1;
    public Node node2;
    public Transform DialogPrefab;

    public override InitialProgress HumanPlayer { get { return DevSetup.NatureRace; } }
    public override InitialProgress ComputerPlayer { get { return DevSetup.HumanRace; } }

    protected override void StartScenario()
    {
        StartCoroutine(RespawnHero(The.Players.Human, 0, 2));
        DevSetup.AutoResearch();
        StartCoroutine(Scenario());
    }

    IEnumerator Scenario()
    {
        // Spawns ten computer scorpions one second apart; the coroutine ends after the last wait.
        for (int i = 0; i < 10; i++)
        {
            Spawn(MonsterKind.Scorpion, Player.Computer);
            yield return new WaitForSeconds(1);
        }
    }
}
