/*
 * Base for effects that an animator starts and stops on a target.
 */
using UnityEngine;

public abstract class MobAnimatorAbstractEffect : Script
{
	public abstract void Play(MobAnimator parent, Attackable target);

	public abstract void Stop(MobAnimator parent, Attackable target);
}
