using System;
using System.Collections.Generic;

// Interchangeable animations of a unit (e.g. several idle ones): Play hands one of them, picked at random, to the caller.
[Serializable]
public class AnimationPool
{
	public List<string> Animations = new List<string>();

	public void Play(Action<string> play)
	{
		if (Animations == null || Animations.Count == 0)
			return;
		play(Animations[UnityEngine.Random.Range(0, Animations.Count)]);
	}
}
