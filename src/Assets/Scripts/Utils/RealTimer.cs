using UnityEngine;

// A countdown in real time (Time.realtimeSinceStartup): it runs on while the game is paused.
public class RealTimer
{
	public float duration;
	private float start;

	public RealTimer(float duration)
	{
		this.duration = duration;
		start = Time.realtimeSinceStartup;
	}

	public bool IsEnded()
	{
		return Time.realtimeSinceStartup - start >= duration;
	}

	public float Left()
	{
		return Mathf.Max(0f, start + duration - Time.realtimeSinceStartup);
	}

	// Moves the end later by `seconds` (time that should not count).
	public void Shift(float seconds)
	{
		start += seconds;
	}

	public override string ToString()
	{
		return Utils.ToFullStringTime(Mathf.Ceil(Left())) + " of " + Utils.ToFullStringTime(duration);
	}
}
