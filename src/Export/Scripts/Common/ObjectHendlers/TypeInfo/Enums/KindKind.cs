/// <summary>
/// Categories None 0, Monster 1, Spell 2, Building 3, Artifact 4.
/// </summary>
public enum KindKind
{
	None,
	Monster,
	Spell,
	Building,
	Artifact
}
