/*
 * Static registry of prefab configs: spells, buildings, monsters, damage effects, music, dialog
 * faces and popups. Add fills the tables from PrefabConfig assets. The getters read the tables
 * and, for spells, buildings, monsters and damage effects, fall back to a GameLogic.AddPlain
 * factory and log when nothing is found. Duplicate checks in Add cover a single PrefabConfig only,
 * so a later config overwrites earlier entries of the same kind.
 */
using System.Collections.Generic;
using UnityEngine;


public static class PrefabLibrary
{
	internal static Dictionary<SpellKind, SpellPrefabConfig> spells = new Dictionary<SpellKind, SpellPrefabConfig>();
	internal static Dictionary<BuildingKind, BuildingPrefabConfig> buildings = new Dictionary<BuildingKind, BuildingPrefabConfig>();
	/// <summary>
	/// The three monster arrays are indexed by the integer value of MonsterKind, so every kind used
	/// must lie in 0..312.
	/// </summary>
	static UnitPrefabConfig[] monsters = new UnitPrefabConfig[313];
	static UnitPrefabConfig[] monsters2D = new UnitPrefabConfig[313];
	static UnitPrefabConfig[] monsters3D = new UnitPrefabConfig[313];
	internal static Dictionary<DamageEffect, DamageEffectPrefab> damageEffects = new Dictionary<DamageEffect, DamageEffectPrefab>();
	/// <summary>
	/// Keyed by texture asset name, as filled in Add.
	/// </summary>
	internal static Dictionary<string, Texture2D> dialogFaces = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Keyed by the concrete runtime type of each popup component, so lookups must pass that exact
	/// type rather than a base type.
	/// </summary>
	internal static Dictionary<System.Type, IngamePopup> popups = new Dictionary<System.Type, IngamePopup>();

	internal static Dictionary<MusicTrackKind, MusicConfig> musics = new Dictionary<MusicTrackKind, MusicConfig>();

	static void CheckComponent<T>(GameObject go) where T : MonoBehaviour
	{
	}

	static void CheckNetworkView(GameObject go)
	{
	}

	public static Texture2D GetFace(string faceId)
	{
		// A missing face is logged as an error and yields null rather than throwing.
		if (!dialogFaces.ContainsKey(faceId))
		{
			Debug.LogError("Cannot find face " + faceId);
			return null;
		}
		return dialogFaces[faceId];
	}

	public static IngamePopup GetPopup(System.Type type)
	{
		IngamePopup popup;
		if (popups.TryGetValue(type, out popup))
			return popup;

		Debug.LogError("Cannot find popup from " + popups.Count + ": " + type);
		return null;
	}

    /// <summary>
    /// Lookup order is the table, then GameLogic.AddPlainSpellPrefab. A stored null counts as
    /// missing, and assert false only suppresses the error log.
    /// </summary>
    public static SpellPrefabConfig GetSpellPrefabConfig(SpellKind spellKind, bool assert = true)
	{
		SpellPrefabConfig spell;
		if (spells.TryGetValue(spellKind, out spell) && spell != null)
			return spell;

		spell = GameLogic.AddPlainSpellPrefab(spellKind);
		if (spell != null)
			return spell;

		if (assert)
			Debug.LogError(string.Format("Cannot find spell {0} prefab", spellKind));
		return null;
	}

	public static SpellConfig GetSpellConfig(SpellKind spellKind)
	{
		return SpellsSetup.GetSpellConfig(spellKind);
	}

