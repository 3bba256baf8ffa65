/*
 * Base for thrown grenade spells. After the cast time, the subclass waits for its throw moment,
 * the cooldown starts, and a grenade prefab is launched from the caster's launch point toward
 * TargetPoint. Subclasses may replace the launch velocity and flight time. ManualStart must run
 * first, because it finds the launch point, weapon slot and grenade model among the caster's
 * children.
 */
using System.Collections;
using UnityEngine;

public abstract class AbstractGrenadeSpell : AttackSpell
{
    public Transform grenadePrefab;
    public Transform Explosion;

    protected Transform weaponSlot;
    protected Transform grenadeTransform;
    protected Transform rightHand;

    public override bool WantsTarget { get { return false; } }

    protected override bool UsePrediction { get { return config.UsePrediction && !config.DisablePrediction; } }

    protected override IEnumerator SpellAction(Attackable target)
    {
        yield return StartCoroutine(AbstractGrenadeSpellAction(target));
    }

    protected IEnumerator AbstractGrenadeSpellAction(Attackable target)
    {
        StartThrowing();
        yield return new WaitForSeconds(config.CastTime);
        // If the spell was cancelled during the cast time, it stops without throwing.
        if (spellState != SpellState.Casting && caster != null)
        {
            StopShooting();
            yield break;
        }

        yield return StartCoroutine(WaitBeforeCooldown());
        // The cooldown starts before the throw and runs in parallel, between the two subclass
        // waits.
        StartCoroutine(DoCooldown());
        yield return StartCoroutine(WaitAfterCooldown());
        // A caster that died during the waits throws nothing.
        if (!Attackable.IsAlive(caster))
            yield break;

        OnLaunch();
        var velocity = GetVelocity();
        LaunchGrenade(velocity, GetTime(velocity, TargetPoint));
        if (caster != null)
        {
            StartCoroutine(StopShootingRoutine());
        }
    }

    protected virtual void LaunchGrenade(Vector3 velocity, float flightTime)
    {
        var bulletProto = NetworkLogic.NetworkInstantiate(grenadePrefab, LaunchPoint, Quaternion.identity);
        bulletProto.GetComponent<AbstractGrenadeScript>().ManualStart(velocity, flightTime, config, player, this);
    }

    protected abstract IEnumerator WaitBeforeCooldown();
    protected abstract IEnumerator WaitAfterCooldown();
    protected virtual float GetTime(Vector3 velocity, Vector3 targetPoint)
    {
        return config.Duration;
    }

    /// <summary>
    /// Solves target = launch + v·T + g·T²/2 for v, with T = config.Duration. Example: an offset of
    /// (10,0,0), T = 2 and gravity (0,-9.81,0) give v = (5, 9.81, 0), which returns to launch
    /// height after 2 s.
    /// </summary>
    protected virtual Vector3 GetVelocity()
    {
        Vector3 totalVector = TargetPoint - LaunchPoint;
        return totalVector/config.Duration - Physics.gravity*config.Duration/2f;
    }

    protected abstract void StartThrowing();

    protected Vector3 LaunchPoint
    {
        get { return rightHand.position; }
    }

    protected virtual Vector3 TargetPoint
    {
        // The default aim is a point AttackRange2 ahead along the caster's wanted direction on its
        // graph.
        get { return caster.graphTraveler.GetFakeShiftedPosition(config.AttackRange2, caster.graphTraveler.WantDirection); }
    }

    protected virtual void OnLaunch()
    {
        if (animator != null)
        {
            animator.Shooting(animatorSpellKind, true, null);
            animator.Casting(animatorSpellKind, false);
        }
    }
    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);
        if (caster != null)
        {
            // Later matches overwrite earlier ones, and weaponSlot and grenadeTransform stay null
            // when no match is found.
            foreach (Transform t in caster.GetComponentsInChildren<Transform>())
            {
                if (t.tag == "launchPoint")
                    rightHand = t;
                if (t.tag == "weaponSlot1")
                    weaponSlot = t;
                if (t.name == "Grenade_Grp")
                    grenadeTransform = t;
            }
            if (rightHand == null)
            {
                Debug.LogError("Failed to find object with TagLaunchPoint!!! Expect NPE at GrenadeSpell");
                // Falls back to the caster's own transform so that LaunchPoint still resolves.
                rightHand = caster.transform;
            }
        }
    }
}
