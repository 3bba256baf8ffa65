/// <summary>
/// An otherwise inert animator that plays its animation while walking and stops it when walking
/// ends.
/// </summary>
public class MobAnimatorAnimateOnWalk : MobAnimatorEmpty
{
	public override bool Walking
	{
		set
		{
			if (value)
			{
				this.animation.Play();
			}
			else
			{
				this.animation.Stop();
			}
			base.Walking = value;
		}
	}
}
