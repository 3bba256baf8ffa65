using UnityEngine;

/// <summary>
/// Hides this game object while the effect plays, and shows it again on Stop.
/// </summary>
public class MobAnimatorHideObject : MobAnimatorAbstractEffect
{
	public override void Play(MobAnimator parent, Attackable target)
	{
		gameObject.SetActive(false);
	}

	public override void Stop(MobAnimator parent, Attackable target)
	{
		gameObject.SetActive(true);
	}
}
