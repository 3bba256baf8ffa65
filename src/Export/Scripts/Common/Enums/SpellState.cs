/// <summary>
/// Spell states from Idle 0 to Locked 6, in declared order.
/// </summary>
public enum SpellState
{
	Idle,
	Casting,
	Cooldown,
	Researching,
	Researched,
	Unlocked,
	Locked
}
