/// <summary>
/// Connection states numbered None 0 to Stopping 3 in declared order.
/// </summary>
public enum GameState
{
	None,
	Waiting,
	Connected,
	Stopping
}
