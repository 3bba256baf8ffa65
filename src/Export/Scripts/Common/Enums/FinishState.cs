public enum FinishState
{
	None,
	Win,
	Disconnected,
	Lose
}
