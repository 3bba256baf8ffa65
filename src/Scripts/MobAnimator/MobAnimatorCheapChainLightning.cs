/*
 * Uses the same chaining rule as MobAnimatorChainLightning but with a plain prefab. Here the bolt
 * is spawned unparented at the chain's start point and aimed at the new target's hit object plus
 * its damage zone offset.
 */
using UnityEngine;

internal class MobAnimatorCheapChainLightning : MobAnimatorAbstractEffect
{
	public Transform Explosion;
	public Transform lightningPrefab;
	private Attackable previousTarget;
	public float duration = 0.2f;
	
	public override void Play(MobAnimator parent, Attackable target)
	{
		if (target == null) {
			previousTarget = null;
			return;
		}
		
		Transform from;
		if (previousTarget == null) {
			previousTarget = target;
			Transform o = Instantiate(Explosion, target.transform.position, Quaternion.identity) as Transform;
			o.parent = target.transform;
			Destroy(o.gameObject, duration);
			from = transform;
		} else {
			from = previousTarget.hitTarget.transform;
			previousTarget = target;
		}

		// Because the bolt has no parent, it does not follow moving targets during its 0.5 second
		// life.
		Transform t = Instantiate(lightningPrefab, from.position, Quaternion.identity) as Transform;
		t.GetComponent<LightningBolt>().ManualStart(target.hitTarget.transform, target.damageZoneOffset);
		Destroy(t.gameObject, 0.5f);
	}

	public override void Stop (MobAnimator parent, Attackable target)
	{
		previousTarget = null;
	}
}
