using UnityEngine;

/// <summary>
/// Networked version of the legacy Animation clip animator. Every call passes to the base first, so
/// the state is replicated before any clip plays. Clips listed in the spell's prefab config are
/// used whenever they exist. Clips from the monster's prefab config are skipped while monster is
/// null, so calls made before ManualStart only replicate.
/// </summary>
internal class MobAnimatorNetworkDefault : MobAnimatorNetwork
{
	/// <summary>
	/// Set by Running; it makes Walking choose the sprint clip instead of the run clip.
	/// </summary>
	private bool running;

	public override int CurrentState {
		get {
			return 0;
		}
	}

	public override void Casting(SpellKind spell, bool isShooting)
	{
		base.Casting(spell, isShooting);
		if (isShooting) {
			SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spell, true);
			// One of the spell's cast clips is picked at random with an exclusive upper bound; a
			// count of 2 gives index 0 or 1.
			if (prefab.CastAnimations.Count > 0) {
				animation.Play(prefab.CastAnimations[UnityEngine.Random.Range(0, prefab.CastAnimations.Count)]);
			} else if (monster != null) {
				monster.InternalPrefabConfig.CastAnimation.Play(x => {
					if (animation.IsPlaying(x)) animation.Stop();
					animation.CrossFade(x, 0.1f);
				});
			}
		}
	}
	
	public override void Shooting(SpellKind spell, bool isShooting, Attackable target)
	{
		base.Shooting(spell, isShooting, target);
		if (isShooting) {
			SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spell, true);
			if (prefab.AttackAnimations.Count > 0) {
				animation.Play(prefab.AttackAnimations[UnityEngine.Random.Range(0, prefab.AttackAnimations.Count)]);
			} else if (monster != null) {
				monster.InternalPrefabConfig.FightAnimation.Play(x => {
					// If the attack clip is still playing, all clips are stopped, so it restarts
					// from the beginning.
					if (animation.IsPlaying(x)) animation.Stop();
					animation.Play(x);
				});
			}
		}
	}

	public override bool Walking {
		set {
			base.Walking = value;
			// A false value only passes the state on to the base; no clip change happens locally.
			if (value) {
				if (running) {
					if (monster != null) {
						monster.InternalPrefabConfig.SprintAnimation.Play(x => {
							if (!animation.IsPlaying(x)) {
								animation.CrossFade(x, 0.1f);
							}
						});
					}
				} else {
					if (monster != null) {
						monster.InternalPrefabConfig.RunAnimation.Play(x => {
							if (!animation.IsPlaying(x)) {
								animation.CrossFade(x, 0.1f);
							}
						});
					}
				}
			}
		}
	}
	
	public override bool Running {
		set {
			base.Running = value;
			
			// The local flag is set after the base call, and setting it to true also goes through
			// Walking, so the walk state is passed to the base as well.
			running = value;
			
			if (running) {
				Walking = true;
			}
		}
	}
	
	public override bool Idle {
		set {
			base.Idle = value;
			
			if (value) {
				if (monster != null) {
					monster.InternalPrefabConfig.IdleAnimation.Play(x => {
						// Skipping a clip that is already playing avoids restarting the idle loop
						// on repeated Idle = true calls.
						if (!animation.IsPlaying(x)) {
							animation.CrossFade(x);
						}
					});
				}
			}
		}
	}

	public override bool Death {
		set {
			base.Death = value;
			
			if (value) {
				if (monster != null) {
					monster.InternalPrefabConfig.DieAnimation.Play(x => {
						animation.CrossFade(x);
					});
				}
			}
		}
	}

	public override void ManualStart(Monster monster, Attackable attackable1, MobAnimator parent)
	{
		base.ManualStart(monster, attackable1, parent);
		// Stores the monster that the clip callbacks check, after the base class has done its own
		// setup.
		this.monster = monster;
	}
}
