/// <summary>
/// Reward types numbered RUBIES 0 through STARS 4 in declared order.
/// </summary>
public enum RewardType
{
	RUBIES,
	GOLD,
	ITEM,
	LIFE,
	STARS
}
