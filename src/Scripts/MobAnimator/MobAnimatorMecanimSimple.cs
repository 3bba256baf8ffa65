using UnityEngine;

/// <summary>
/// Passes float value from MobAnimator parent to Mecanim animator.
/// </summary>
internal class MobAnimatorMecanimSimple : MobAnimatorEmpty
{
	private Animator animator;
	public string paramName = string.Empty;

	private void Start()
	{
		animator = GetComponent<Animator>();
	}

	private void Update()
	{
		if (parent == null) {
			return;
		}
		
		// The same name is read from the parent and written here, so both controllers need this
		// parameter.
		float param = parent.GetFloat(paramName);
		animator.SetFloat(paramName, param);
	}
}