	/// <summary>
	/// Same table-then-GameLogic fallback as spells, but a miss is always logged as an error.
	/// </summary>
	public static BuildingPrefabConfig GetBuildingPrefabConfig(BuildingKind buildingKind)
	{
		BuildingPrefabConfig building;
		if (buildings.TryGetValue(buildingKind, out building) && building != null)
			return building;

		building = GameLogic.AddPlainBuildingPrefab(buildingKind);
		if (building != null)
			return building;

		Debug.LogError(string.Format("Cannot find building {0} prefab", buildingKind));
		return null;
	}
	/// <summary>
	/// Search order is the 2D table (only when QualityDetection.Use2DMonsters is set), then the
	/// main table, then the 3D table, then GameLogic. Example: with 2D off and a kind registered in
	/// both Monsters and Monsters3D, the Monsters entry wins.
	/// </summary>
	internal static UnitPrefabConfig GetMonsterPrefabConfig(MonsterKind monsterKind, bool assert = true)
	{
		UnitPrefabConfig monster = null;
		if (QualityDetection.Use2DMonsters)
		{
			monster = monsters2D[(int)monsterKind];
			if (monster != null)
				return monster;
		}

		monster = monsters[(int)monsterKind];
		if (monster != null)
			return monster;

		monster = monsters3D[(int)monsterKind];
		if (monster != null)
			return monster;

		monster = GameLogic.AddPlainMonsterPrefab(monsterKind);
		if (monster != null)
			return monster;

		if (assert)
			Debug.LogError(string.Format("Cannot find monster {0} prefab", monsterKind));
		return null;
	}

	/// <summary>
	/// Unlike the spell and building getters, an entry found in the table is returned even if it is
	/// null, and a miss is logged with Debug.Log, not as an error.
	/// </summary>
	internal static DamageEffectPrefab GetDamageEffectPrefab(DamageEffect damageEffect)
	{
		DamageEffectPrefab damageEffectPref;
		if (damageEffects.TryGetValue(damageEffect, out damageEffectPref))
			return damageEffectPref;

		damageEffectPref = GameLogic.AddPlainDamageEffectPrefab(damageEffect);
		if (damageEffectPref != null)
			return damageEffectPref;

		Debug.Log(string.Format("Cannot find damage effects {0} prefab", damageEffect));
		return null;
	}

