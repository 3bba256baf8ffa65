public enum SpellTarget
{
	OnEnemy,
	OnFriend
}
