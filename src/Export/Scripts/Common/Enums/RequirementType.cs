/// <summary>
/// Requirement categories numbered Building 0 through Any 3 in order.
/// </summary>
public enum RequirementType
{
	Building,
	Spell,
	Monster,
	Any
}
