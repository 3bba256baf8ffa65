/*
 * Holds the fixed data of a building at one level, built by BuildingConfig.MakeLevel: unit stats,
 * upgrade time and cost, generation speed, role and research unlock cost. ToPopup turns these into
 * localized label and value pairs, and at present lists the generation speed only when its total
 * is above zero.
 */
using System.Collections.Generic;

public class BuildingLevelConfig
{
    public BuildingLevelConfig(UnitLevelConfig unitConfig, float upgradeTime, GameResources resourceGenerationSpeed, GameResources upgradeIngameCost, BuildingRole buildingRole, int researchUnlockCost)
    {
        UnitLevelConfig = unitConfig;
        UpgradeTime = upgradeTime;
        ResourceGenerationSpeed = resourceGenerationSpeed;
        UpgradeIngameCost = upgradeIngameCost;
        // The research cost is stored through an explicit cast to pint.
        ResearchUnlockCost = (pint)researchUnlockCost;
        BuildingRole = buildingRole;
    }

    public UnitLevelConfig UnitLevelConfig { get; private set; }
    public float UpgradeTime { get; private set; }
    public GameResources ResourceGenerationSpeed { get; private set; }
    public GameResources UpgradeIngameCost { get; private set; }
    public pint ResearchUnlockCost { get; private set;  }
    public BuildingRole BuildingRole { get; private set; }

    public List<KeyValuePair<string, string>> ToPopup()
    {
        List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
        if (ResourceGenerationSpeed.GetTotalResources() > 0)
        {
            toList("ResourceGenerationSpeed", ResourceGenerationSpeed.ToString(), paramList);
        }
        return paramList;
    }
    /// <summary>
    /// Only the parameter name is localized; the value is added as given.
    /// </summary>
    public static void toList(string paramName, string value, List<KeyValuePair<string, string>> paramList)
    {
        paramList.Add(new KeyValuePair<string, string>(Localization.Localize(paramName), value));
    }
}
