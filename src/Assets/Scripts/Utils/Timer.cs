using UnityEngine;

// A countdown in game time (Time.time): it stands still while the game is paused and can be sped up.
public class Timer
{
	private readonly float length;
	private float speed = 1f;
	private float anchorTime;
	private float anchorDone;

	public Timer() : this(0f)
	{
	}

	public Timer(float duration) : this(duration, 0f)
	{
	}

	// Starts already `completePercent` (0..1) of the way through.
	public Timer(float duration, float completePercent)
	{
		length = duration;
		anchorTime = Time.time;
		anchorDone = Mathf.Clamp01(completePercent) * duration;
	}

	// Seconds of the nominal duration already run through.
	private float Done()
	{
		return anchorDone + (Time.time - anchorTime) * speed;
	}

	public bool IsEnded()
	{
		return Done() >= length;
	}

	// Game seconds until the end, at the current speed.
	public float Left()
	{
		return Mathf.Max(0f, (length - Done()) / speed);
	}

	public float GetCompletePercent()
	{
		if (length <= 0f)
			return 1f;
		return Mathf.Clamp01(Done() / length);
	}

	// From now on the timer runs `factor` times faster.
	public void Speedup(float factor)
	{
		if (factor <= 0f)
			return;
		anchorDone = Done();
		anchorTime = Time.time;
		speed *= factor;
	}

	public string LeftString()
	{
		return Utils.ToFullStringTime(Mathf.Ceil(Left()));
	}
}
