/*
 * Plays legacy Animation clips for a monster. Cast and attack clips come from the spell's prefab
 * config when it lists any, and otherwise from the monster's own prefab config. That config hands
 * the clip name to a callback, which fades or plays it. The monster field is dereferenced without
 * a null check, so ManualStart must run before Casting, Shooting, Walking, Idle or Death.
 * CurrentState always returns 0, FitsFloat always returns false, and aiming does nothing.
 */
using UnityEngine;
using System.Collections;

internal class MobAnimatorDefault : MobAnimator
{
	private Monster monster;
	/// <summary>
	/// Set only through Running; it makes Walking pick the sprint clip instead of the run clip.
	/// </summary>
	private bool running;

	public override int CurrentState {
		get {
			return 0;
		}
	}

	public override void Casting (SpellKind spell, bool isShooting)
	{
		if (isShooting) {
			SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spell, true);
			// Clips from the spell config take priority, and one is picked at random. Random.Range
			// with int arguments excludes the upper bound, so a count of 3 picks index 0, 1 or 2.
			if (prefab.CastAnimations.Count > 0) {
				animation.Play(prefab.CastAnimations[UnityEngine.Random.Range(0, prefab.CastAnimations.Count)]);
			} else {
				monster.InternalPrefabConfig.CastAnimation.Play(x => {
					// If the cast clip is already playing, all clips are stopped first, so the
					// cross-fade starts it again rather than carrying on.
					if (animation.IsPlaying(x)) animation.Stop();
					animation.CrossFade(x, 0.1f);
				});
			}
		}
	}

	public override void Shooting(SpellKind spell, bool isShooting, Attackable target)
	{
		if (isShooting) {
			SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spell, true);
			if (prefab.AttackAnimations.Count > 0) {
				animation.Play(prefab.AttackAnimations[UnityEngine.Random.Range(0, prefab.AttackAnimations.Count)]);
			} else {
				monster.InternalPrefabConfig.FightAnimation.Play(x => {
					if (animation.IsPlaying(x)) animation.Stop();
					animation.Play(x);
				});
			}
		}
	}

	public override void CurrentSpell(SpellKind spell) { }
	public override void WalkType(SpellKind spell) { }
	public override void UnderEffect(SpellKind effect, bool isUnderEffect) { }
	public override bool SeeTarget { set { } }
	
	/// <summary>
	/// A false value does nothing here; leaving the walk state relies on Idle or Death starting
	/// their own clip.
	/// </summary>
	public override bool Walking {
		set {
			if (value) {
				if (running) {
					monster.InternalPrefabConfig.SprintAnimation.Play(x => {
						// The check keeps a repeated Walking = true from restarting a clip that is
						// already looping.
						if (!animation.IsPlaying(x)) {
							animation.CrossFade(x, 0.1f);
						}
					});
				} else {
					monster.InternalPrefabConfig.RunAnimation.Play(x => {
						if (!animation.IsPlaying(x)) {
							animation.CrossFade(x, 0.1f);
						}
					});
				}
			}
		}
	}
	
	public override bool Running {
		set {
			running = value;
			
			if (running) {
				// Setting Running to true starts the sprint clip at once through Walking. Setting
				// it to false only clears the flag, so the next Walking = true picks the run clip.
				Walking = true;
			}
		}
	}
	
	public override bool Idle {
		set {
			if (value) {
				monster.InternalPrefabConfig.IdleAnimation.Play(x => {
					if (!animation.IsPlaying(x)) {
						animation.CrossFade(x);
					}
				});
			}
		}
	}

	public override bool Death {
		set {
			if (value) {
				monster.InternalPrefabConfig.DieAnimation.Play(x => {
					animation.CrossFade(x);
				});
			}
		}
	}

	public override IEnumerator Reset ()
	{
		// There is nothing to rewind, so the reset completes at once whenever a monster has been
		// set.
		if (monster != null) {
			monster.FinishReset();
		}
		yield break;
	}

	public override void ManualStart(Monster monster, Attackable attackable, MobAnimator parent)
	{
		base.ManualStart(monster, attackable, parent);

		this.monster = monster;
	}

	public override void AimAt (Vector3? target)
	{
	}

	public override bool FitsFloat (string paramName, float value)
	{
		return false;
	}
}
