/// <summary>
/// Spell cooldown groups numbered None 0 through AntAttack 8 in declared order.
/// </summary>
public enum SpellCooldownGroup
{
	None,
	Global,
	RifleShot,
	Hand,
	Hand2,
	MagicSpell,
	Barrel,
	Steam,
	AntAttack
}
