/// <summary>
/// Duel states numbered in declared order, from None 0 to Canceled 7.
/// </summary>
public enum DuelStatus
{
	None,
	UnseenInvite,
	Waiting,
	ReadyGame,
	Started,
	Denied,
	Finished,
	Canceled
}
