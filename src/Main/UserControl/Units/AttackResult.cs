/// <summary>
/// Attack results; None is 2, so the zero default is SeeEnemy.
/// </summary>
public enum AttackResult
{
	SeeEnemy,
	Attacking,
    None
}
