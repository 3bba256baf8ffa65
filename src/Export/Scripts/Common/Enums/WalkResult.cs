/// <summary>
/// Walk outcomes: None 0 (the default), Blocked 1, Destroyed 2.
/// </summary>
public enum WalkResult
{
	None,
	Blocked,
	Destroyed
}
