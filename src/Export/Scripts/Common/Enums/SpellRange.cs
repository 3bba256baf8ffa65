/// <summary>
/// Spell ranges: None 0 (the default), Ranged 1, Melee 2.
/// </summary>
public enum SpellRange
{
	None,
	Ranged,
	Melee
}