	/// <summary>
	/// Each PrefabConfig gets fresh duplicate-tracking sets. Within one config the first entry of a
	/// kind is kept and later ones are logged. Across configs, plain assignment means the last
	/// config added wins.
	/// </summary>
	public static void Add(List<PrefabConfig> list)
	{
		foreach (var prefabConfig in list)
		{
			var listSpellKinds = new HashSet<SpellKind>();

			var listBuildingKinds = new HashSet<BuildingKind>();
			var listMonsterKinds = new Dictionary<MonsterKind, UnitPrefabConfig>();
			var listMonsterKinds3D = new Dictionary<MonsterKind, UnitPrefabConfig>();
			var listDamagEffectKinds = new HashSet<DamageEffect>();

			foreach (var spell in prefabConfig.Spells)
			{
				if (listSpellKinds.Contains(spell.SpellKind))
					Debug.Log("Spell already exists " + spell.name + " " + spell.SpellKind);
				else
				{
					listSpellKinds.Add(spell.SpellKind);
					spells[spell.SpellKind] = spell;

					// copy prefabConfig
					var spellValue = spell.gameObject.GetComponent<Spell>();
					if (spellValue != null)
						spellValue.prefabConfig = spell;
					else
						Debug.LogError("No Spell in " + spell);
				}
			}

			foreach (var building in prefabConfig.Buildings)
			{
				// Null buildings are skipped before reading BuildingKind, so they never reach the
				// table or the component checks.
				if (building == null)
				{
					Debug.Log("Null building in " + prefabConfig);
					continue;
				}
				else if (listBuildingKinds.Contains(building.BuildingKind))
				{
					Debug.Log("Building already exists " + building.name + " " + building.BuildingKind + " in " + prefabConfig);
					continue;
				}
				else
				{
					listBuildingKinds.Add(building.BuildingKind);
					buildings[building.BuildingKind] = building;
				}

				CheckComponent<Building>(building.gameObject);
				CheckComponent<Attackable>(building.gameObject);
				CheckComponent<GraphTraveler>(building.gameObject);
				CheckComponent<HealthBar>(building.gameObject);
				CheckNetworkView(building.gameObject);
			}

			foreach (var monst in prefabConfig.Monsters)
			{
				if (monst != null)
				{
					// A duplicated monster kind is reported as an error, and the first prefab
					// stays registered.
					if (listMonsterKinds.ContainsKey(monst.MonsterKind))
						Debug.LogError("Duplicated " + monst.MonsterKind + " " + monst.name + " vs " + listMonsterKinds[monst.MonsterKind]);
					else
					{
						listMonsterKinds.Add(monst.MonsterKind, monst);
						// Stored at the same integer index that GetMonsterPrefabConfig and
						// ContainsMonster read.
						monsters[(int)monst.MonsterKind] = monst;
						CheckMonster(monst);
					}
				}
				else
					Debug.LogError(prefabConfig + " No Monster prefab in level + " + Application.loadedLevel);
			}

			foreach (var monst in prefabConfig.Monsters3D)
			{
				if (monst != null)
				{
					if (listMonsterKinds3D.ContainsKey(monst.MonsterKind))
						Debug.LogError("Duplicated " + monst.MonsterKind + " in 2D " + monst.name + " vs " + listMonsterKinds3D[monst.MonsterKind]);
					else
					{
						listMonsterKinds3D.Add(monst.MonsterKind, monst);
						monsters3D[(int)monst.MonsterKind] = monst;
						CheckMonster(monst);
					}
				}
				else
					Debug.LogError(prefabConfig + " No Monster prefab in level + " + Application.loadedLevel);
			}

			foreach (var damageEffect in prefabConfig.DamageEffects)
            {
				if (listDamagEffectKinds.Contains(damageEffect.DamageEffect))
					Debug.Log("Damage effect already exists " + damageEffect.name + " " + damageEffect.DamageEffect);
				else
				{
					listDamagEffectKinds.Add(damageEffect.DamageEffect);
					damageEffects[damageEffect.DamageEffect] = damageEffect;
				}
			}

			// Music goes through AddMusic, which has no duplicate check, so the last track of a
			// kind wins.
			foreach (var musicTrack in prefabConfig.MusicTracks)
			{
				AddMusic(musicTrack);
			}

            foreach (var face in prefabConfig.DialogFaces)
            {
                // Faces are keyed by asset name, so two textures with the same name replace each
                // other.
                dialogFaces[face.name] = face;
            }

			foreach (var popup in prefabConfig.Popups)
			{
				if (popup == null)
					Debug.LogError("Null popup in " + prefabConfig);
				else
					popups[popup.GetType()] = popup;
			}
		}
	}

	/// <summary>
	/// Disables the AI component and turns off root motion on the registered prefab itself. Copies
	/// instantiated from it therefore start with AI disabled and no root motion.
	/// </summary>
	public static void CheckMonster(UnitPrefabConfig x)
	{
		CheckNetworkView(x.gameObject);
		CheckComponent<Monster>(x.gameObject);
		CheckComponent<Attackable>(x.gameObject);
		CheckComponent<GraphTraveler>(x.gameObject);
		CheckComponent<HealthBar>(x.gameObject);
		CheckComponent<MobAnimator>(x.gameObject);
		var ai = x.GetComponent<AbstractAI>();
		if (ai != null)
			ai.enabled = false;

		var animator = x.GetComponent<Animator>();
		if (animator != null)
			animator.applyRootMotion = false;
	}

	public static void AddMusic(MusicConfig musicConfig)
	{
		musics[musicConfig.TrackKind] = musicConfig;
	}

	/// <summary>
	/// Checks only the three arrays, with no GameLogic fallback, so kinds that only
	/// GetMonsterPrefabConfig's factory can supply report false here.
	/// </summary>
	public static bool ContainsMonster(MonsterKind monsterKind)
	{
		return monsters[(int)monsterKind] != null || monsters2D[(int)monsterKind] != null || monsters3D[(int)monsterKind] != null;
	}
}
