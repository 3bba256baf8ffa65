using UnityEngine;

/// <summary>
/// For a matching spell, a shot emits countOfEmits particles at once. When countOfEmits is 0, the
/// system plays continuously until the shot ends, and ending the shot stops it along with its
/// children.
/// </summary>
internal class MobAnimatorEmitOnShot : MobAnimatorEmpty
{
	public int spellMatch = 0; // spell kind to match; 0 matches any spell.
	public int countOfEmits = 1;

	public override void Shooting (SpellKind spell, bool isShooting, Attackable target)
	{
		base.Shooting (spell, isShooting, target);

		if (spellMatch == 0 || spellMatch == (int)spell) {
			if (isShooting) {
				if (countOfEmits != 0) {
					particleSystem.Emit(countOfEmits);
				} else {
					particleSystem.Play(true);
				}
			} else {
				particleSystem.Stop(true);
			}
		}
	}
}
