using UnityEngine;
using System.Collections;

/// <summary>
/// Play draws a two-point line from this transform straight ahead. Stop erases it half a second
/// later by dropping the vertex count to zero. The LineRenderer is looked up in Start.
/// </summary>
internal class MobAnimatorLaserLine : MobAnimatorAbstractEffect
{
	private LineRenderer lineRenderer;

	private void Start()
	{
		lineRenderer = GetComponent<LineRenderer>();
	}

	public override void Play(MobAnimator parent, Attackable target)
	{
		lineRenderer.SetVertexCount(2);
		lineRenderer.SetPosition(0, transform.position);
		// The end point is 100 units along this transform's forward direction; the line does not
		// depend on the target.
		Vector3 pos = transform.position + (transform.rotation * Vector3.forward).normalized * 100;
		lineRenderer.SetPosition(1, pos);
	}

	public override void Stop(MobAnimator parent, Attackable target)
	{
		StartCoroutine(StopRenderer());
	}

	IEnumerator StopRenderer()
	{
		yield return new WaitForSeconds(0.5f);
		lineRenderer.SetVertexCount(0);
	}
}
