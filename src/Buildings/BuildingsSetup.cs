/*
 * BuildingConfig holds a building kind's base values and per-level tables. MakeLevel turns them
 * into a BuildingLevelConfig for one level, reading the level's values and the kind's entries in
 * the GoldSetup drop and research tables. ToPopup builds multi-line localized text.
 * BuildingLevelLimit is a serializable pair of kind and limit.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class BuildingConfig
{
    public BuildingKind BuildingKind;
    public BuildingRole BuildingRole;
    public UnitConfig UnitConfig;
    public int MaxLevel = 1;
    public float Zoffset;
    public float ConstructionTime;
    /// <summary>
    /// Used as the divisor when Building works out generated amounts, so generation speeds are per
    /// this many time units.
    /// </summary>
    public float ResourceGenerationPeriod = 60;
    public List<SpellConfig> SpellConfig = new List<SpellConfig>();
    public GameResources ConstructionCost = new GameResources();
    public GameResourcesLevel UpgradeIngameCost = new GameResourcesLevel();
    public GameResourcesLevel ResourceGenerationSpeed = new GameResourcesLevel();
    public lfloat UpgradeTime;
    public Requirements Reqs;
    public bool AllowInverseForRightPlayer;


    public BuildingLevelConfig MakeLevel(int level)
    {
        GameResources upgradeIngameCost = new GameResources(UpgradeIngameCost, level);

         return new BuildingLevelConfig(UnitConfig.MakeLevel(level, MaxLevel, GoldSetup.BuildingDrop[BuildingKind]),
             lfloat.GetValue(UpgradeTime, level),
             new GameResources(ResourceGenerationSpeed, level),
             upgradeIngameCost,
             BuildingRole,
             Mathf.Max(0, lfloat.GetIntValue(GoldSetup.BuildingResearchUnlockCost[BuildingKind], level)));
    }

    public string ToPopup(SessionPlayer player)
    {
        StringBuilder sb = new StringBuilder(128);
        sb.AppendFormat(Localization.Localize("MaxLevel"), MaxLevel).Append('\n');
        sb.AppendFormat(Localization.Localize("ConstructionTime"), ConstructionTime).Append('\n');
        sb.AppendFormat(Localization.Localize("ConstructionCost"), ConstructionCost).Append('\n');
        // The requirements line is added only when there are requirements.
        if (Reqs.Count > 0)
        {
            sb.Append(string.Format(Localization.Localize("Reqs"), Reqs.ToString(player))).Append('\n');
        }
        return sb.ToString();
    }

}

[Serializable]
public class BuildingLevelLimit
{
    public BuildingKind building;
    public int limit;
}
