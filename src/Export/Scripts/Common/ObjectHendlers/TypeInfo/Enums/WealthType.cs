/// <summary>
/// Wealth types used by PlayerWealth: RUBIES 0, PREMIUM_ACCOUNT 1, LIVES 2.
/// </summary>
public enum WealthType
{
	RUBIES,
	PREMIUM_ACCOUNT,
	LIVES
}
