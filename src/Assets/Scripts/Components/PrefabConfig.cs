/*
 * Component holding inspector-assigned lists of spell, building, unit, damage-effect,
 * face-texture, popup and music configurations.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabConfig : MonoBehaviour
{
	public List<SpellPrefabConfig> Spells;

	public List<BuildingPrefabConfig> Buildings;

	public List<UnitPrefabConfig> Monsters;

	public List<UnitPrefabConfig> Monsters3D;

	public List<DamageEffectPrefab> DamageEffects;

	public List<Texture2D> DialogFaces;

	public List<IngamePopup> Popups;

	public List<MusicConfig> MusicTracks;
}
