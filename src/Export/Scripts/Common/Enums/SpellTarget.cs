/// <summary>
/// Spell target sides; Enemy is an alias of OnEnemy, and both are zero.
/// </summary>
public enum SpellTarget
{
	OnEnemy,
	OnFriend,
	Enemy = OnEnemy
}
