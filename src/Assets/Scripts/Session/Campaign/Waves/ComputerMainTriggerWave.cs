/*
 * Waves spawned as the computer main building's HP percent drops. Wave i waits until HP is at or
 * below StartHP - DeltaHP*(i-1), then spawns its monsters over WaveDuration, adjusted by the
 * contained curves. Example: StartHP 90 and DeltaHP 20 give thresholds 90, 70, 50.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComputerMainTriggerWave : List<CMTriggerCurve>
{
    public MonsterKind Monster;
    public Player Player;
    public float StartHP;
    public float DeltaHP;
    public float NumberOfWaves;
    public float WaveDuration;
    public float MonsterCoountInWave;

    public ComputerMainTriggerWave(MonsterKind monster, float startHP, float deltaHP, float numberOfWaves, float waveDuration, float monsterCoountInWave,
        Player player = Player.Computer)
    {
        Monster = monster;
        StartHP = startHP;
        DeltaHP = deltaHP;
        NumberOfWaves = numberOfWaves;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
        Player = player;
    }
}
