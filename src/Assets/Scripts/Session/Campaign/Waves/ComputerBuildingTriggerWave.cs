/*
 * Monster wave spawned when a computer building triggers, for Player (Computer by default). Its
 * base duration and count are raised by the contained building-index curves.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComputerBuildingTriggerWave : List<CBTriggerCurve>
{
    public Player Player;
    public MonsterKind Monster;
    public float NumberOfWaves;
    public float WaveDuration;
    /// <summary>
    /// Fractional values can add up across curves; the spawner truncates the total to an integer.
    /// </summary>
    public float MonsterCoountInWave;

    public ComputerBuildingTriggerWave(MonsterKind monster, float waveDuration, float monsterCoountInWave, Player player = Player.Computer)
    {
        Monster = monster;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
        Player = player;
    }
}
