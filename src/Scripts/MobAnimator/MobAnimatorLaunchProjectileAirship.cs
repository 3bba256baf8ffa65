using UnityEngine;

/// <summary>
/// Launches only on every other Play. With even false, calls 1, 3, 5 fire; with even true, calls 2,
/// 4, 6 fire.
/// </summary>
public class MobAnimatorLaunchProjectileAirship : MobAnimatorLaunchProjectile
{
	public bool even = false;
	int shot = 0;

	public override void Play(MobAnimator parent, Attackable target)
	{
		shot++;
		if (shot % 2 == (even ? 0 : 1)) {
			base.Play (parent, target);
		}
	}
}
