using UnityEngine;

/// <summary>
/// Enables the light while shooting.
/// </summary>
public class MobAnimatorLightOnShoot : MobAnimatorAbstractEffect
{
	public override void Play(MobAnimator parent, Attackable target)
	{
		// A Light component on this object is required, otherwise this throws.
		light.enabled = true;
	}
	
	public override void Stop(MobAnimator parent, Attackable target)
	{
		light.enabled = false;
	}
}
