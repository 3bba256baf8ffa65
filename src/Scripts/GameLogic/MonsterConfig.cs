/*
 * Per-kind monster settings that can be turned into a snapshot for one level. MakeLevel combines
 * the UnitConfig scaled for that level, cost resources and an upgrade price. The price comes from
 * GoldSetup tables keyed by MonsterKind. ToPopup builds localized text lines for requirements, buy
 * cost and cooldown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;

public class MonsterConfig {
    public MonsterKind MonsterKind;
    public int MaxLevel = 20;
    public int InitialPollSize;
    public bool ShowBullets = false;
    public Requirements Reqs;
    public GameResources BuyCost = new GameResources();
    public GameResources ResearchCost = new GameResources();
    public UnitConfig UnitConfig;
    public List<SpellConfig> SpellConfig = new List<SpellConfig>();
    public int UnlockCost {
        get { return GoldSetup.MonsterUnlockCost(MonsterKind); }
    }
    public float BuildTime;
    public float BuildCooldown;
    public SpellConfig DeathSpell;
    public MonsterLevelConfig MakeLevel(int level) {
        float buildTime = BuildTime;
        // The costs are passed as new GameResources objects built from BuyCost and ResearchCost,
        // not as the fields themselves.
        return new MonsterLevelConfig(UnitConfig.MakeLevel(level, MaxLevel, GoldSetup.MonsterDrop[MonsterKind]), new GameResources(BuyCost), new GameResources(ResearchCost), ShowBullets, buildTime, BuildCooldown, GetUpgradeCost(level));
    }

    private int GetUpgradeCost(int level) {
        lfloat val;
        // A kind with no entry in MonsterUpgradeCost costs 0. A negative computed value is clamped
        // to 0, so -5 becomes 0.
        if (GoldSetup.MonsterUpgradeCost.TryGetValue(MonsterKind, out val))
            return Mathf.Max(0, val.GetIntValue(level, null));
        return 0;
    }

    public MonsterConfig Clone() {
        return Cloner.Clone(this);
    }

    public string ToPopup(SessionPlayer player) {
        var sb = new StringBuilder(256);
        // The requirements line appears only when Reqs has entries.
        if(Reqs.Count > 0)
            sb.Append(string.Format(Localization.Localize("Requirements"), Reqs.ToString(player))).Append("\n");
        sb.Append(string.Format(Localization.Localize("BuyCost"), BuyCost)).Append("\n");
        sb.Append(string.Format(Localization.Localize("BuildCooldown"), BuildCooldown)).Append("\n");
        return sb.ToString();
    }
}
