/*
 * Holds the resolved values of one spell at one level, built by SpellConfig.MakeLevel, and answers
 * per-target questions during play. GetDamage and GetSplashDamage combine base damage,
 * per-category multipliers and bonuses from DamageBonus, and the target's armor, then clamp the
 * result to a floor. FitCategory decides whether a unit is a valid target and caches the category
 * part of that answer per UnitCategory. AddParam raises single numbers on this instance after
 * construction. Five values are stored in fastFloat-encoded form behind their properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpellLevelConfig
{
    public int Level;
    /// <summary>
    /// The SpellConfig this level was built from; MakeLevel passes itself here.
    /// </summary>
    public SpellConfig OriginalConfig { get; private set; }

    public bool DisableAggro { get; private set; }

    /// <summary>
    /// Like MaxFireAngle and PunchSpeed, this value is copied unscaled from the config at every
    /// level.
    /// </summary>
    public float MinAttackRange
    {
        get;
        private set;
    }

    public float AttackRange2
    {
        get;
        private set;
    }

    public float CastTime
    {
        get;
        private set;
    }

    public float MinDamage
    {
        get;
        private set;
    }

    public float MinSplashDamage
    {
        get;
        private set;
    }
    /// <summary>
    /// These fields hold fastFloat.Encode output, not the plain values. Read and write them only
    /// through the matching properties below, which encode on set and decode on get.
    /// </summary>
    float attackDamage;
    float cooldownDelay;
    float attackRange;
    float splashAttackRadius;
    float aplashAttackDamage;

    /// <summary>
    /// A compound update such as AttackDamage += value in AddParam decodes the value, adds to it
    /// and encodes it again through this get/set pair.
    /// </summary>
    internal float AttackDamage { get { return fastFloat.Decode(attackDamage); } private set { attackDamage = fastFloat.Encode(value); } }
    internal float CooldownDelay { get { return fastFloat.Decode(cooldownDelay); } private set { cooldownDelay = fastFloat.Encode(value); } }
    internal float AttackRange { get { return fastFloat.Decode(attackRange); } private set { attackRange = fastFloat.Encode(value); } }
    internal float SplashAttackRadius { get { return fastFloat.Decode(splashAttackRadius); } private set { splashAttackRadius = fastFloat.Encode(value); } }
    internal float SplashAttackDamage { get { return fastFloat.Decode(aplashAttackDamage); } private set { aplashAttackDamage = fastFloat.Encode(value); } }

    /// <summary>
    /// Null when the base config had no SplashMaxMonsterCount. AddParam leaves it null, because
    /// adding to a null float? gives null.
    /// </summary>
    public float? SplashMaxMonsterCount { get; private set; }

    public float EffectPower { get; private set; }
    public float Special1 { get; private set; }
    public float Duration { get; private set; }
    public float PunchSpeed { get; private set; }
    public float GlobalCooldown { get; private set; }
    public float EffectDuration { get; private set; }
    public pint UpgradeCost { get; private set; }

    public SpellTarget Kind { get; private set; }
    public bool Automatic { get; private set; }
    
    public bool DefaultAttack{ get; private set; }

    public TouchPhase RequiredTouchPhase { get; private set; }
    
    public float MaxFireAngle { get; private set; }

    public SpellCooldownGroup ColldownGroup { get; private set; }

    public DamageBonus DamageBonus { get; private set; }

    public DamageBonus SplashDamageBonus { get; private set; }

    public DamageBonus DamageKoef { get; private set; }
    public DamageBonus SplashDamageKoef { get; private set; }

    public DamageEffect DamageEffects { get; private set; }

    public KeyCode ShortKey { get; private set; }

    public UnitCategory PrioritizedCategory { get; private set; }

    public bool ShowInUI { get; private set; }

    public bool CanCancelCast { get; private set; }

    public bool CanWalkAndCast { get; private set; }

    public SpellRange SpellRange { get; private set; }

    public GameResources CastCost { get; private set; }

    public GameResources ResearchCost { get; private set; }

    public float ResearchTime { get; private set; }

    public bool FriendlyFire { get; private set; }
 
    public bool UsePrediction { get; private set; }
    public bool DisablePrediction { get; private set; }

    public RangeKind RangeKind { get; private set; }

    public Vector3 PunchOffset { get; private set; }

    public int AmmoCount { get; private set; }

    public List<UnitCategory> ExcludeCategory { get; private set; }

    public List<UnitCategory> IncludeCategory { get; private set; }

    /// <summary>
    /// Caches FitCategoryRaw results per instance, keyed by the target's Category. It is never
    /// cleared, so later changes to the contents of ExcludeCategory or IncludeCategory do not
    /// affect categories that are already cached.
    /// </summary>
    Dictionary<UnitCategory, bool> FitCategoryCache = new Dictionary<UnitCategory, bool>();

    public SpellLevelConfig(
        int level, 
        float attackDamage, 
        float minDamage,
        float minSplashDamage,
        float cooldownDelay,
        float attackRange,
        float minAttackRange,
        float attackRange2,
        float castTime,
        float splashAttackRadius,
        float splashAttackDamage,
        float? splashMaxMonsterCount,
        float effectPower,
        float duration,
        float punchSpeed,
        float globalCooldown,
        float effectDuration,
        int upgradeCost,
        SpellTarget kind,
        bool defaultAttack,
        TouchPhase requiredTouchPhase,
        float maxFireAngle,
        SpellCooldownGroup colldownGroup,
        DamageBonus damageBonus,
        DamageBonus splashDamageBonus,
        DamageBonus damageKoef,
        DamageBonus splashDamageKoef,
        DamageEffect damageEffects,
        KeyCode shortKey,
        bool showInUI,
        bool canCancelCast,
        bool canWalkAndCast,
        SpellRange spellRange,
        GameResources castCost,
        GameResources researchCost,
        float researchTime,
        bool friendlyFire,
        bool usePrediction,
        RangeKind rangeKind,
        Vector3 punchOffset,
        int ammoCount,
        List<UnitCategory> excludeCategory,
        List<UnitCategory> includeCategory,
        bool automatic,
        bool disableAggro,
        SpellConfig originalConfig,
        UnitCategory prioritizedCategory,
        bool disablePrediction,
        float special1
        )
    {
        this.Level = level;
        this.AttackDamage = attackDamage;
        this.MinDamage = minDamage;
        this.MinSplashDamage = minSplashDamage;
        this.CooldownDelay = cooldownDelay;
        this.AttackRange = attackRange;
        this.MinAttackRange = minAttackRange;
        this.AttackRange2 = attackRange2;
        this.CastTime = castTime;
        this.SplashAttackRadius = splashAttackRadius;
        this.SplashAttackDamage = splashAttackDamage;
        this.SplashMaxMonsterCount = splashMaxMonsterCount;
        this.EffectPower = effectPower;
        this.Duration = duration;
        this.PunchSpeed = punchSpeed;
        this.GlobalCooldown = globalCooldown;
        this.EffectDuration = effectDuration;
        this.UpgradeCost = upgradeCost;
        this.Special1 = special1;
        this.Kind = kind;
        this.DefaultAttack = defaultAttack;
        this.RequiredTouchPhase = requiredTouchPhase;
        this.MaxFireAngle = maxFireAngle;
        this.ColldownGroup = colldownGroup;
        this.DamageBonus = damageBonus;
        this.SplashDamageBonus = splashDamageBonus;
        this.DamageKoef = damageKoef;
        this.SplashDamageKoef = splashDamageKoef;
        this.DamageEffects = damageEffects;
        this.ShortKey = shortKey;
        this.ShowInUI = showInUI;
        this.CanCancelCast = canCancelCast;
        this.CanWalkAndCast = canWalkAndCast;
        this.SpellRange = spellRange;
        this.CastCost = castCost;
        this.ResearchCost = researchCost;
        this.ResearchTime = researchTime;
        this.FriendlyFire = friendlyFire;
        this.UsePrediction = usePrediction;
        this.RangeKind = rangeKind;
        this.PunchOffset = punchOffset;
        this.AmmoCount = ammoCount;
        this.ExcludeCategory = excludeCategory;
        this.IncludeCategory = includeCategory;
        this.Automatic = automatic;
        this.DisableAggro = disableAggro;
        this.OriginalConfig = originalConfig;
        this.PrioritizedCategory = prioritizedCategory;
        this.DisablePrediction = disablePrediction;
    }

    /// <summary>
    /// Adds value to one numeric parameter of this level instance only; the base SpellConfig is not
    /// touched. A negative value lowers the parameter, and nothing here clamps the result.
    /// </summary>
    public void AddParam(SpellParamKind param, float value)
    {
        switch (param)
        {
            case SpellParamKind.AttackDamage: 
                this.AttackDamage += value; 
                break;
            case SpellParamKind.AttackRange:
                this.AttackRange += value; 
                break;
            case SpellParamKind.AttackRange2:
                this.AttackRange2 += value;
                break;
            case SpellParamKind.EffectPower:
                this.EffectPower += value;
                break;
            case SpellParamKind.EffectDuration:
                this.EffectDuration += value;
                break;

            case SpellParamKind.Duration:
                this.Duration += value; break;
            case SpellParamKind.CooldownDelay: 
                this.CooldownDelay += value; break;
            case SpellParamKind.CastTime:
                this.CastTime += value; break;
            case SpellParamKind.SplashAttackDamage:
                this.SplashAttackDamage += value; break;
            case SpellParamKind.SplashAttackRadius:
                this.SplashAttackRadius += value; break;

            case SpellParamKind.SplashMaxMonsterCount: this.SplashMaxMonsterCount += value; break;
            case SpellParamKind.Special1: this.Special1 += value; break;

            // Any SpellParamKind without a case here throws instead of being ignored.
            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// When no key matches the target's category, the multiplier defaults to 1 and the flat bonus
    /// to 0. Armor is subtracted before power scales the total, and MinSplashDamage is the floor.
    /// Example: splash 20, multiplier 1.5, bonus 0, armor 5 and power 2 give max(1, 2 * (30 + 0 -
    /// 5)) = 50 with the default floor of 1.
    /// </summary>
    public float GetSplashDamage(Attackable someTarget, float power)
    {
        return Mathf.Max(this.MinSplashDamage, power * 
            (this.SplashAttackDamage * this.SplashDamageKoef.GetBonus(someTarget.Category, 1f) + 
            this.SplashDamageBonus.GetBonus(someTarget.Category, 0f) - someTarget.GetArmor()));
    }

    /// <summary>
    /// The friendly-fire check runs before the cache because its answer depends on the caster's
    /// player, not only on the category. Only enemy-targeting spells without FriendlyFire reject
    /// friends.
    /// </summary>
    public bool FitCategory(PlayerClass player, Attackable otherMob)
    {
        //проверяем класс цели
        if (otherMob.config == null)
        {
            // A missing config is only logged, and the checks below still run.
            Debug.LogError("U moba " + otherMob.name + " netu configa!");
        }

        //проверяем, что цель не дружественная
        if ((this.Kind == SpellTarget.Enemy)&&(!this.FriendlyFire))
        {
            if (player.IsFriend(otherMob.player))
                return false;
        }

        bool result;
        if (FitCategoryCache.TryGetValue(otherMob.Category, out result))
            return result;
        // The cache key is the target's full Category value, so units with identical category
        // flags share one result.
        result = FitCategoryRaw(otherMob);
        FitCategoryCache[otherMob.Category] = result;
        return result;
    }

    private bool FitCategoryRaw(Attackable otherMob)
    {
        // Exclusions are checked first, so a unit that matches both lists is rejected. A null
        // exclusion list is skipped.
        if (this.ExcludeCategory != null)
            foreach (UnitCategory targetCategory in this.ExcludeCategory)
            {
                //проверка на категории, при совпадении возвращает ложь
                if (otherMob.HasCategory(targetCategory))
                {
                    return false;
                }
            }

        // An empty include list accepts every unit that was not excluded. Otherwise at least one
        // listed category must match.
        if (this.IncludeCategory.Count == 0)
            return true;

        //проверка на включенные категории, при совпадении возвращает истину
        foreach (UnitCategory targetCategory in this.IncludeCategory)
        {
            //проверка на категории
            if (otherMob.HasCategory(targetCategory))
            {
                return true;
            }
        }
        return false;
    }

    //возвращает рассчитанны урон для данной цели
    public float GetDamage(Attackable someTarget)
    {
        // Example: AttackDamage 40, no matching multiplier (1) or bonus (0), and armor 10 give
        // max(MinDamage, 30). MinDamage is 0 for spells with splash damage at this level, so armor
        // above the damage yields 0 rather than a negative value.
        return Mathf.Max(this.MinDamage, this.AttackDamage * this.DamageKoef.GetBonus(someTarget.Category, 1f) + 
            this.DamageBonus.GetBonus(someTarget.Category, 0f) - someTarget.GetArmor());
    }

    public void SetShotPerMinute(float shotPerMinute)
    {
        // Turns a rate per minute into a delay per shot: 30 gives 2 and 120 gives 0.5. The int 60
        // is divided as a float, so 0 gives positive infinity.
        this.CooldownDelay = 60/shotPerMinute;
    }
}
