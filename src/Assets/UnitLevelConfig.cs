/*
 * Holds one unit's stats for a single level, built by UnitConfig.MakeLevel and read-only
 * afterwards because every setter is private. The constructor copies each argument, renaming a few
 * (autoHealSpeed to HpRegenSpeed, autoEnergySpeed and autoEnergyDelay to EnergyRegenSpeed and
 * EnergyRegenDelay, punchArmor to PunchResistance), and scales the health bar offset for phones.
 * MaxHP and Armor keep their backing fields in fastFloat-encoded form and decode them on each
 * read. ToPopupList turns a few of the values into localized label and value pairs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class UnitLevelConfig
{
    /// <summary>
    /// Parameters are positional, with many of the same type, so any change here must be mirrored
    /// in the MakeLevel call.
    /// </summary>
    public UnitLevelConfig(int maxAmmo, float	maxHP, float autoHealSpeed, float autoHealDelay, float autoEnergySpeed, float autoEnergyDelay, float maxEnergy, float initialEnergy, float armor, float minDamage, float visionRange, float speed, float rotationSpeed, bool ignoreTeleports,
                            Vector3 healthBarOffset, Vector3 healthBarSize, UnitCategory category, DamageEffect damageEffects, float halfWidth, Race race, float researchTime, float mass, float aggroTime, float aggroRangeFront, float aggroRangeBack, float aggroMemory, Vector3 positionOffset,
                            ResourceSpeed dropChance, ResourceSpeed dropPercent, ResourceSpeed dropAbsolute, float minZ, float maxZ, float punchArmor, bool alignHorizontally, bool energyRegenDependOnHp, float energyMult, float energyMaxMult)
    {
        MaxAmmo             = maxAmmo;
        MaxHP               = maxHP;
        HpRegenSpeed        = autoHealSpeed;
        AutoHealDelay       = autoHealDelay;
        EnergyRegenSpeed    = autoEnergySpeed;
        EnergyRegenDelay    = autoEnergyDelay;
        MaxEnergy           = maxEnergy;
        InitialEnergy       = initialEnergy;
        Armor               = armor;
        MinDamage           = minDamage;
        VisionRange         = visionRange;
        Speed               = speed;
        RotationSpeed       = rotationSpeed;
        IgnoreTeleports     = ignoreTeleports;
        // Mathf.Lerp clamps PhoneK to 0..1: at 0 the offset is unchanged, and at 1 it is scaled by
        // UnitsScaleForPhones; e.g. a scale of 0.8 with PhoneK 0.5 gives 0.9 times the offset.
        HealthBarOffset     = healthBarOffset * Mathf.Lerp(1.0f, GlobalSetup.UnitsScaleForPhones, UI.PhoneK);
        HealthBarSize       = healthBarSize;
        Category            = category;
        DamageEffects       = damageEffects;
        HalfWidth           = halfWidth;
        Race                = race;
        ResearchTime        = researchTime;
        Mass                = mass;
        AggroTime           = aggroTime;
        AggroRangeFront     = aggroRangeFront;
        AggroRangeBack      = aggroRangeBack;
        AggroMemory         = aggroMemory;
        PositionOffset      = positionOffset;
        DropChance          = dropChance;
        DropPercent         = dropPercent;
        DropAbsolute        = dropAbsolute;
        MinZ                = minZ;
        MaxZ                = maxZ;
        PunchResistance     = punchArmor;
        AlignHorizontally   = alignHorizontally;
        EnergyRegenDependOnHp = energyRegenDependOnHp;
        EnergyMult          = energyMult;
        EnergyMaxMult       = energyMaxMult; 
    }

    /// <summary>
    /// Copied unchanged from UnitConfig.MaxAmmo; it does not depend on level.
    /// </summary>
    public int MaxAmmo
    {
        get;
        private set;
    }
    /// <summary>
    /// Holds the value produced by fastFloat.Encode; read it only through MaxHP, which decodes it.
    /// </summary>
    private float maxHP;
    public float MaxHP
    {
        get { return fastFloat.Decode(maxHP); }
        private set { maxHP = fastFloat.Encode(value); }
    }

    /// <summary>
    /// Same encoded storage as maxHP; use Armor to get the real value.
    /// </summary>
    private float armor;
    public float Armor
    {
        get { return fastFloat.Decode(armor); }
        private set { armor = fastFloat.Encode(value); }
    }

    public float HpRegenSpeed
    {
        get;
        private set;
    }

    public float AutoHealDelay
    {
        get;
        private set;
    }

    public float EnergyRegenSpeed
    {
        get;
        private set;
    }

    public float EnergyRegenDelay
    {
        get;
        private set;
    }

    public float MaxEnergy
    {
        get;
        private set;
    }

    public float InitialEnergy
    {
        get;
        private set;
    }

    public bool EnergyRegenDependOnHp
    {
        get;
        private set;
    }

    public float EnergyMaxMult
    {
        get;
        private set;
    }

    public float EnergyMult
    {
        get;
        private set;
    }

    public float MinDamage
    {
        get;
        private set;
    }

    public float VisionRange
    {
        get;
        private set;
    }

    public float Speed
    {
        get;
        private set;
    }
    
    public float PunchResistance
    {
        get;
        private set;
    }

    public float RotationSpeed
    {
        get;
        private set;
    }
    
    public bool IgnoreTeleports
    {
        get;
        private set;
    }

    public Vector3 HealthBarOffset
    {
        get;
        private set;
    }

    /// <summary>
    /// Already multiplied by HealthBarSizeScale in MakeLevel; unlike HealthBarOffset, it is not
    /// phone-scaled here.
    /// </summary>
    public Vector3 HealthBarSize
    {
        get;
        private set;
    }

    public UnitCategory Category
    {
        get;
        private set;
    }

    public DamageEffect DamageEffects
    {
        get;
        private set;
    }

    public float HalfWidth
    {
        get;
        private set;
    }

    public Race Race
    {
        get;
        private set;
    }

    public float ResearchTime
    {
        get;
        private set;
    }

    public float Mass
    {
        get;
        private set;
    }

    public float AggroTime
    {
        get;
        private set;
    }

    public float AggroRangeFront
    {
        get;
        private set;
    }

    public float AggroRangeBack
    {
        get;
        private set;
    }

    public float AggroMemory
    {
        get;
        private set;
    }

    public Vector3 PositionOffset
    {
        get;
        private set;
    }

    /// <summary>
    /// Drop values are per-level results of MakeLevel on the dropConfig passed to
    /// UnitConfig.MakeLevel.
    /// </summary>
    public ResourceSpeed DropChance
    {
        get;
        private set;
    }

    public ResourceSpeed DropPercent
    {
        get;
        private set;
    }

    public ResourceSpeed DropAbsolute
    {
        get;
        private set;
    }

    public float MinZ
    {
        get;
        private set;
    }

    public float MaxZ
    {
        get;
        private set;
    }

    public bool AlignHorizontally
    {
        get;
        private set;
    }

    /// <summary>
    /// HP and armor are always listed, rounded to whole numbers; speed and max energy are added
    /// only when above float.Epsilon, so a zero value is omitted. The method is virtual, so
    /// subclasses can add rows.
    /// </summary>
    public virtual List<KeyValuePair<string, string>> ToPopupList()
    {
        List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>();
        info.Add(new KeyValuePair<string, string>(Localization.Localize("HP"), Mathf.RoundToInt(MaxHP).ToString()));
        info.Add(new KeyValuePair<string, string>(Localization.Localize("UnitArmor"), Mathf.RoundToInt(Armor).ToString()));
        if (Speed > float.Epsilon)
            info.Add(new KeyValuePair<string, string>(Localization.Localize("UnitSpeed"), Speed.ToString()));
        if (MaxEnergy > float.Epsilon)
            info.Add(new KeyValuePair<string, string>(Localization.Localize("MaxEnergy"), MaxEnergy.ToString()));
        return info;
    }
}
