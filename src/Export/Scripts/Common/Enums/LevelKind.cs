/// <summary>
/// Level kinds: None 0 (the default), Campaign 1, Endless 2.
/// </summary>
public enum LevelKind
{
	None,
	Campaign,
	Endless
}
