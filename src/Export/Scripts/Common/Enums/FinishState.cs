/// <summary>
/// Game outcomes; Victory and Defeat are aliases of Win (1) and Lose (3).
/// </summary>
public enum FinishState
{
	None,
	Win,
	Disconnected,
	Lose,
	Victory = Win, Defeat = Lose
}
