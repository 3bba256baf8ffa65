/// <summary>
/// Defeat modes: None is zero and the default, then Resurrect, HeroDeath, Restart.
/// </summary>
public enum DefeatMode
{
	None,
	Resurrect,
	HeroDeath,
	Restart
}
