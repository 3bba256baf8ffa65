/*
 * Describes one level's wave setup as separate lists of waves and spells, one list per config
 * type.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Configuration of the waves of a level.
/// </summary>
public class WaveConfig
{
    /// <summary>
    /// None of these fields is initialized here, so each is null until assigned.
    /// </summary>
    public string LevelName;
    public List<SpellWaveConfig> Spells;
    public List<Wave> Waves;
    public List<ComputerMainTriggerWave> ComputerMainTriggerWaves;
    public List<ComputerBuildingTriggerWave> ComputerBuildingTriggerWaves;
    public List<HumanBuildingTriggerWave> HumanBuildingTriggerWaves;

    public List<ComputerBuildingTriggerSpells> ComputerBuildingTriggerSpells;
    public List<HumanBuildingTriggerSpells> HumanBuildingTriggerSpells;
    public List<ComputerMainTriggerSpells> ComputerMainTriggerSpells;
}
