using UnityEngine;

/// <summary>
/// Launches a projectile at the target.
/// </summary>
public class MobAnimatorLaunchProjectile : MobAnimatorAbstractEffect
{
	public Projectile rocketPrefab;
	public SoundPool hitSound;
	public float speed;
	public bool keepProjectile;
	public Vector3 defaultOffset;
	internal Spell spell;
	public Vector3 initialProjectileSpeed = Vector3.zero;

	public override void Play(MobAnimator parent, Attackable target)
	{
		// Check for target exist (may be killed during prefly)
		if (target != null) {
			// hitSound must be assigned, because a random sound is drawn for every shot.
			Projectile instance = Instantiate(rocketPrefab) as Projectile;
			Vector3 fromPosition = transform.position;
			if (!parent.GetAttackable().IsVisibleInStack()) {
				// if tower is not visible in stack, use tower origin as fromPosition
				fromPosition = parent.GetAttackable().transform.position + defaultOffset;
			}
			// initialProjectileSpeed is in the owner's local space. For example, (0, 0, 5) on an
			// owner facing +X launches along +X.
			instance.ManualStart(fromPosition, target.hitTarget, speed, target, hitSound.GetRandomSound(), keepProjectile, spell, ((parent.GetAttackable().transform.rotation * initialProjectileSpeed)));
		}
	}

	public override void Stop(MobAnimator parent, Attackable target)
	{
	}
}
