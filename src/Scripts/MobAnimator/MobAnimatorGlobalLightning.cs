using UnityEngine;

/// <summary>
/// Each Play spawns an explosion at the target's position, plus a bolt at that position started
/// with the target's transform and an offset of 20 units upward. Both are destroyed after duration
/// seconds; the default of 0 removes them at the end of the frame.
/// </summary>
internal class MobAnimatorGlobalLightning : MobAnimatorAbstractEffect
{
	public Transform Explosion;
	public LightningBolt LightningBolt;
	public float duration;

	public override void Play(MobAnimator parent, Attackable target)
	{
		Transform o = Instantiate(Explosion, target.Position, Quaternion.identity) as Transform;
		Destroy(o.gameObject, duration);
		Transform t = Instantiate(LightningBolt.transform, target.Position, Quaternion.identity) as Transform;
		LightningBolt s = t.GetComponent<LightningBolt>();
		s.ManualStart(target.transform, new Vector3(0, 20, 0));
		Destroy (t.gameObject, duration);
	}

	public override void Stop (MobAnimator parent, Attackable target)
	{
	}
}
