/// <summary>
/// Members are numbered from 0 in order, so Burning is 1. The eruption tags its damage-over-time
/// effect with Burning.
/// </summary>
public enum BuffType
{
	/** Вылечено, % / 5 сек */
	Healing,
	/** Горящий дебафф */
	Burning,
	/** Кислотный дебафф */
	Acid,
	/** Бафф на атаку в осадном режиме, % */
	SiegeMode,
	Haste,
	/** Замороженный */
	Frozen,
	/** Энергетический щит */
	EnergyShield
}
