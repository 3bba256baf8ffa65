using UnityEngine;

/// <summary>
/// Each Play spawns effectPrefab at the target's position and destroys it after duration seconds.
/// With the default of 0, it goes at the end of the frame.
/// </summary>
public class MobAnimatorInstantiateEffect : MobAnimatorAbstractEffect
{
	public Transform effectPrefab;
	public float duration = 0;
	
	public override void Play(MobAnimator parent, Attackable target)
	{
		Transform i = Instantiate(effectPrefab) as Transform;
		i.position = target.transform.position;

		Destroy(i.gameObject, duration);
	}

	public override void Stop(MobAnimator parent, Attackable target)
	{
	}

}
