/// <summary>
/// An effect that plays the named clip on Play; Stop does nothing, so the clip keeps running.
/// </summary>
public class MobAnimatorAnimationPlay : MobAnimatorAbstractEffect
{
	public string animationName;

	public override void Play(MobAnimator parent, Attackable target)
	{
		this.animation.Play(animationName);
	}

	public override void Stop(MobAnimator parent, Attackable target)
	{
	}
}
