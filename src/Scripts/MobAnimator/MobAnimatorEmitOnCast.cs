using UnityEngine;

/// <summary>
/// Plays the particle system while a matching spell is cast and stops it otherwise. Casts that
/// arrive while the owner is not visible in the stack are ignored completely, including the base
/// call.
/// </summary>
internal class MobAnimatorEmitOnCast : MobAnimatorEmpty
{
	public int spellMatch = 0; // spell kind to match; 0 matches any spell.
	public int countOfEmits = 1; // unused.

	public override void Casting(SpellKind spell, bool isShooting)
	{
		Attackable originalAttackable = GetAttackable();
		if (!originalAttackable.IsVisibleInStack()) {
			return;
		}

		base.Casting (spell, isShooting);

		if (isShooting && (spellMatch == 0 || spellMatch == (int)spell)) {
			particleSystem.Play();
		} else {
			particleSystem.Stop();
		}
	}
}
