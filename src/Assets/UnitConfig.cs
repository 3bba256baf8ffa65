/*
 * Per-unit base stats, many stored as lfloat values that MakeLevel resolves for one level into a
 * read-only UnitLevelConfig. HP, speed, auto-heal speed and armor go through lfloat.ApplyKoef with
 * their matching Koef field and maxLevel; the other lfloat fields use lfloat.GetValue for the
 * level alone. Drop settings come from the dropConfig argument, not from the obsolete DropChance
 * and DropPercent fields.
 */
using System;
using UnityEngine;

public class UnitConfig
{
	/// <summary>
	/// The default factor of 0.05 is passed with MaxHP to lfloat.ApplyKoef; AutoHealSpeedKoef has
	/// the same default.
	/// </summary>
	public float				MaxHpKoef = 0.05f;
	public lfloat				Speed;
	public float				SpeedKoef;
	public lfloat				VisionRange;
    public lfloat				MaxHP;
    public lfloat				AutoHealSpeed;
	public float				AutoHealSpeedKoef = 0.05f;
    public lfloat				AutoHealDelay;

	public lfloat				EnergyRegenSpeed;
	public lfloat				EnergyRegenDelay;
	public lfloat				MaxEnergy;
	public lfloat				InitialEnergy;
	public lfloat				EnergyMult = 1.0f;
	public lfloat				EnergyMaxMult = 1.0f;

	public lfloat				Armor;
	public float				ArmorKoef;
	public lfloat				MinDamage;
	public lfloat				PunchResistance;
	public float				RotationSpeed = 5.0f;
    public bool					IgnoreTeleports;
	public Vector3				HealthBarOffset = new Vector3(0, 2, 0);
	/// <summary>
	/// Initialised from a Vector2, so z is 0; MakeLevel multiplies it by HealthBarSizeScale, e.g.
	/// (1, 0.1, 0) at scale 2 gives (2, 0.2, 0).
	/// </summary>
	public Vector3				HealthBarSize = new Vector2(1, 0.1f);
	public float				HealthBarSizeScale = 1.0f;
	public UnitCategory			Category;
    public DamageEffect         DamageEffects;
    public float				HalfWidth;
    public Race					Race;
    public float				ResearchTime;
    public float				Mass;
    public float				AggroTime;
    public float				AggroRangeFront;
    public float				AggroRangeBack;
    public float				AggroMemory;
    public Vector3				PositionOffset;

    [Obsolete]
	public ResourceSpeed		DropChance = new ResourceSpeed();
    [Obsolete]
    public ResourceSpeed		DropPercent = new ResourceSpeed();

    public float				MinZ;
    public float				MaxZ;
    public int					MaxAmmo;
	public bool					AlignHorizontally;
	public bool					EnergyRegenDependOnHp;

	public UnitLevelConfig MakeLevel(int level, int maxLevel, GoldSetup.DropConfig dropConfig)
	{
		float		maxHP			= lfloat.ApplyKoef(MaxHP, MaxHpKoef, level, maxLevel);
		float		speed			= lfloat.ApplyKoef(Speed, SpeedKoef, level, maxLevel);
		float		energyMult		= lfloat.GetValue(EnergyMult, level);

		// Arguments are positional and must follow the UnitLevelConfig constructor's order
		// exactly; many neighbours share a type, so a swap still compiles.
		return new UnitLevelConfig(MaxAmmo, maxHP, lfloat.ApplyKoef(AutoHealSpeed, AutoHealSpeedKoef, level, maxLevel), lfloat.GetValue(AutoHealDelay, level), lfloat.GetValue(EnergyRegenSpeed, level), lfloat.GetValue(EnergyRegenDelay, level), lfloat.GetValue(MaxEnergy, level), lfloat.GetValue(InitialEnergy, level),
								   lfloat.ApplyKoef(Armor, ArmorKoef, level, maxLevel), lfloat.GetValue(MinDamage, level), lfloat.GetValue(VisionRange, level), speed, RotationSpeed, IgnoreTeleports,
			                       HealthBarOffset, HealthBarSize * HealthBarSizeScale, Category, DamageEffects, HalfWidth, Race, ResearchTime, Mass, AggroTime, AggroRangeFront, AggroRangeBack, AggroMemory, PositionOffset,
                                   dropConfig.DropChance.MakeLevel(level), dropConfig.DropPercent.MakeLevel(level), dropConfig.DropAbsolute.MakeLevel(level), MinZ, MaxZ, lfloat.GetValue(PunchResistance, level), AlignHorizontally, EnergyRegenDependOnHp, energyMult, lfloat.GetValue(EnergyMaxMult, level));
	}

	public UnitConfig Clone()
	{
		return Cloner.Clone(this);
	}
}
