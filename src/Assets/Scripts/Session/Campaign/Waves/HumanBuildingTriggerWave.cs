/*
 * Monster wave spawned each time a human building triggers. Its base duration and count are raised
 * by the contained building-index curves, and the player defaults to Human.
 */
using System.Collections.Generic;
using UnityEngine;

public class HumanBuildingTriggerWave : List<CBTriggerCurve>
{
    public Player Player;
    public MonsterKind Monster;
    public float NumberOfWaves;
    public float WaveDuration;
    public float MonsterCoountInWave;

    public HumanBuildingTriggerWave(MonsterKind monster, float waveDuration, float monsterCoountInWave, Player player = Player.Human)
    {
        Monster = monster;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
        Player = player;
    }
}
