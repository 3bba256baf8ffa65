/*
 * Builds, once, the fixed list of eight Race.Nature spell definitions exposed through the static
 * Spells field. The static constructor fills one local list with SpellConfig objects. Some are
 * built through object initializers and others by mutating a reused item variable after
 * construction. The list is published only at the end, so any reader that triggers the constructor
 * sees every entry. SpellsSetup copies these entries into a dictionary keyed by SpellKind, so no
 * SpellKind here may also appear in the other spell lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElfSpells
{
	/// <summary>
	/// Assigned once by the static constructor; the list object is shared, so any caller that adds
	/// or removes entries changes it for every later reader, including SpellsSetup when it first
	/// loads.
	/// </summary>
	public static List<SpellConfig> Spells;

	static ElfSpells()
	{
		// All entries go into this one list; list2 through list6 below are only further references
		// to it, so each Add made through them appends here in order.
		List<SpellConfig> list = new List<SpellConfig>();
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.GlobalLightning,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			ShortKey = KeyCode.L,
			ShowInUI = true,
			MaxFireAngle = 90f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			AttackDamage = 190,
			CooldownDelay = 10,
			AttackRange = 1000,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			EffectDuration = 0.25f,
			IncludeCategory = new List<UnitCategory>()
		});
		// Lightning is the only entry in this list marked DefaultAttack, and it also ties its
		// cooldown to a skill through CooldownFromSkill.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.Lightning,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			RequiredTouchPhase = TouchPhase.Stationary,
			ShortKey = KeyCode.L,
			ShowInUI = true,
			CanWalkAndCast = true,
			DefaultAttack = true,
			MaxFireAngle = 20f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			AttackDamage = 40,
			AttackDamageByHeroLevel = new lfloat(0f, 0f, 0f),
			CooldownDelay = 0.15f,
			CooldownFromSkill = SkillKind.ShotPerMinute,
			GlobalCooldown = 0,
			AttackRange = 8,
			CastCost = new GameResources(0, 0, 0, 6),
			CastTime = 0,
			EffectDuration = 0.3f,
			IncludeCategory = new List<UnitCategory>(),
			ResearchCost = new GameResources(0, 0, 0, 0),
			Reqs = new Requirements()
		});
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.ChainLightning,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			ShortKey = KeyCode.C,
			Reqs = new Requirements(),
			ShowInUI = true,
			CanWalkAndCast = true,
			MaxFireAngle = 90f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			RequiredTouchPhase = TouchPhase.Ended,
			ResearchTime = 10f,
			CastCost = new GameResources(0, 0, 0, 0x19),
			ResearchCost = new GameResources(100, 0, 0, 0),
			AttackDamage = 250,
			CooldownDelay = 15,
			AttackRange = 10,
			CastTime = 0,
			GlobalCooldown = 0.1f,
			SplashMaxMonsterCount = 5,
			Special1 = 0.8f,
			SplashAttackRadius = 4,
			IncludeCategory = new List<UnitCategory>()
		});
		List<SpellConfig> list2 = list;
		// From here on, entries are built in two stages: an initializer sets the identity fields,
		// then the same object is mutated through item before being appended. SpellConfig is a
		// class, since other types derive from it, so item, item2 and the similar variables are
		// references, and a field set through any of them changes the single object that gets
		// added.
		SpellConfig item = new SpellConfig
		{
			SpellKind = SpellKind.BallLightning,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true
		};
		// A fresh Requirements is created for each spell, so prerequisite entries added for one
		// spell never appear on another.
		Requirements reqs = new Requirements();
		// Requirements name spells defined earlier in this list and form a chain: Lightning and
		// ChainLightning lead to BallLightning and Tornado, those two lead to Blizzard and
		// Earthquake, and those two lead to VolcanoEruption.
		reqs.Add(new SpellRequirement(SpellKind.Lightning, 1));
		reqs.Add(new SpellRequirement(SpellKind.ChainLightning, 1));
		item.Reqs = reqs;
		item.CanWalkAndCast = true;
		item.MaxFireAngle = 90f;
		item.DamageEffects = DamageEffect.AnyBulletDamage;
		item.ResearchTime = 15f;
		item.CastCost = new GameResources(0, 0, 0, 50);
		item.ResearchCost = new GameResources(75, 0x4b, 0, 0);
		item.CooldownDelay = 20;
		item.AttackRange = 1;
		item.CastTime = 0;
		item.GlobalCooldown = 0.1f;
		item.AttackDamage = 100;
		item.EffectDuration = 10;
		item.Special1 = 0;
		item.AttackRange2 = 10;
		item.IncludeCategory = new List<UnitCategory>();
		list2.Add(item);
		List<SpellConfig> list3 = list;
		// Reassigning item starts a new object; the previous one stays in the list because Add has
		// already stored its reference.
		item = new SpellConfig
		{
			SpellKind = SpellKind.Tornado,
			Race = Race.Nature,
			SpellRange = SpellRange.Melee,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.Lightning, 1));
		reqs.Add(new SpellRequirement(SpellKind.ChainLightning, 1));
		item.Reqs = reqs;
		item.CanWalkAndCast = true;
		item.MaxFireAngle = 180f;
		item.DamageEffects = DamageEffect.AnyBulletDamage;
		item.ResearchTime = 15f;
		item.CastCost = new GameResources(0, 0, 0, 50);
		item.ResearchCost = new GameResources(100, 50, 0, 0);
		item.CastTime = 0;
		item.Duration = 5;
		item.CooldownDelay = 20;
		item.GlobalCooldown = 0.1f;
		// item2 and item3 are only other names for item, so both category lists end up on the
		// Tornado config itself.
		SpellConfig item2 = item;
		item2.ExcludeCategory = new List<UnitCategory>
		{
			UnitCategory.Hero,
			UnitCategory.Massive,
			UnitCategory.Building,
			UnitCategory.Invul
		};
		SpellConfig item3 = item;
		item3.IncludeCategory = new List<UnitCategory>
		{
			UnitCategory.Ground,
			UnitCategory.Flying
		};
		// These range assignments come after the category lists, but order does not matter because
		// every assignment hits the same object.
		item.AttackRange = 10;
		item.AttackRange2 = 2;
		list3.Add(item);
		List<SpellConfig> list4 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.Blizzard,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.BallLightning, 1));
		reqs.Add(new SpellRequirement(SpellKind.Tornado, 1));
		item.Reqs = reqs;
		item.CanWalkAndCast = true;
		item.MaxFireAngle = 45f;
		item.ResearchTime = 20f;
		item.RequiredTouchPhase = TouchPhase.Ended;
		item.DamageEffects = DamageEffect.Sparks;
		item.CastCost = new GameResources(0, 0, 0, 0x4b);
		item.ResearchCost = new GameResources(0xaf, 50, 0, 0);
		item.CastTime = 0.5f;
		item.Duration = 100;
		item.EffectPower = 0;
		item.EffectDuration = 10;
		item.CooldownDelay = 0x19;
		item.AttackRange = 9;
		item.AttackRange2 = 8;
		item.AttackDamage = 100;
		item.GlobalCooldown = 0.1f;
		// item2 now points at the Blizzard config, so this assignment no longer touches Tornado.
		item2 = item;
		item2.IncludeCategory = new List<UnitCategory>
		{
			UnitCategory.Ground
		};
		SpellConfig item4 = item;
		item4.ExcludeCategory = new List<UnitCategory>
		{
			UnitCategory.Building,
			UnitCategory.Hero,
			UnitCategory.Invul
		};
		list4.Add(item);
		List<SpellConfig> list5 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.Earthquake,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.BallLightning, 1));
		reqs.Add(new SpellRequirement(SpellKind.Tornado, 1));
		item.Reqs = reqs;
		// DamageKoef pairs a unit category with a factor, here Hero with 0.5; Earthquake is the
		// only spell in this list that sets one.
		DamageBonus damageBonus = new DamageBonus();
		damageBonus.Add(UnitCategory.Hero, 0.5f);
		item.DamageKoef = damageBonus;
		item.CanWalkAndCast = true;
		// Earthquake is the only spell in this list that sets DisablePrediction.
		item.DisablePrediction = true;
		item.ResearchTime = 20f;
		item.RequiredTouchPhase = TouchPhase.Ended;
		item.CastCost = new GameResources(0, 0, 0, 0x4b);
		item.ResearchCost = new GameResources(250, 250, 0, 0);
		item.CastTime = 1;
		item.Duration = 5;
		item.MaxFireAngle = 10f;
		item.CooldownDelay = 0x19;
		item.AttackRange = 0x3e8;
		item.AttackDamage = 100;
		item.GlobalCooldown = 0.1f;
		item2 = item;
		item2.ExcludeCategory = new List<UnitCategory>
		{
			UnitCategory.MainBuilding,
			UnitCategory.Invul
		};
		SpellConfig item5 = item;
		item5.IncludeCategory = new List<UnitCategory>
		{
			UnitCategory.Ground
		};
		list5.Add(item);
		List<SpellConfig> list6 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.VolcanoEruption,
			Race = Race.Nature,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.Blizzard, 1));
		reqs.Add(new SpellRequirement(SpellKind.Earthquake, 1));
		item.Reqs = reqs;
		item.CanWalkAndCast = true;
		item.ResearchTime = 25f;
		item.RequiredTouchPhase = TouchPhase.Ended;
		item.DamageEffects = DamageEffect.AnyBulletDamage;
		item.CastCost = new GameResources(0, 0, 0, 100);
		item.ResearchCost = new GameResources(250, 250, 0, 0);
		item.CastTime = 0;
		item.Duration = 1;
		item.CooldownDelay = 30;
		item.AttackRange = 8;
		item.AttackRange2 = 2;
		item.AttackDamage = 500;
		item.GlobalCooldown = 0.1f;
		SpellConfig item6 = item;
		item6.IncludeCategory = new List<UnitCategory>
		{
			UnitCategory.Ground
		};
		list6.Add(item);
		// Publishing happens last, so Spells is never seen half-built through normal static
		// access.
		ElfSpells.Spells = list;
	}
}
