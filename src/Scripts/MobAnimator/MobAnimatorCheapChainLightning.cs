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

		Transform t = Instantiate(lightningPrefab) as Transform;
		t.GetComponent<LightningEffect>().ManualStart(from.transform, target.hitTarget.transform, target.damageZoneOffset, duration);
		Destroy(t.gameObject, 0.5f);
	}

	public override void Stop (MobAnimator parent, Attackable target)
	{
		previousTarget = null;
	}
}
