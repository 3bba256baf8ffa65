/// <summary>
/// Monster states from Idle 0 to Death 3; Idle is the default value.
/// </summary>
public enum MonsterState
{
	Idle,
	Walk,
	Casting,
	Death
}
