/*
 * Builds the fixed list of ten spell definitions exposed through the static Spells field; most
 * entries set Race.Human. The static constructor appends each SpellConfig to a single local list.
 * Some are built through an object initializer and others by mutating a reused item reference, and
 * the list is assigned to Spells at the end. SpellsSetup later copies every entry into a
 * dictionary keyed by SpellKind, so no SpellKind here may also appear in the other spell lists.
 * Healing and UltimateShot set no Race and keep whatever SpellConfig gives that field by default.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteamHeroSpells
{
	public static List<SpellConfig> Spells;

	static SteamHeroSpells()
	{
		// list2 to list8 below are aliases of this list, so all ten Adds append here in order.
		List<SpellConfig> list = new List<SpellConfig>();
		// SteamReload is the only entry marked Automatic; like Healing, it does not set ShowInUI
		// and so keeps the SpellConfig default for that field.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.SteamReload,
			Race = Race.Human,
			CanCancelCast = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnFriend,
			Automatic = true,
			MaxFireAngle = 360f,
			CastCost = new GameResources(0, 0, 0, 0),
			CastTime = new lfloat(0.1f),
			ResearchCost = new GameResources(0, 0, 0, 0),
			Reqs = new Requirements(),
			AttackRange = 999f,
			CooldownDelay = new lfloat(3f),
			IncludeCategory = new List<UnitCategory>()
		});
		// SteamShot is this list's DefaultAttack entry and ties its cooldown to a skill through
		// CooldownFromSkill.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.SteamShot,
			Race = Race.Human,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true,
			CanCancelCast = true,
			CanWalkAndCast = true,
			RequiredTouchPhase = TouchPhase.Stationary,
			DefaultAttack = true,
			MaxFireAngle = 50f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			CastCost = new GameResources(0, 0, 0, 1),
			ResearchCost = new GameResources(0, 0, 0, 0),
			Reqs = new Requirements(),
			AttackRange = 7f,
			AttackDamage = 40,
			CooldownDelay = new lfloat(0.2f),
			CooldownFromSkill = SkillKind.ShotPerMinute,
			GlobalCooldown = 0f,
			IncludeCategory = new List<UnitCategory>()
		});
		List<SpellConfig> list2 = list;
		SpellConfig item = new SpellConfig
		{
			SpellKind = SpellKind.JetPack,
			Race = Race.Human,
			SpellRange = SpellRange.Melee,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnFriend,
			MaxFireAngle = 360f,
			ResearchTime = 10f,
			CastCost = new GameResources(0, 0, 0, 0),
			ResearchCost = new GameResources(100, 0, 0, 0),
			Reqs = new Requirements(),
			AttackDamage = 40,
			AttackRange = 0,
			CastTime = 0,
			Duration = 7.5f,
			EffectDuration = 3f,
			CooldownDelay = 20,
			GlobalCooldown = 0,
			Special1 = new lfloat(2f, 0.1f, 0f)
		};
		// Category lists are built separately and then assigned; each spell gets its own list
		// instance, so editing one config's categories never reaches another.
		List<UnitCategory> includeCategory = new List<UnitCategory>();
		includeCategory.Add(UnitCategory.Ground);
		item.IncludeCategory = includeCategory;
		list2.Add(item);
		List<SpellConfig> list3 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.Grenade,
			Race = Race.Human,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true,
			CanWalkAndCast = true,
			MaxFireAngle = 45f,
			ResearchTime = 15f,
			RequiredTouchPhase = TouchPhase.Ended,
			DamageEffects = DamageEffect.Blood | DamageEffect.PoisonBlood | DamageEffect.WoodSparks,
			ShortKey = KeyCode.G,
			CastCost = new GameResources(0, 0, 0, 0),
			ResearchCost = new GameResources(100, 50, 0, 0)
		};
		Requirements reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.SteamShot, 1));
		reqs.Add(new SpellRequirement(SpellKind.JetPack, 1));
		item.Reqs = reqs;
		item.CastTime = 0f;
		item.Duration = 2.5f;
		item.CooldownDelay = 0x19;
		item.AttackRange = 9f;
		item.AttackRange2 = 9f;
		item.SplashAttackRadius = 4f;
		// Grenade puts its damage into SplashAttackDamage, with AttackDamage at zero and MinDamage
		// at -1; CallTheBomb uses the same split of zero direct damage and large splash damage.
		item.AttackDamage = 0f;
		item.MinDamage = -1f;
		item.SplashAttackDamage = 600f;
		item.SplashMaxMonsterCount = 5f;
		item.PunchSpeed = 13f;
		// PunchOffset is the same (0, -3, 0) vector that CallTheBomb uses, which pairs it with a
		// PunchSpeed of 25 against 13 here.
		item.PunchOffset = new Vector3(0f, -3f, 0f);
		item.GlobalCooldown = 0.1f;
		SpellConfig item2 = item;
		includeCategory = new List<UnitCategory>();
		includeCategory.Add(UnitCategory.Ground);
		item2.IncludeCategory = includeCategory;
		list3.Add(item);
		List<SpellConfig> list4 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.SmokeGrenade,
			Race = Race.Human,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true,
			CanWalkAndCast = true,
			MaxFireAngle = 45f,
			RequiredTouchPhase = TouchPhase.Ended,
			ShortKey = KeyCode.S,
			ResearchTime = 15f,
			CastCost = new GameResources(0, 0, 0, 0),
			ResearchCost = new GameResources(75, 25, 0, 0)
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.SteamShot, 1));
		reqs.Add(new SpellRequirement(SpellKind.JetPack, 1));
		item.Reqs = reqs;
		item.CastTime = 0.1f;
		item.Duration = 5f;
		item.CooldownDelay = 20;
		item.GlobalCooldown = 0.1f;
		item.EffectPower = 3f;
		item.EffectDuration = 10;
		item.Special1 = 2;
		item.AttackRange = 7f;
		item.IncludeCategory = new List<UnitCategory>();
		// SmokeGrenade is the only entry in this list that sets DisablePrediction.
		item.DisablePrediction = true;
		list4.Add(item);
		List<SpellConfig> list5 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.FlameThrower,
			Race = Race.Human,
			SpellRange = SpellRange.Ranged,
			ShortKey = KeyCode.C,
			ShowInUI = true,
			CanWalkAndCast = true,
			MaxFireAngle = 30f,
			ResearchTime = 20f,
			RequiredTouchPhase = TouchPhase.Stationary,
			CastCost = new GameResources(0, 0, 0, 0),
			ResearchCost = new GameResources(125, 125, 0, 0)
		};
		// DamageKoef pairs Wooden with a factor of 2, and FlameThrower is the only spell in this
		// list that sets one.
		DamageBonus damageBonus = new DamageBonus();
		damageBonus.Add(UnitCategory.Wooden, 2f);
		item.DamageKoef = damageBonus;
		// item2 and item3 are re-pointed at the FlameThrower object, so Reqs and IncludeCategory
		// land on it rather than on Grenade, which item2 referenced earlier.
		item2 = item;
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.Grenade, 1));
		reqs.Add(new SpellRequirement(SpellKind.SmokeGrenade, 1));
		item2.Reqs = reqs;
		item.AttackDamage = 200f;
		item.EffectPower = 200f;
		item.EffectDuration = 2.5f;
		item.Duration = 5f;
		item.CooldownDelay = 30;
		item.AttackRange = 10f;
		item.CastTime = 0.2f;
		item.GlobalCooldown = 0.1f;
		item.SplashMaxMonsterCount = 99f;
		SpellConfig item3 = item;
		includeCategory = new List<UnitCategory>();
		includeCategory.Add(UnitCategory.Ground);
		item3.IncludeCategory = includeCategory;
		list5.Add(item);
		List<SpellConfig> list6 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.Follow,
			Race = Race.Human,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnFriend,
			ResearchTime = 20f,
			CooldownDelay = 30,
			Duration = 10,
			CastCost = new GameResources(0, 0, 0, 0),
			ResearchCost = new GameResources(50, 50, 0, 0)
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.Grenade, 1));
		reqs.Add(new SpellRequirement(SpellKind.SmokeGrenade, 1));
		item.Reqs = reqs;
		item.AttackRange = 15f;
		item.AttackRange2 = 15f;
		item.EffectPower = 2f;
		item.Special1 = 2f;
		// Unlike the item-named variables around it, item4 here is a category list, not a
		// SpellConfig.
		List<UnitCategory> item4 = new List<UnitCategory>();
		item4.Add(UnitCategory.Ground);
		item4.Add(UnitCategory.Flying);
		item.IncludeCategory = item4;
		list6.Add(item);
		List<SpellConfig> list7 = list;
		item = new SpellConfig
		{
			SpellKind = SpellKind.CallTheBomb,
			Race = Race.Human,
			SpellRange = SpellRange.Melee,
			RequiredTouchPhase = TouchPhase.Ended,
			ShowInUI = true,
			CanWalkAndCast = true,
			MaxFireAngle = 360f,
			ResearchTime = 25f,
			CastCost = new GameResources(0, 0, 0, 0),
			ResearchCost = new GameResources(300, 300, 0, 0)
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.FlameThrower, 1));
		reqs.Add(new SpellRequirement(SpellKind.Follow, 1));
		item.Reqs = reqs;
		item.CastTime = 0.1f;
		item.Duration = 0.5f;
		item.EffectDuration = 3;
		item.CooldownDelay = 0x23;
		item.AttackDamage = 0;
		item.AttackRange = 10;
		item.AttackRange2 = 0.1f;
		item.SplashAttackRadius = 8f;
		item.SplashAttackDamage = 0x1388;
		item.PunchSpeed = 25f;
		item.PunchOffset = new Vector3(0f, -3f, 0f);
		item.GlobalCooldown = 0.1f;
		item.IncludeCategory = new List<UnitCategory>();
		list7.Add(item);
		// Healing is added without a Race, ShowInUI, ResearchCost or IncludeCategory, so those
		// fields keep SpellConfig's defaults. It is the only entry in this list whose CastCost has
		// a nonzero third component.
		list.Add(new SpellConfig
		{
			SpellKind = SpellKind.Healing,
			SpellRange = SpellRange.Ranged,
			CanWalkAndCast = true,
			Kind = SpellTarget.OnFriend,
			MaxFireAngle = 90f,
			CastCost = new GameResources(0, 0, 100, 0),
			AttackDamage = 1000000f,
			CooldownDelay = 2,
			Duration = 0.5f,
			CastTime = 0,
			EffectDuration = 0,
			EffectPower = 0,
			Reqs = new Requirements()
		});
		List<SpellConfig> list8 = list;
		// UltimateShot takes its cast cost from the first GameResources component, unlike the
		// other entries, and it sets no Race.
		item = new SpellConfig
		{
			SpellKind = SpellKind.UltimateShot,
			SpellRange = SpellRange.Ranged,
			ShowInUI = true,
			MaxFireAngle = 90f,
			DamageEffects = DamageEffect.AnyBulletDamage,
			CastCost = new GameResources(0x4b, 0, 0, 0),
			ResearchCost = new GameResources(0x4b, 0, 0, 0)
		};
		reqs = new Requirements();
		reqs.Add(new SpellRequirement(SpellKind.SteamShot, 1));
		item.Reqs = reqs;
		item.ResearchTime = 5f;
		item.AttackDamage = 0x96;
		item.CooldownDelay = 4;
		item.AttackRange = 10;
		item.CastTime = 0.1f;
		item.SplashAttackRadius = 1;
		item.SplashMaxMonsterCount = 3;
		item.GlobalCooldown = 0.3f;
		item.IncludeCategory = new List<UnitCategory>();
		list8.Add(item);
		// Assigned last, so Spells always refers to the finished list.
		SteamHeroSpells.Spells = list;
	}
}
