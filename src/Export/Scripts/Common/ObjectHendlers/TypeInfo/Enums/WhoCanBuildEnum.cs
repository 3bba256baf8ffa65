/// <summary>
/// Build permissions: All is 0 and the default, while None is 3.
/// </summary>
public enum WhoCanBuildEnum
{
	All,
	Human,
	Computer,
	None
}
