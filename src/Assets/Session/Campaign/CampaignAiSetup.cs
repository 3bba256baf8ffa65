/*
 * Holds the computer opponent's campaign settings: whether the skirmish AI is on, its starting and
 * maximum tier, and whether the hero is on, with its level and respawn timings. There is one table
 * per setting, with an entry for every value of the Campaign enum, and every campaign gets the
 * same settings.
 */
using System.Collections.Generic;

public static class CampaignAiSetup
{
    // Values by level index of the campaign

    public static readonly Dictionary<Campaign, lfloat> ComputerSkirmishAiEnabled;
    public static readonly Dictionary<Campaign, lfloat> ComputerSkirmishAiInitalTier;
    public static readonly Dictionary<Campaign, lfloat> ComputerSkirmishAiMaxTier;

    public static readonly Dictionary<Campaign, lfloat> ComputerHeroEnabled;
    public static readonly Dictionary<Campaign, lfloat> ComputerHeroLevel;
    public static readonly Dictionary<Campaign, lfloat> ComputerHeroRespawnInterval;
    public static readonly Dictionary<Campaign, lfloat> ComputerHeroRespawnStartTime;

    static CampaignAiSetup()
    {
        // Each table is filled by PerCampaign from a factory that builds a base value and adds
        // Curve entries over ranges of level indexes.
        ComputerSkirmishAiEnabled = PerCampaign(() => new lfloat(0.0f, 0.0f) {
            new Curve(3, int.MaxValue, 1.0f)
        });
        ComputerSkirmishAiInitalTier = PerCampaign(() => new lfloat(1.0f, 0.05f));
        ComputerSkirmishAiMaxTier = PerCampaign(() => new lfloat(0.0f, 0.0f) {
            new Curve(1, 6, 1.0f),
            new Curve(7, 12, 2.0f),
            new Curve(13, 18, 3.0f),
            new Curve(19, int.MaxValue, 4.0f)
        });

        ComputerHeroEnabled = PerCampaign(() => new lfloat(0.0f, 0.0f) {
            new Curve(5, int.MaxValue, 1.0f)
        });
        ComputerHeroLevel = PerCampaign(() => new lfloat(0.0f, 0.0f) {
            new Curve(1, int.MaxValue, 1.0f, 1.0f)
        });
        // Plain floats are converted to lfloat implicitly.
        ComputerHeroRespawnInterval = PerCampaign(() => 60.0f);
        ComputerHeroRespawnStartTime = PerCampaign(() => 30.0f);
    }

    /// <summary>
    /// Calls the factory once for each campaign, so every entry holds a value built separately.
    /// Enum values that share a number write the same key again instead of failing.
    /// </summary>
    private static Dictionary<Campaign, lfloat> PerCampaign(System.Func<lfloat> value)
    {
        var result = new Dictionary<Campaign, lfloat>();
        foreach (Campaign campaign in System.Enum.GetValues(typeof(Campaign)))
        {
            result[campaign] = value();
        }
        return result;
    }
}
