/// <summary>
/// Damage kinds: Fire is zero and the default, Projectile is one.
/// </summary>
public enum DamageType
{
	Fire,
	Projectile
}
