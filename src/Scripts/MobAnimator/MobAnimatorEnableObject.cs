using UnityEngine;
using System.Collections;

/// <summary>
/// Enables specific game object when shooting. Disables it on stop or after a timeout. Optionally with delays.
/// </summary>
internal class MobAnimatorEnableObject : MobAnimatorAbstractEffect
{
	public float timeout;
	public float startDelay;
	
	/// <summary>
	/// The object starts hidden, so it only appears after the first Play.
	/// </summary>
	private void Start()
	{
		gameObject.SetActive(false);
	}

	public override void Play(MobAnimator parent, Attackable target)
	{
		if (startDelay > 0.0001f) {
			// The delay coroutine runs on the parent because this object is inactive at that
			// point, and Unity cannot start a coroutine on an inactive object.
			parent.StartCoroutine(StartDelayed());
		} else {
			PlayNow();
		}
	}

	IEnumerator StartDelayed()
	{
		if (startDelay > 0) {
			yield return new WaitForSeconds(startDelay);
		}
		
		PlayNow();
	}

	void PlayNow()
	{
		gameObject.SetActive(true);
		// The timeout coroutine runs on this object, so it only starts when the object is really
		// active in the hierarchy. If an inactive ancestor blocks this, there is no automatic
		// hide.
		if (timeout > 0.0001f && gameObject.activeInHierarchy) {
			StartCoroutine(StopDelayed());
		}
	}

	IEnumerator StopDelayed()
	{
		yield return new WaitForSeconds(timeout);
		gameObject.SetActive(false);
	}

	public override void Stop(MobAnimator parent, Attackable target)
	{
		// With a timeout set, Stop leaves the object visible and lets StopDelayed hide it later.
		if (timeout <= 0.0001f) {
			gameObject.SetActive(false);
		}
	}
}
