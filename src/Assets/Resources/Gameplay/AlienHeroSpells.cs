/*
 * Builds the Aliens hero's spells once, in the static constructor, and publishes them in Spells.
 * Each config's Reqs form a research tree. AlienShot needs nothing, and StealUnit needs AlienShot.
 * ReverseTeleportation and InstantReinforcements need AlienShot and StealUnit. EnergyWall and
 * PoisonousSmoke need those two, and OrbitalBombardment needs EnergyWall and PoisonousSmoke.
 * Spells is assigned only after all seven configs are in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlienHeroSpells
{
	/// <summary>
	/// Public and writable; the static constructor fills it the first time the class is used.
	/// </summary>
	public static List<SpellConfig> Spells;

	static AlienHeroSpells()
	{
		List<SpellConfig> list = new List<SpellConfig>();
		// AlienShot is the only spell here marked DefaultAttack. It has no research cost, an empty
		// Requirements, and RequiredTouchPhase set to Stationary where the others given a phase
		// use Ended. Its cooldown names the ShotPerMinute skill.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.AlienShot,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Stationary,
			ShowInUI = true,
			CanCancelCast = true,
			CanWalkAndCast = true,
			DefaultAttack = true,
			Kind = SpellTarget.OnEnemy,
			MaxFireAngle = 30f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			AttackDamage = 40,
			CooldownDelay = 0.2f,
			CooldownFromSkill = SkillKind.ShotPerMinute,
			GlobalCooldown = 0,
			AttackRange = 7.5f,
			CastCost = new GameResources(0, 0, 0, 1),
			CastTime = 0,
			ResearchCost = new GameResources(0, 0, 0, 0),
			Reqs = new Requirements(),
			IncludeCategory = new List<UnitCategory>()
		});

		// Each spell gets a fresh Requirements, so changing one spell's requirements leaves the
		// others alone.
		Requirements reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.AlienShot, 1));
		// StealUnit cannot target units in the Invul or Hero categories, and it is the only spell
		// here with a nonzero CastTime (0.5).
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.StealUnit,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnEnemy,
			MaxFireAngle = 90f,
			DamageEffects = DamageEffect.StealUnitEffect,
			ResearchTime = 10f,
			CastCost = new GameResources(0, 0, 0, 50),
			ResearchCost = new GameResources(100, 0, 0, 0),
			CooldownDelay = 20,
			AttackRange = 8,
			CastTime = 0.5f,
			GlobalCooldown = 0.1f,
			Reqs = reqs,
			ExcludeCategory = new List<UnitCategory> { UnitCategory.Invul, UnitCategory.Hero },
			IncludeCategory = new List<UnitCategory>()
		});

		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.AlienShot, 1));
		reqs.Add(new SpellRequirement(SpellKind.StealUnit, 1));
		// Excludes the same categories as StealUnit, but fires in any direction (MaxFireAngle 360)
		// at a shorter AttackRange of 6.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.ReverseTeleportation,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnEnemy,
			MaxFireAngle = 360f,
			ResearchTime = 15f,
			CastCost = new GameResources(0, 0, 0, 50),
			ResearchCost = new GameResources(100, 50, 0, 0),
			CooldownDelay = 20,
			AttackRange = 6,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			Reqs = reqs,
			ExcludeCategory = new List<UnitCategory> { UnitCategory.Invul, UnitCategory.Hero },
			IncludeCategory = new List<UnitCategory>()
		});

		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.AlienShot, 1));
		reqs.Add(new SpellRequirement(SpellKind.StealUnit, 1));
		// The only spell here that leaves RequiredTouchPhase unset, so it keeps SpellConfig's
		// default. It targets friends with AttackRange 999.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.InstantReinforcements,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnFriend,
			MaxFireAngle = 360f,
			ResearchTime = 15f,
			CastCost = new GameResources(0, 0, 0, 50),
			ResearchCost = new GameResources(75, 75, 0, 0),
			CooldownDelay = 25,
			AttackRange = 999,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			Reqs = reqs,
			IncludeCategory = new List<UnitCategory>()
		});

		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.ReverseTeleportation, 1));
		reqs.Add(new SpellRequirement(SpellKind.InstantReinforcements, 1));
		// Targets friends. It is the only spell here that sets both Duration and EffectDuration,
		// each to 10.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.EnergyWall,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnFriend,
			MaxFireAngle = 360f,
			ResearchTime = 20f,
			CastCost = new GameResources(0, 0, 0, 75),
			ResearchCost = new GameResources(200, 150, 0, 0),
			CooldownDelay = 25,
			AttackRange = 8,
			AttackRange2 = 6,
			Duration = 10,
			EffectDuration = 10,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			Reqs = reqs,
			IncludeCategory = new List<UnitCategory>()
		});

		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.ReverseTeleportation, 1));
		reqs.Add(new SpellRequirement(SpellKind.InstantReinforcements, 1));
		// Combines a direct AttackDamage of 50 with EffectPower 20 over EffectDuration 5, within a
		// 180-degree fire angle.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.PoisonousSmoke,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnEnemy,
			MaxFireAngle = 180f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			ResearchTime = 20f,
			CastCost = new GameResources(0, 0, 0, 75),
			ResearchCost = new GameResources(250, 200, 0, 0),
			CooldownDelay = 25,
			AttackRange = 8,
			AttackRange2 = 3,
			AttackDamage = 50,
			EffectPower = 20,
			EffectDuration = 5,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			Reqs = reqs,
			IncludeCategory = new List<UnitCategory>()
		});

		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.EnergyWall, 1));
		reqs.Add(new SpellRequirement(SpellKind.PoisonousSmoke, 1));
		// The last spell in the tree, with the highest damage (500), cast cost (100) and cooldown
		// (30) in this list.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.OrbitalBombardment,
			Race = Race.Aliens,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnEnemy,
			MaxFireAngle = 360f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			ResearchTime = 25f,
			CastCost = new GameResources(0, 0, 0, 100),
			ResearchCost = new GameResources(250, 250, 0, 0),
			CooldownDelay = 30,
			AttackRange = 8,
			AttackRange2 = 2,
			AttackDamage = 500,
			Duration = 1,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			Reqs = reqs,
			IncludeCategory = new List<UnitCategory>()
		});
		Spells = list;
	}
}
