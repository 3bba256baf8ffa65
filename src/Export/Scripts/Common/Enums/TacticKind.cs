/// <summary>
/// Tactic kinds: AntiAir 0 (the default), Tank 1, Support 2.
/// </summary>
public enum TacticKind
{
	AntiAir,

	Tank,

	Support
}
