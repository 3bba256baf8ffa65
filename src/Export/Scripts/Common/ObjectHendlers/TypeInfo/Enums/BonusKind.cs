/// <summary>
/// Bonus kinds numbered VipBonusGold 0 through RegistrationBonus 4 in declared order.
/// </summary>
public enum BonusKind
{
	VipBonusGold,
	VipBonusStars,
	VipBonusRubies,
	ChainedBonus,
	RegistrationBonus
}
