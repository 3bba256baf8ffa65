using UnityEngine;

internal class MobAnimatorCurveShotEvent : MobAnimatorEmpty
{
	public string animationName; // animation to play when shot event triggered. Current animation played by default.

	private void Update()
	{
		float isEventTriggered = parent.GetFloat("HitEvent");
		
		// This is checked every frame with no latch, so it triggers on each frame the curve stays
		// above 0.01.
		if (isEventTriggered > 0.01) {
			if (animationName != string.Empty) {
				animation.Play(animationName);
			} else {
				animation.Play();
			}
		}
	}
}
