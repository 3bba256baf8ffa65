/*
 * Base for monster AI scripts. Subclasses implement RunAI, and the shared helpers pick a target
 * and try spells. SearchTarget scans candidates near the attackable and keeps the best one the
 * spell accepts. TryCastSpells walks the spell container, starts the first spell that can fire,
 * and otherwise reports whether the default attack failed on range or on angle. Enable and Disable
 * switch the component on or off and start or stop the AI, and Disable only acts while AiRunning
 * is set.
 */
using UnityEngine;

public abstract class AbstractAI : Script
{
    internal Monster monster;
    internal Attackable attackable;
    internal SpellContainer SpellContainer;
    internal bool AllowMove;

    protected enum CastResult
    {
        None,
        NotInRange,
        NotInAngle,
        Casting
    }

    /// <summary>
    /// Cleared by StopAI and ManualAwake. Disable does nothing unless this is true.
    /// </summary>
    internal bool AiRunning = false;

    /// <summary>
    /// Clears every reference, so monster, attackable and SpellContainer are null afterwards until
    /// something assigns them. The helpers below dereference them without checks.
    /// </summary>
    public virtual void ManualAwake()
    {
        this.monster = null;
        this.attackable = null;
        this.SpellContainer = null;
        this.AllowMove = true;
        this.AiRunning = false;
    }

    public virtual void ManualStart(bool isIdle)
    {
    }

    protected CastResult TryCastSpells(Attackable target, out Spell castingSpell)
    {
        // castingSpell starts as DefaultSpell and changes only when a spell in the loop actually
        // starts.
        castingSpell = this.SpellContainer.DefaultSpell;

        // For a dead target it returns None when the running spells were cancelled, and Casting
        // when cancelling failed and a spell is still running.
        if (!target.IsAlive())
        {
            if (this.SpellContainer.TryCancelSpells()) return CastResult.None;
            return CastResult.Casting;
        }

        if (this.SpellContainer.IsCasting())
        {
            return CastResult.Casting;
        }

        // Both flags start true, so with no default-attack spell in the list the result can only
        // be Casting or None.
        bool inAngle = true;
        bool inRange = true;
        // The order of allSpells is the priority: the first spell that casts wins and later spells
        // are not tried.
        foreach (var spell in this.SpellContainer.allSpells)
        {
            if (this.TryCastSpell(target, spell, ref inAngle, ref inRange))
            {
                castingSpell = spell;
                return CastResult.Casting;
            }
        }

        // Range is reported before angle. For example, a default attack that is both out of range
        // and out of angle yields NotInRange.
        if (!inRange) return CastResult.NotInRange;
        if (!inAngle) return CastResult.NotInAngle;

        return CastResult.None;
    }

    /// <summary>
    /// Returns true only when Cast reports success. The two ref flags are overwritten only by
    /// targetable spells whose config has DefaultAttack, so if several have it, the last one
    /// checked before the loop stops sets them.
    /// </summary>
    protected bool TryCastSpell(Attackable target, Spell spell, ref bool inAngleAuto, ref bool inRangeAuto)
    {
        bool casted = false;
        if (spell.CanBeTargeted(target))
        {
            bool sRange = spell.IsInRangeAndVision(target);

            bool sAngle = spell.IsInAngle(target.transform);

            // CanCast(false) is consulted only after the range and angle checks both pass.
            if (sRange && sAngle && spell.CanCast(false))
            {
                if (!spell.Cast(target, true, false))
                {
                    Debug.LogError(monster.name + " CANNOT CAST " + spell.name);
                }
                else
                {
                    casted = true;
                }
            }

            if (spell.config.DefaultAttack)
            {
                inRangeAuto = sRange;
                inAngleAuto = sAngle;
            }
        }

        return casted;
    }

    /// <summary>
    /// With FriendlyFire, candidates are every player's attackables within AttackRange of this
    /// attackable's position; otherwise only its enemies. Returns null when no candidate passes.
    /// </summary>
    public Attackable SearchTarget(Spell spell, bool assureAngle = false)
    {
        Attackable target = null;

        if (spell.config.FriendlyFire)
        {
            var targets = The.Cells.GetAttackablesInRangeAllPlayers(attackable.Position,
                spell.config.AttackRange,
                spell.config.AttackRange);

            foreach (var otherMob in targets)
            {
                target = CheckVictimForSpell(spell, assureAngle, target, otherMob);
            }
        }
        else
        {
            var targets = The.Cells.GetEnemiesInRange(attackable,
                spell.config.AttackRange);

            foreach (var otherMob in targets)
            {
                target = CheckVictimForSpell(spell, assureAngle, target, otherMob);
            }
        }

        return target;
    }

    /// <summary>
    /// Folds one candidate into the running best. The candidate must be targetable and in range and
    /// vision, and in angle only when assureAngle is set. It replaces the current best when there
    /// is none yet or when IsBetterTarget prefers it.
    /// </summary>
    private static Attackable CheckVictimForSpell(Spell spell, bool assureAngle, Attackable target, Attackable otherMob)
    {
        if (spell.CanBeTargeted(otherMob) && spell.IsInRangeAndVision(otherMob))
        {
            if (!assureAngle || spell.IsInAngle(otherMob.transform))
            {
                if (target == null || spell.IsBetterTarget(otherMob, target))
                {
                    target = otherMob;
                }
            }
        }
        return target;
    }

    internal bool IsAlive()
    {
        return attackable.IsAlive();
    }

    public virtual bool IsIdle()
    {
        return false;
    }

    public virtual void OnHit(float damage) { }

    /// <summary>
    /// Movement and looking are stopped only when monster is set. StopAI then clears AiRunning, so
    /// a second call does nothing.
    /// </summary>
    public void Disable()
    {
        if (this.AiRunning)
        {
            enabled = false;
            if (this.monster != null)
            {
                this.monster.StopMove();
                this.monster.StopLookAt();
            }
            this.StopAI();
        }
    }

    /// <summary>
    /// A dead attackable stays disabled. Otherwise the component is re-enabled and RunAI is called.
    /// </summary>
    public void Enable()
    {
        if (this.attackable.IsAlive())
        {
            enabled = true;
            this.RunAI();
        }
    }

    public abstract void RunAI();

    public virtual void StopAI()
    {
        // StopAllCoroutines halts every coroutine started on this component.
        StopAllCoroutines();
        this.AiRunning = false;
    }
}
