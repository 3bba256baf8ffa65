/*
 * Describes one playable level: its name, scene and scenario, its place in a campaign, and
 * per-level overrides of player setup, resources, monsters and spells. ScenarioType resolves the
 * Scenario string to a runtime type by name.
 */
using System;
using System.Collections.Generic;

public class LevelConfig
{
    public string Name;
    public string Scene;
    public string ComixScene;
    public string Scenario;
    public Campaign Campaign;
    public int Index;
    public int EndlessIndex;
    public DifficultyLevel DefaultDifficulty;

    public Dictionary<Player, InitialProgress> Players = new Dictionary<Player, InitialProgress>();
    public Dictionary<Player, GameResources> InitialResources;

    public bool OnlyAdditionalMonsters;
    public bool OnlyAdditionalSpells;
    public Dictionary<MonsterKind, int> AdditionalUnlockedMonsters;
    public List<MonsterKind> AdditionalResearchedMonsters;
    public Dictionary<SpellKind, int> AdditionalUnlockedSpells;
    public List<SpellKind> AdditionalResearchedSpells;
    public Dictionary<SpellKind, int> AdditionalComputerSpells;
    public List<SpellKind> ComputerDisabledSpells = new List<SpellKind>();

    public Type ScenarioType
    {
        // Null or empty Scenario gives null; otherwise Type.GetType returns null, not an
        // exception, when no type by that name is found.
        get { return string.IsNullOrEmpty(Scenario) ? null : Type.GetType(Scenario); }
    }
}
