/*
 * Turns mob animator callbacks into Play or Stop calls on MobAnimatorAbstractEffect components
 * attached to the same object. The base collects those effects in Awake and, when a spell passes
 * the filter, plays or stops all of them together. Each subclass hooks one callback (cast, shot or
 * walk type) or polls an animator float in Update to decide when to play.
 */
using System;
using UnityEngine;

public abstract class AnimationEvent : MobAnimatorEmpty
{
    /// <summary>
    /// Gathered once in Awake, so effects added later are not picked up. It is null before Awake
    /// runs, and SpellEffect then does nothing.
    /// </summary>
    MobAnimatorAbstractEffect[] animationEffects;

    public SpellKind filter = SpellKind.None;

    public void Awake()
    {
        this.animationEffects = GetComponents<MobAnimatorAbstractEffect>();
    }

    protected void SpellEffect(SpellKind spell, bool active, Attackable target)
    {
        if (this.animationEffects == null) return;

        // A filter of None accepts every spell. With a filter set, a call carrying spell None is
        // ignored.
        if (this.filter == SpellKind.None || this.filter == spell)
        {
            if (active)
            {
                foreach (MobAnimatorAbstractEffect effect in this.animationEffects)
                {
                    effect.Play(this.parent, target);
                }
            }
            else
            {
                foreach (MobAnimatorAbstractEffect effect in this.animationEffects)
                {
                    effect.Stop(this.parent, target);
                }
            }
        }
    }
}


public class AnimationEventCast : AnimationEvent
{
    public override void Casting(SpellKind spell, bool isShooting)
    {
        base.SpellEffect(spell, isShooting, null);
    }
}

/// <summary>
/// Casting effects are suppressed while the current walk type equals walkingType. WalkType records
/// the kind and passes the call on to the base.
/// </summary>
class AnimationEventCastIfWalkTypeIsNot : AnimationEvent
{
    public SpellKind walkingType = SpellKind.None;
    SpellKind currentWalkType = SpellKind.None;

    public override void WalkType(SpellKind spell)
    {
        this.currentWalkType = spell;
        base.WalkType(spell);
    }

    public override void Casting(SpellKind spell, bool isShooting)
    {
        if (this.currentWalkType != this.walkingType)
        {
            base.SpellEffect(spell, isShooting, null);
        }
    }
}

/// <summary>
/// Only the start of a cast (isShooting true) is forwarded, so this component never calls Stop from
/// Casting.
/// </summary>
public class AnimationEventCastOnOnly : AnimationEvent
{
    public override void Casting(SpellKind spell, bool isShooting)
    {
        if (isShooting)
        {
            base.SpellEffect(spell, isShooting, null);
        }
    }
}

/// <summary>
/// The start of a cast plays effects without a target. Shooting forwards both play and stop, with
/// the target.
/// </summary>
class AnimationEventCastToShot : AnimationEvent
{
    public override void Casting(SpellKind spell, bool isShooting)
    {
        if (isShooting)
        {
            base.SpellEffect(spell, isShooting, null);
        }
    }

    public override void Shooting(SpellKind spell, bool isShooting, Attackable target)
    {
        base.SpellEffect(spell, isShooting, target);
    }
}

/// <summary>
/// Plays effects once per shooting cast, when the parent's float named eventName rises above limit.
/// </summary>
public class AnimationEventCurve : AnimationEvent
{

    public string eventName;
    public float limit = 0f;
    bool received = false;
    SpellKind lastSpell = SpellKind.None;

    void Start()
    {
        if (eventName == string.Empty)
            throw new System.Exception("EventName not set on " + base.name);
    }

    public override void Casting(SpellKind spell, bool isShooting)
    {
        base.Casting(spell, isShooting);
        this.lastSpell = spell;
        if (isShooting)
        {
            // Re-arms polling for the new cast.
            received = false;
        }
    }

    void Update()
    {
        // Polls every frame until it triggers, calling Stop on each frame while the value is at or
        // below limit. received starts false, so polling begins before any cast, with lastSpell
        // None, which a non-None filter rejects.
        if (!received)
        {
            var value = this.parent.GetFloat(this.eventName);
            if (value > this.limit)
            {
                base.SpellEffect(this.lastSpell, true, null);
                this.received = true;
            }
            else
            {
                base.SpellEffect(this.lastSpell, false, null);
            }
        }
    }
}

/// <summary>
/// Triggers when the float drops to or below limit while the animator's current state equals the
/// hash of animationName. It waits until parent is set.
/// </summary>
class AnimationEventCurveReversed : AnimationEvent
{
    public string eventName = string.Empty;
    public string animationName = string.Empty;

    public float limit = 0f;
    bool received = false;
    SpellKind lastSpell = SpellKind.None;

    void Start()
    {
        if (eventName == string.Empty)
            throw new System.Exception("EventName not set on " + base.name);
    }

    public override void Casting(SpellKind spell, bool isShooting)
    {
        base.Casting(spell, isShooting);
        this.lastSpell = spell;
        if (isShooting)
        {
            received = false;
        }
    }

    void Update()
    {
        if (!received && this.parent != null)
        {
            var value = this.parent.GetFloat(this.eventName);
            if (value <= this.limit && this.parent.CurrentState == Animator.StringToHash(animationName))
            {
                base.SpellEffect(this.lastSpell, true, null);
                this.received = true;
            }
            else
            {
                base.SpellEffect(this.lastSpell, false, null);
            }
        }
    }
}

public class AnimationEventShot : AnimationEvent
{
    public override void Shooting(SpellKind spell, bool isShooting, Attackable target)
    {
        base.SpellEffect(spell, isShooting, target);
    }
}

/// <summary>
/// Here WalkType only stores the kind. The Walking setter plays or stops effects with that kind
/// when walkFilter matches, then passes the value on.
/// </summary>
public class AnimationEventWalk : AnimationEvent
{
    private SpellKind currentWalk = SpellKind.None;
    public SpellKind walkFilter = SpellKind.None;

    public override void WalkType(SpellKind spell)
    {
        this.currentWalk = spell;
    }

    public override bool Walking
    {
        set
        {
            if (this.walkFilter == SpellKind.None || this.walkFilter == this.currentWalk)
            {
                base.SpellEffect(this.currentWalk, value, null);
            }
            base.Walking = value;
        }
    }
}
