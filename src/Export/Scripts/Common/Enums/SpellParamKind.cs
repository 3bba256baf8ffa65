/// <summary>
/// Spell parameter names numbered AttackDamage 0 through Special1 11 in declared order.
/// </summary>
public enum SpellParamKind
{
	AttackDamage,
	AttackRange,
	AttackRange2,
	EffectPower,
	EffectDuration,
	Duration,
	CooldownDelay,
	CastTime,
	SplashAttackDamage,
	SplashAttackRadius,
	SplashMaxMonsterCount,
	Special1
}
