/*
 * Gathers every spell definition into one dictionary keyed by SpellKind and answers config,
 * max-level and per-level lookups from it. The static constructor copies the lists from
 * AlienHeroSpells, ElfSpells and SteamHeroSpells, which runs their own static constructors first.
 * The nested DefaultRangedAttack and DefaultMeleeAttack types are SpellConfig presets for plain
 * enemy-targeted attacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SpellsSetup
{
	[Serializable]
	public class DefaultRangedAttack : SpellConfig
	{
		/// <summary>
		/// The ranged preset uses a narrow 10-degree MaxFireAngle, against 45 for the melee preset.
		/// </summary>
		public DefaultRangedAttack()
		{
			this.SpellRange = global::SpellRange.Ranged;
			Kind = SpellTarget.OnEnemy;
			DefaultAttack = true;
			MaxFireAngle = 10f;
			DamageEffects = DamageEffect.Blood;
		}
	}

	[Serializable]
	public class DefaultMeleeAttack : SpellConfig
	{
		public DefaultMeleeAttack()
		{
			this.SpellRange = global::SpellRange.Melee;
			Kind = SpellTarget.OnEnemy;
			DefaultAttack = true;
			MaxFireAngle = 45f;
			DamageEffects = DamageEffect.Blood;
		}
	}

	public static Dictionary<DifficultyLevel, Dictionary<SpellKind, Dictionary<MonsterKind, Dictionary<int, SpellLevelConfig>>>> SpellLevelCache = new Dictionary<DifficultyLevel, Dictionary<SpellKind, Dictionary<MonsterKind, Dictionary<int, SpellLevelConfig>>>>();

	/// <summary>
	/// Filled once by the static constructor; a SpellKind that none of the three lists defines has
	/// no entry.
	/// </summary>
	public static Dictionary<SpellKind, SpellConfig> Spells = new Dictionary<SpellKind, SpellConfig>();

	static SpellsSetup()
	{
		// Dictionary.Add throws on a repeated SpellKind. Inside a static constructor, that
		// surfaces as a TypeInitializationException on the first use of SpellsSetup.
		SpellsSetup.AddSpells(AlienHeroSpells.Spells);
		SpellsSetup.AddSpells(ElfSpells.Spells);
		SpellsSetup.AddSpells(SteamHeroSpells.Spells);
	}

	/// <summary>
	/// Returns null rather than throwing when the kind is missing, so callers must check the
	/// result.
	/// </summary>
	public static SpellConfig GetSpellConfig(SpellKind spellKind)
	{
		SpellConfig result;
		if (SpellsSetup.Spells.TryGetValue(spellKind, out result))
		{
			return result;
		}
		Debug.Log(string.Format("Cannot find spell {0} config", spellKind));
		return null;
	}

	/// <summary>
	/// Falls back to a maximum level of 1 when the spell is unknown.
	/// </summary>
	public static int GetMaxLevel(SpellKind spellKind)
	{
		SpellConfig result;
		if (SpellsSetup.Spells.TryGetValue(spellKind, out result))
		{
			return result.MaxLevel;
		}
		Debug.Log(string.Format("Cannot find spell {0} max level", spellKind));
		return 1;
	}

	public static SpellLevelConfig GetSpellLevelConfig(SpellKind spellKind, MonsterKind monsterKind, int level, int? monsterLevel = null)
	{
		// Uses the indexer, so an unknown spellKind throws KeyNotFoundException instead of logging
		// like the lookups above.
		return SpellsSetup.GetSpellLevelConfig(spellKind, monsterKind, SpellsSetup.Spells[spellKind], level, monsterLevel);
	}

	public static SpellLevelConfig GetSpellLevelConfig(SpellKind spellKind, MonsterKind monsterKind, SpellConfig spellConfig, int spellLevel, int? monsterLevel = null)
	{
		// The result comes entirely from spellConfig.MakeLevel, given the spell level and the
		// optional monster level.
		return spellConfig.MakeLevel(spellLevel, monsterLevel);
	}

	private static void AddSpells(List<SpellConfig> spells)
	{
		foreach (SpellConfig current in spells)
		{
			// Add rejects a duplicate SpellKind with ArgumentException.
			SpellsSetup.Spells.Add(current.SpellKind, current);
		}
	}
}
