using UnityEngine;
using System.Collections;

/// <summary>
/// Keeps a single lightning bolt as a child of this transform and reuses it across Play calls. The
/// bolt is destroyed only after duration seconds pass with no new Play.
/// </summary>
public class MobAnimatorLighting : MobAnimatorAbstractEffect
{
	public LightningBolt LightningBolt;
	private LightningBolt boltScript;
	public float duration = 0.2f;
	
	public override void Play(MobAnimator parent, Attackable target = null)
	{
		if (target == null) {
			return;
		}
		
		// A bolt is created only when none exists, so rapid shots retarget the same bolt instead
		// of stacking new ones.
		if (boltScript == null) {
			Transform t = Instantiate(LightningBolt.transform, transform.position, Quaternion.identity) as Transform;
			t.parent = transform;
			boltScript = t.GetComponent<LightningBolt>();
		}

		// When the target is the animator's own attackable, the bolt gets an offset of 20 units
		// upward instead of zero.
		boltScript.ManualStart(target.hitTarget.transform, (target == parent.GetAttackable()) ? new Vector3(0, 20, 0) : Vector3.zero);

		// Restarting the coroutine by name cancels the pending destroy, so each Play extends the
		// bolt's life by a full duration.
		StopCoroutine("DestroyAfter");
		StartCoroutine("DestroyAfter");
	}

	public override void Stop (MobAnimator parent, Attackable target = null)
	{
	}

	IEnumerator DestroyAfter()
	{
		yield return new WaitForSeconds(duration);
		// The bolt lives two frames beyond duration before it is destroyed.
		yield return null;
		yield return null;
		if (boltScript != null) {
			Destroy(boltScript.gameObject);
			boltScript = null;
		}
	}
}
