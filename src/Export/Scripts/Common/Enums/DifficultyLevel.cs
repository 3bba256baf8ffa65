/// <summary>
/// Difficulty levels ordered Easy 1 through Insane 4; None is 0.
/// </summary>
public enum DifficultyLevel
{
	None,
	Easy,
	Normal,
	Hard,
	Insane
}
