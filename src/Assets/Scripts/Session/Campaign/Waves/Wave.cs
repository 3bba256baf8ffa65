/*
 * Timed wave series for one player. After StartTime, NumberOfWaves waves each spread
 * MonsterCoountInWave monsters over WaveDuration, then pause DelayBetweenWaves, with the contained
 * curves adjusting these values per wave.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wave : List<WaveCurve>
{
    public Player Player;
    public MonsterKind Monster;
    public float StartTime;
    public float NumberOfWaves;
    public float WaveDuration;
    public float MonsterCoountInWave;
    public float DelayBetweenWaves;
    /// <summary>
    /// When set, replaces the detected monster level; a matching curve replaces it in turn.
    /// </summary>
    public int? ForceLevel;

    public Wave(MonsterKind monster, Player player, float startTime, float numberOfWaves, float waveDuration, float monsterCoountInWave, float delayBetweenWaves,
        int? forceLevel = null)
    {
        Player = player;
        Monster = monster;
        StartTime = startTime;
        NumberOfWaves = numberOfWaves;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
        DelayBetweenWaves = delayBetweenWaves;
        ForceLevel = forceLevel;
    }
}
