/*
 * Holds the editable base settings of one spell and turns them into a SpellLevelConfig for a given
 * spell level and optional hero level. MakeLevel scales some values with lfloat.ApplyKoef, reads
 * others per level with lfloat.GetValue, adds hero-level bonuses to damage and cooldown, and
 * passes the rest through. Prices come from GoldSetup, looked up by SpellKind, and ToPopup builds
 * tooltip text for requirements and cast cost.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SpellConfig
{
    public int AmmoCount;
    public lfloat AttackDamage;
    /// <summary>
    /// MakeLevel hands this rate, the level and MaxLevel to lfloat.ApplyKoef to compute
    /// AttackDamage. The other Koef fields do the same for their own values.
    /// </summary>
    public float AttackDamageKoef = 0.05f;
    public lfloat AttackDamageByHeroLevel;
    public lfloat AttackRange;
    public lfloat AttackRange2;
    public bool Automatic;
    public bool CanCancelCast;
    public bool CanWalkAndCast;
    public GameResources CastCost = new GameResources();
    public lfloat CastTime;
    /// <summary>
    /// SpellContainer keeps one next-attack delay entry for each distinct group among its spells.
    /// Spells in the same group therefore share that delay.
    /// </summary>
    public SpellCooldownGroup ColldownGroup;
    public lfloat CooldownDelay;
    public lfloat CooldownDelayByHeroLevel;
    public DamageBonus DamageBonus = new DamageBonus();
    public DamageEffect DamageEffects;
    public DamageBonus DamageKoef = new DamageBonus();
    public bool DefaultAttack;
    public bool DisableAggro;
    public lfloat Duration;
    public float DurationKoef = 0.05f;
    public lfloat EffectDuration;
    public float EffectDurationKoef = 0.05f;


    public lfloat Special1;

    public lfloat EffectPower;
    public float EffectPowerKoef = 0.05f;
    /// <summary>
    /// By default Invul units are excluded. FitCategoryRaw rejects a target that has any category
    /// in this list before it looks at IncludeCategory.
    /// </summary>
    public List<UnitCategory> ExcludeCategory = new List<UnitCategory> { UnitCategory.Invul };
    public bool FriendlyFire;
    public lfloat GlobalCooldown = 0.1f;
    /// <summary>
    /// When this list is empty, any target that passes the exclusion check is accepted.
    /// </summary>
    public List<UnitCategory> IncludeCategory = new List<UnitCategory>();
    public UnitCategory PrioritizedCategory = UnitCategory.Flying;
    public SpellTarget Kind;
    public float MaxFireAngle;
    public int MaxLevel = 20;
    public float MinAttackRange;
    /// <summary>
    /// Used as the damage floor only when the spell has no splash damage at the level being built.
    /// Otherwise MakeLevel sets the floor to 0.
    /// </summary>
    public float MinDamage = 10;
    public float MinSplashDamage = 1;
    public Vector3 PunchOffset;
    public float PunchSpeed;
    public RangeKind RangeKind;
    public TouchPhase RequiredTouchPhase;
    public GameResources ResearchCost = new GameResources();
    public Requirements Reqs;
    public float ResearchTime;
    public KeyCode ShortKey;
    public bool ShowInUI;

    public SpellKind SpellKind;

    public SpellRange SpellRange;

    public lfloat SplashAttackDamage;
    public float SplashAttackDamageKoef = 0.05f;

    public lfloat SplashAttackRadius;

    public DamageBonus SplashDamageBonus = new DamageBonus();

    public DamageBonus SplashDamageKoef = new DamageBonus();

    public lfloat SplashMaxMonsterCount;

    public bool UsePrediction = true;
    public bool DisablePrediction;


    public Race Race;

    public SkillKind CooldownFromSkill;

    public int UnlockCost
    {
        get { return GoldSetup.SpellUnlockCost(this.SpellKind); }
    }

    public SpellLevelConfig MakeLevel(int level, int? heroLevel = null)
    {
        // The hero-level bonus is added only when heroLevel is given, and it is read by hero level
        // rather than by spell level. CooldownDelay below is built the same way.
        float attackDamage = lfloat.ApplyKoef(this.AttackDamage, this.AttackDamageKoef, level, this.MaxLevel) + (heroLevel != null ? lfloat.GetValue(this.AttackDamageByHeroLevel, heroLevel.Value) : 0);
        float effectPower = lfloat.ApplyKoef(this.EffectPower, this.EffectPowerKoef, level, this.MaxLevel);

        // Splash damage above 0.0001 at this level turns the direct-damage floor off. GetDamage
        // then clamps its result only at 0.
        float minDamage = lfloat.GetValue(this.SplashAttackDamage, level) > 0.0001f ? 0 : this.MinDamage;
        // DamageKoef, SplashDamageKoef and both category lists are passed as new instances built
        // from this config. DamageBonus, SplashDamageBonus and DamageEffects are passed as the
        // same references, so later edits to them here reach every level built from this config. A
        // null SplashMaxMonsterCount stays null, and this config itself becomes OriginalConfig.
        SpellLevelConfig result = new SpellLevelConfig(
            level,
            attackDamage,
            minDamage,
            this.MinSplashDamage,
            lfloat.GetValue(this.CooldownDelay, level) + (heroLevel != null ? lfloat.GetValue(this.CooldownDelayByHeroLevel, heroLevel.Value) : 0),
            lfloat.GetValue(this.AttackRange, level),
            this.MinAttackRange,
            lfloat.GetValue(this.AttackRange2, level),
            lfloat.GetValue(this.CastTime, level),
            lfloat.GetValue(this.SplashAttackRadius, level),
            lfloat.ApplyKoef(this.SplashAttackDamage, this.SplashAttackDamageKoef, level, this.MaxLevel),
            this.SplashMaxMonsterCount == null ? (float?)null : lfloat.GetValue(this.SplashMaxMonsterCount, level),
            effectPower,
            lfloat.ApplyKoef(this.Duration, this.DurationKoef, level, this.MaxLevel),
            this.PunchSpeed,
            lfloat.GetValue(this.GlobalCooldown, level),
            lfloat.ApplyKoef(this.EffectDuration, this.EffectDurationKoef, level, this.MaxLevel),
            this.GetUpgradeCost(level),
            this.Kind,
            this.DefaultAttack,
            this.RequiredTouchPhase,
            this.MaxFireAngle,
            this.ColldownGroup,
            this.DamageBonus,
            this.SplashDamageBonus,
            new DamageBonus(this.DamageKoef),
            new DamageBonus(this.SplashDamageKoef),
            this.DamageEffects,
            this.ShortKey,
            this.ShowInUI,
            this.CanCancelCast,
            this.CanWalkAndCast,
            this.SpellRange,
            new GameResources(this.CastCost),
            new GameResources(this.ResearchCost),
            this.ResearchTime,
            this.FriendlyFire,
            this.UsePrediction,
            this.RangeKind,
            this.PunchOffset,
            this.AmmoCount,
            new List<UnitCategory>(this.ExcludeCategory),
            new List<UnitCategory>(this.IncludeCategory),
            this.Automatic,
            this.DisableAggro,
            this,
            this.PrioritizedCategory,
            this.DisablePrediction,
            lfloat.GetValue(this.Special1, level)
            );
        return result;
    }


    public int GetUpgradeCost(int level)
    {
        // A spell with no entry in GoldSetup.SpellUpgradeCost costs nothing to upgrade. A negative
        // table value is clamped to 0.
        if (!GoldSetup.SpellUpgradeCost.ContainsKey(this.SpellKind)) return 0;
        return Mathf.Max(0, GoldSetup.SpellUpgradeCost[this.SpellKind].GetIntValue(level));
    }

    public SpellConfig Clone()
    {
        //обычное клонирование не подходит, так как необходимо было сделать абсолютно независимые два конфига для спелла при переключении уровней
        return Cloner.Clone(this);
    }

    /// <summary>
    /// Writes one line per section, each ending in a newline: requirements only when Reqs has
    /// entries, and cast cost only when it is not empty. If neither applies, the result is an empty
    /// string.
    /// </summary>
    public string ToPopup(SessionPlayer player)
    {
        StringBuilder b = new StringBuilder(256);
        if (this.Reqs.Count > 0)
            b.Append(string.Format(Localization.Localize("Requirements"), this.Reqs.ToString(player))).Append("\n");
        if (!this.CastCost.IsEmpty())
            b.Append(string.Format(Localization.Localize("CastCost"), this.CastCost, string.Empty)).Append("\n");
        return b.ToString();
    }
}
