/*
 * Holds session progress as dictionaries keyed by monster, building, spell, skill and artifact
 * kinds; every table starts empty except ArtifactCount, which starts null.
 */
using System.Collections.Generic;

public class SessionProgress
{
	public Dictionary<MonsterKind, pint> HeroLevel = new Dictionary<MonsterKind, pint>();

	public Dictionary<MonsterKind, pint> SkillPoints = new Dictionary<MonsterKind, pint>();

	public Dictionary<MonsterKind, pint> Experience = new Dictionary<MonsterKind, pint>();

	public Dictionary<MonsterKind, pint> MonsterLevel = new Dictionary<MonsterKind, pint>();

	public Dictionary<BuildingKind, pint> BuildingLevel = new Dictionary<BuildingKind, pint>();

	public Dictionary<SpellKind, pint> HeroSpellLevel = new Dictionary<SpellKind, pint>();

	/// <summary>
	/// Two levels: the inner skill table for a hero kind must be created before entries can be
	/// added to it.
	/// </summary>
	public Dictionary<MonsterKind, Dictionary<SkillKind, pint>> HeroSkillLevel = new Dictionary<MonsterKind, Dictionary<SkillKind, pint>>();

	public Dictionary<int, Artifact> Artifacts = new Dictionary<int, Artifact>();

	public Dictionary<MonsterKind, Dictionary<ArtifactSlot, int[]>> EquippedArtifacts = new Dictionary<MonsterKind, Dictionary<ArtifactSlot, int[]>>();

	/// <summary>
	/// It has no initializer, so it stays null until assigned; check it before reading.
	/// </summary>
	internal Dictionary<ArtifactKind, int> ArtifactCount;

	public Dictionary<MonsterKind, int[]> SkillsForUpgrade = new Dictionary<MonsterKind, int[]>();
}
