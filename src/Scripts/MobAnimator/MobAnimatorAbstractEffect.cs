/*
 * Draws lightning that chains from one target to the next. The first Play of a chain spawns a
 * short-lived explosion on the target and starts the bolt from this effect's own transform. Each
 * later Play starts the bolt from the previous target's hit point. A null target, or Stop, ends
 * the chain so that the next Play starts a new one.
 */
using UnityEngine;

/// <summary>
/// Chain lightning MobAnimatorAbstractEffect.
/// </summary>
public class MobAnimatorChainLightning : MobAnimatorAbstractEffect
{
	public Transform Explosion;
	public LightningBolt LightningBolt;
	/// <summary>
	/// The last target hit in the current chain; null means the next Play begins a new chain.
	/// </summary>
	private Attackable previousTarget;
	public float duration = 0.2f;
	
	public override void Play(MobAnimator parent, Attackable target = null)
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

		Vector3 offset = target.damageZoneOffset;
		GameObject to = target.hitTarget;
		// The bolt sits on the new target's hit object, shifted by its damage zone offset, and is
		// parented there so it follows the target while it moves.
		Transform t = Instantiate(LightningBolt.transform, to.transform.position + offset, Quaternion.identity) as Transform;
		t.parent = to.transform;
		LightningBolt s = t.GetComponent<LightningBolt>();
		s.ManualStart(from, Vector3.zero);
		
		// The bolt lifetime is fixed at 0.5 seconds and does not follow duration, which only times
		// the explosion.
		Destroy(t.gameObject, 0.5f);
	}

	public override void Stop (MobAnimator parent, Attackable target = null)
	{
		previousTarget = null;
	}
}
