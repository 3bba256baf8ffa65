/// <summary>
/// Multiplayer kinds numbered None 0 through Cooperative 3 in declared order.
/// </summary>
public enum MultiplayerKind
{
	None,
    Skirmish,
    Deathmatch,
	Cooperative
}
