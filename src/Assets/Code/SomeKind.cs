/// <summary>
/// Holds one of three kinds; each constructor sets only its own field, and the other two keep their
/// enum defaults.
/// </summary>
public class SomeKind
{
	public readonly BuildingKind buildingKind;
	public readonly SpellKind spellKind;
	public readonly MonsterKind monsterKind;

	public SomeKind(BuildingKind buildingKind)
	{
		this.buildingKind = buildingKind;
	}
	public SomeKind(SpellKind spellKind)
	{
		this.spellKind = spellKind;
	}
	public SomeKind(MonsterKind monsterKind)
	{
		this.monsterKind = monsterKind;
	}
}
