/// <summary>
/// Holds tunable skirmish values: starting and maximum tier, a reconstruction delay, a
/// wood-to-crystals ratio and check intervals.
/// </summary>
public class SkirmishConfig
{
    public float InitialTier = 1.5f;
    public float MaxAllowedTier = 4.0f;

    public float BuildingReconstructionDelay = 5;

    /// <summary>
    /// 138 / 54 is float division, giving about 2.56.
    /// </summary>
    public float WoodCrystalsRatio = 138.0f / 54.0f;

    public float UnitPriorityCheckInterval = 3;

    public float GoalImplementorInterval = 0.5f;

    public float StrategyCheckInterval = 1;

    public float NextTierCheckInterval = 1;
}
