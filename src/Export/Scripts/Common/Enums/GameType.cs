/// <summary>
/// Game types numbered None 0 through AfterNetwork 5 in declared order.
/// </summary>
public enum GameType
{
	None,
	Dev,
	Skirmish,
	Campaign,
	Network,
    AfterNetwork
}
