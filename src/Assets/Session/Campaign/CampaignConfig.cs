/*
 * Holds the settings of one campaign: when it unlocks, its ordered list of levels, the starting
 * progress and resources of the human and computer sides, and the stats of the computer's main
 * building. Level lookups match on each level's Index field rather than on list position. Endless
 * levels are built on demand: the code cycles through Levels and copies a base level's fields into
 * a fresh LevelConfig.
 */
using System.Collections.Generic;

public class CampaignConfig
{
    public Campaign Campaign;
    public string LevelNamePrefix;
    public bool ComingSoon;
    public bool UnlockedByDefault;
    public bool EndlessEnabled;

    public int NeededRuby;
    public int NeededFriends;
    public lfloat NeededStars;

    public List<LevelConfig> Levels = new List<LevelConfig>();

    public InitialProgress InitialHumanPlayer;
    public Dictionary<Player, InitialProgress> DefaultPlayers = new Dictionary<Player, InitialProgress>();
    public List<SpellKind> ResearchedSpells = new List<SpellKind>();

    public GameResourcesLevel HumanInitialResources;
    public GameResourcesLevel ComputerInitialResources;
    public lfloat ComputerSkirmishWoodCrustalsRatio;
    public lfloat ComputerMainHP;
    public lfloat ComputerMainArmor;

    public bool IsUnlockedByDefault()
    {
        // A campaign flagged ComingSoon stays locked even when UnlockedByDefault is set.
        return UnlockedByDefault && !ComingSoon;
    }

    public bool IsEndlessEnabled()
    {
        // Endless mode needs at least one level, because GetEndlessLevel takes the endless index
        // modulo Levels.Count.
        return EndlessEnabled && Levels.Count > 0;
    }

    public int GetNeededStartForLevel(int index)
    {
        // Reads the star requirement for the given index from the NeededStars curve; with no
        // curve, no stars are needed.
        return NeededStars == null ? 0 : NeededStars.GetIntValue(index);
    }

    public string GetLevelName(int index)
    {
        // Pads the index to two digits: prefix "level" and index 3 give "level03", while an index
        // of 100 or more keeps all its digits.
        return LevelNamePrefix + index.ToString("00");
    }

    public LevelConfig GetLevelByIndex(int index)
    {
        foreach (var level in Levels)
        {
            if (level.Index == index)
                return level;
        }
        return null;
    }

    public LevelConfig GetEndlessLevel(int endlessIndex)
    {
        if (!IsEndlessEnabled() || endlessIndex < 1)
            return null;

        // Endless indexes cycle through the levels starting from 1: with 24 levels, endless index
        // 1 reuses Levels[0], 24 reuses Levels[23] and 25 wraps back to Levels[0].
        var baseLevel = Levels[(endlessIndex - 1) % Levels.Count];
        // Index is Levels.Count + endlessIndex, so the copy sits past the regular levels (25 for
        // endless index 1 of 24 levels). The dictionaries and lists are assigned by reference, so
        // changing them on the endless level changes the base level too. ComixScene is left null.
        return new LevelConfig
        {
            Name = baseLevel.Name,
            Scene = baseLevel.Scene,
            Scenario = baseLevel.Scenario,
            Campaign = Campaign,
            Index = Levels.Count + endlessIndex,
            EndlessIndex = endlessIndex,
            DefaultDifficulty = DifficultyLevel.None,
            Players = baseLevel.Players,
            InitialResources = baseLevel.InitialResources,
            OnlyAdditionalMonsters = baseLevel.OnlyAdditionalMonsters,
            OnlyAdditionalSpells = baseLevel.OnlyAdditionalSpells,
            AdditionalUnlockedMonsters = baseLevel.AdditionalUnlockedMonsters,
            AdditionalResearchedMonsters = baseLevel.AdditionalResearchedMonsters,
            AdditionalUnlockedSpells = baseLevel.AdditionalUnlockedSpells,
            AdditionalResearchedSpells = baseLevel.AdditionalResearchedSpells,
            AdditionalComputerSpells = baseLevel.AdditionalComputerSpells,
            ComputerDisabledSpells = baseLevel.ComputerDisabledSpells,
        };
    }
}
