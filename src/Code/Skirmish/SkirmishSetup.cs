/*
 * Static defaults for a skirmish match: the races played by the human and the AI, the starting
 * difficulty, the hero AI's shot-count adjustment and the starting resources per difficulty. The
 * fields are static and not readonly, so any change made elsewhere applies to every later match.
 * The human starts with 300 wood and 100 crystal at every difficulty.
 */
using System.Collections.Generic;

public static class SkirmishSetup
{
    public static Race HumanRace = Race.Human;
    public static Race AIRace = Race.Nature;
    public static DifficultyLevel DefaultDifficultyLevel = DifficultyLevel.Normal;

    // Shots the hero AI takes off its count of default attack shots needed to kill a target
    public static lfloat DefaultAttackNeedeShotCalcError = 0.0f;

    public static Dictionary<DifficultyLevel, GameResources> InitialHumanResources = new Dictionary<DifficultyLevel, GameResources>
    {
        { DifficultyLevel.Easy, new GameResources { { ResourceType.Wood, 300 }, { ResourceType.Crystal, 100 } } },
        { DifficultyLevel.Normal, new GameResources { { ResourceType.Wood, 300 }, { ResourceType.Crystal, 100 } } },
        { DifficultyLevel.Hard, new GameResources { { ResourceType.Wood, 300 }, { ResourceType.Crystal, 100 } } },
        { DifficultyLevel.Insane, new GameResources { { ResourceType.Wood, 300 }, { ResourceType.Crystal, 100 } } },
    };

    /// <summary>
    /// The computer starts behind the human on Easy, level with the human on Normal, and with 1.5
    /// and 2 times the human's amounts on Hard and Insane.
    /// </summary>
    public static Dictionary<DifficultyLevel, GameResources> InitialComputerResources = new Dictionary<DifficultyLevel, GameResources>
    {
        { DifficultyLevel.Easy, new GameResources { { ResourceType.Wood, 200 }, { ResourceType.Crystal, 50 } } },
        { DifficultyLevel.Normal, new GameResources { { ResourceType.Wood, 300 }, { ResourceType.Crystal, 100 } } },
        { DifficultyLevel.Hard, new GameResources { { ResourceType.Wood, 450 }, { ResourceType.Crystal, 150 } } },
        { DifficultyLevel.Insane, new GameResources { { ResourceType.Wood, 600 }, { ResourceType.Crystal, 200 } } },
    };
}
