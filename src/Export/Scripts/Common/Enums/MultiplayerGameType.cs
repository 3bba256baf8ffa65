/// <summary>
/// Multiplayer game types numbered None 0 through Duel 4 in declared order.
/// </summary>
public enum MultiplayerGameType
{
	None,
	Ranked,
	Unranked,
	Coop,
	Duel
}
