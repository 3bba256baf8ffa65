/// <summary>
/// Player slots from Human 1 to Max 9; Unknown is an alias of None (0).
/// </summary>
public enum Player
{
	None,
	Human = 1,
	Computer,
	Network1,
	Network2,
	ComputerAlly,
	Neutral = 6,
	AgainstAll,
	HumanAlly,
	Max,
	Unknown = None
}
