using UnityEngine;

/// <summary>
/// Emits a single burst of countOfEmits particles per shot, when the parent's named float first
/// rises above limit. Each Casting call with isShooting true re-arms it.
/// </summary>
internal class MobAnimatorEmitOnCurve : MobAnimatorEmpty
{
	public string eventName = string.Empty;
	public float limit;
	/// <summary>
	/// Starts out false, so a burst can fire before any cast has happened.
	/// </summary>
	private bool emitted = false;
	public int countOfEmits = 1;

	void Start()
	{
		if (eventName == string.Empty) {
			Debug.LogError("EventName is not set at " + name);
		}
	}

	public override void Casting(SpellKind spell, bool isShooting)
	{
		base.Casting (spell, isShooting);

		if (isShooting) {
			emitted = false;
		}
	}

	void Update()
	{
		if (!emitted) {
			float curveValue = parent.GetFloat(eventName);
			if (curveValue > limit) {
				particleSystem.Emit(countOfEmits);
				emitted = true;
			}
		}
	}
}
