/*
 * Burst variant of NormalAttack that fires ShotAmount shots spaced DelayBetweenShots apart and
 * searches a fresh target before each one. It then stops the shooting animation and waits for the
 * cooldown.
 */
using System.Collections;
using UnityEngine;

class UltimateShot : NormalAttack
{
    public int ShotAmount = 6;
    public float DelayBetweenShots = 1f;

    protected override IEnumerator SpellAction(Attackable target)
    {
        if (spellState != SpellState.Casting || caster == null)
        {
            StopShooting();
            yield break;
        }

        animator.Shooting(animatorSpellKind);
        animator.Casting(animatorSpellKind, false);

        for (int i = 0; i < ShotAmount; ++i)
        {
            // If the caster dies mid-burst the spell is cancelled and no cooldown runs.
            if (!caster.IsAlive())
            {
                Cancel();
                yield break;
            }

            animator.Shooting(animatorSpellKind);

            // Only a target from the first search is shot; if that finds nothing, a second search
            // just turns the unit toward a target and this shot is skipped, while the burst goes
            // on.
            target = caster.ai.SearchTarget(this, true);
            if (target != null)
            {
                monster.StartLookAt(target.transform.position);
                Effect(caster.transform.position, target.transform.position, target);
            }
            else
            {
                target = caster.ai.SearchTarget(this, false);

                if (target != null)
                {
                    monster.StartLookAt(target.transform.position);
                }
            }
            // There is no wait after the last shot: 6 shots at 1 s give five waits, 5 s before the
            // cooldown.
            if (i < ShotAmount - 1)
            {
                yield return new WaitForSeconds(DelayBetweenShots);
            }
        }

        animator.Shooting(animatorSpellKind, false);
        yield return StartCoroutine(DoCooldown());
    }

    public override bool WantsTarget
    {
        get
        {
            return false;
        }
    }
}
