/// <summary>
/// Node access levels: All is 0 and the default, while None is 2.
/// </summary>
public enum NodeAccess
{
	All,
	OnlyMobs,
	None
}
