/*
 * Drives the life of one spell cast by a unit or a player as a Unity component, using coroutines.
 * Cast checks the caster, cooldowns, ammo and resources, pays the cost and starts WaitAndAction.
 * That coroutine waits out the cast time and the animation cues, checks the target again, applies
 * the subclass's Effect and then runs DoCooldown. Cooldowns are absolute Time.time deadlines, kept
 * either in this object or in a SpellContainer group, always capped by the container's Global
 * group. The same config drives target ranking, range and angle tests, damage, and the localized
 * popup rows.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Subclasses supply targeting rules and the Effect; this base class owns the state machine (Idle,
/// Casting, Cooldown), and every state change is reported to the listener. ManualStart must run
/// before Cast, and config and prefabConfig must already be assigned, because ManualStart reads
/// config.Kind.
/// </summary>
public abstract class Spell : MonoBehaviour
{
    public string animationName;
    public string animationEventName;
    public bool AllowWithoutCaster;
    private SpellState _spellState; //do not use directly
    internal Attackable caster;
    internal PlayerClass player;
    internal SpellPrefabConfig prefabConfig;
    internal SpellLevelConfig config;
    internal SpellContainer spellContainer;
    internal Monster monster;
    internal MobAnimator animator;
    internal ISpellListener listener;
    /// <summary>
    /// Time when the cast-time wait finished; DoCooldown measures the cooldown from here and clears
    /// it back to null once the cooldown has elapsed.
    /// </summary>
    protected float? CastTimeEnded;
    /// <summary>
    /// Length of the current cooldown in seconds, taken when it starts, so GetCooldownPercent can
    /// turn the time left into a fraction.
    /// </summary>
    internal float VisualCooldownSize;
    /// <summary>
    /// Carries frame time left over between consecutive-frame casts; Cast spends it on extra casts.
    /// </summary>
    private float AutoFireAccumulator;
    private float lastCastTime;

    public abstract bool WantsTarget { get; }
    public abstract bool RequiresCaster { get; }

    public abstract bool CanBeTargeted(Attackable victim);
    protected internal abstract void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget);
    internal abstract bool IsBetterTarget(Attackable a, Attackable b);

    public string eventName = "HitEvent";

    public List<PlayerClass> TargetPlayers;
    /// <summary>
    /// Absolute time of this spell's own next allowed attack; it is only read and written when
    /// config.ColldownGroup is None.
    /// </summary>
    protected float delayTillNextAttack = float.NegativeInfinity;
    protected Spell() { }

    /// <summary>
    /// Frame of the last Cast call; Cast uses it to spot calls made on back-to-back frames.
    /// </summary>
    int lastCastFrame = -1;
    
    internal SpellState spellState
    {
        get
        {
            return _spellState;
        }

        set
        {
            // The listener is called before the new state is stored, and with both the old and the
            // new state; setting the same state again sends nothing.
            if (value != _spellState)
            {
                SpellStateChanged(_spellState, value);
                _spellState = value;
            }
        }
    }

    public int CastCount { get; protected set; }
    public bool ActionIsAllowed { get; protected set; }
    public virtual TouchInputKind RequiresTouchInput
    {
        get
        {
            return TouchInputKind.None;
        }
    }

    public virtual void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        this.spellContainer = spellContainer;
        this.player = player;
        this.caster = caster;
        this.animator = animator;
        // A caster that is null also leaves monster null, so code using monster (ammo, movement)
        // must cope with that.
        this.monster = caster == null ? null : caster.monster;
        spellState = SpellState.Idle;
        delayTillNextAttack = float.NegativeInfinity;
        // Enemy-targeting spells copy the player's enemies at this moment, while friendly ones
        // target only their own player; any other Kind leaves the list empty.
        TargetPlayers = new List<PlayerClass>();
        if (this.config.Kind == SpellTarget.OnEnemy)
        {
            TargetPlayers.AddRange(player.Enemies);
        }
        if (this.config.Kind == SpellTarget.OnFriend)
        {
            TargetPlayers.Add(player);
        }
    }

    public int GetCooldownSeconds()
    {
        // The value is rounded up, so any part of a second left still counts: a deadline of 12.3
        // at time 10.0 gives ceil(2.3) = 3.
        if (spellState == SpellState.Cooldown || spellState == SpellState.Researching)
        {
            return Mathf.Max(0, (int)Mathf.Ceil(DelayTillNextAttack - Time.time));
        }
        else
        {
            return 0;
        }
    }
    public float GetCooldownPercent()
    {
        if (spellState == SpellState.Cooldown || spellState == SpellState.Researching)
        {
            // Fraction of the cooldown still left, clamped to 0..1: 1.5 s left of a 3 s
            // VisualCooldownSize gives 0.5.
            return Mathf.Clamp01((DelayTillNextAttack - Time.time) / VisualCooldownSize);
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Absolute time when the spell may fire again; IsIdle compares it with Time.time.
    /// </summary>
    public virtual float DelayTillNextAttack
    {
        get
        {
            // The global deadline can only push the result later: with a global deadline of 11 and
            // a group deadline of 10, the getter returns 11.
            float globalWaiting = spellContainer.GetDelayTillNextAttack(SpellCooldownGroup.Global);
            if (config.ColldownGroup == SpellCooldownGroup.None)
            {
                return Mathf.Max(globalWaiting, delayTillNextAttack);
            }
            else
            {
                return Mathf.Max(globalWaiting, spellContainer.GetDelayTillNextAttack(config.ColldownGroup));
            }
        }
        set
        {
            
            if (config.ColldownGroup == SpellCooldownGroup.None)
            {
                delayTillNextAttack = value;
            }
            else
            {
                spellContainer.SetDelayTillNextAttack(config.ColldownGroup, value);
            }
            // Every write also restarts the Global deadline at now plus config.GlobalCooldown, so
            // setting one spell's cooldown briefly blocks every spell that shares the container.
            SetNextGlobalAttackTime(Time.time + config.GlobalCooldown);
        }
    }

    public void SetNextGlobalAttackTime(float attackTime)
    {
        spellContainer.SetDelayTillNextAttack(SpellCooldownGroup.Global, attackTime);
    }

    public virtual SpellKind spellKind
    {
        get
        {
            return prefabConfig.SpellKind;
        }
    }

    public virtual SpellKind animatorSpellKind
    {
        get
        {
            return prefabConfig.SpellKind;
        }
    }

    /// <summary>
    /// Returns true once a cast has been paid for and started. When touch input is still pending,
    /// the action waits for AllowAction.
    /// </summary>
    public bool Cast(Attackable target = null, bool consumeResources = true, bool automatic = false)
    {
		int autofire = 0;
        // True only if the previous Cast call came exactly one frame earlier; this gates the
        // autofire catch-up below.
        bool wasLeft = (lastCastFrame + 1) == Time.frameCount;
        lastCastFrame = Time.frameCount;
        float lastDelta = this.lastCastTime;
        this.lastCastTime = Time.time;
        while (true)
        {
            // The loop runs the full set of checks again on each pass, so an autofire pass that
            // fails returns false even after earlier passes have cast.
            if (!CheckCaster(automatic) || !CanCastIgnoringMoneyCheck() || (consumeResources && !HaveMoneyToCast()))
            {
                return false;
            }
            // Ammo limits apply only when config.AmmoCount is above zero; in that case monster
            // must be set.
            if (UseAmmo() && monster.ammoCount <= 0)
            {
                return false;
            }
            if (consumeResources && !Consume(CastCost))
            {
                return false;
            }

            if (monster != null && monster.IsHero && monster.attackable.player == The.Players.Local)
            {
                StatisticCollector.SpellCast(animatorSpellKind, this);
            }

            if (listener != null)
            {
                listener.AnimatePrice(CastCost);
            }
            spellState = SpellState.Casting;
            // Spells that need touch input wait for a human player to pick a target through
            // AllowAction; computer players go straight ahead.
            ActionIsAllowed = RequiresTouchInput == TouchInputKind.None || player.Control == PlayerControl.Computer;
            
            // The target is predicted before the range and vision check, and the cost has already
            // been paid, even when the action is deferred.
            PredictTarget(target);
            if (ActionIsAllowed && CanContinueCast(target))
            {
                StartCoroutine(WaitAndAction(target));
            }
            else
            {
                this.ActionIsAllowed = false;
                
            }

            // Autofire makes up for frame time longer than one cast cycle, at most five extra
            // casts per call. Example with cd = 0.1 and 0.35 s since the last call: the
            // accumulator gets 0.25, so one extra cast runs and 0.15 is left; 0.15 > 0.1 gives a
            // second cast, 0.05 is left, and the loop stops.
            if (wasLeft && autofire < 5)
            {
                float delta = Time.time - lastDelta;
                float cd = config.CastTime + config.CooldownDelay;
                
                if (autofire == 0)
                {
                    AutoFireAccumulator += delta - cd;
                }

                if (AutoFireAccumulator > cd)
                {
                    autofire++;
                    AutoFireAccumulator -= cd;
                    // Setting the deadline to now makes the spell count as idle again for the next
                    // pass. The setter also restarts the global deadline, though, so a nonzero
                    // GlobalCooldown makes that pass fail its checks.
                    DelayTillNextAttack = Time.time;
                    continue;
                }
            }
            else
            {
                // Any call that does not come on the next frame, or that has used up five extra
                // casts, throws away the leftover time.
                AutoFireAccumulator = 0;
            }
            return true;
        }
    }

    public virtual GameResources CastCost
    {
        get
        {
            return config.CastCost;
        }
    }

    public virtual bool CheckCaster(bool isAutomatic = false)
    {
        // A spell runs without a living caster only when it allows that and does not require one.
        return (AllowWithoutCaster && !RequiresCaster) || Attackable.IsAlive(caster);
    }

    /// <summary>
    /// Checks the caster's energy first, with a 0.0001 tolerance (energy 4.99995 still pays a cost
    /// of 5). It then charges the player and takes the energy from the caster last.
    /// </summary>
    private bool Consume(GameResources requirements)
    {
        if (requirements[ResourceType.Energy] != 0 && caster != null && caster.Energy + 0.0001f < requirements[ResourceType.Energy])
        {
            return false;
        }
        if (player.Consume(requirements))
        {
            if (requirements[ResourceType.Energy] != 0)
            {
                if (caster != null)
                {
                    caster.ConsumeEnergy(requirements[ResourceType.Energy]);
                }
                else
                {
                    // The player's resources have already been charged by this point.
                    throw new Exception("No caster, but requiers energy " + this);
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }
    protected virtual void PredictTarget(Attackable somtTarget)
    {
    }
    protected virtual void UnpredictTarget(Attackable someTarget)
    {
    }

    public virtual void UnpredictAllTargets()
    {
    }

    /// <summary>
    /// Stops movement unless the spell allows walking while casting, then faces the target, starts
    /// the animation and UI, and blocks other spells until StopShooting sets AllowNextSpell again.
    /// </summary>
    protected void SetStateAndStartAnimation(Attackable target)
    {
        if (monster != null)
        {
            if (!config.CanWalkAndCast)
            {
                monster.StopMove();
            }
            monster.SetState(MonsterState.Casting);
            if (target != null)
            {
                monster.StartLookAt(target.transform.position);
            }
        }
        StartSpellAnimation();
        ShowSpellInProcess();
        spellContainer.AllowNextSpell = false;
    }

    protected virtual void StartSpellAnimation()
    {
        if (animator != null)
        {
            animator.Casting(animatorSpellKind, true);
        }
    }

    /// <summary>
    /// Main cast coroutine: a cast-time wait, then animation waits, then a second target check
    /// before SpellAction applies the effect.
    /// </summary>
    IEnumerator WaitAndAction(Attackable target)
    {
        SetStateAndStartAnimation(target);
        if (HasCastTime)
        {
            yield return new WaitForSeconds(CastTime);
        }
        // Set before the animation waits, so time spent waiting on the animation already counts
        // toward the cooldown.
        CastTimeEnded = Time.time;
        // A null animationName still passes this test, so only the wait for the animation to start
        // is skipped; the event or float wait still runs.
        if (animationName != string.Empty && IsAnimatorEnabled())
        {
            if (!String.IsNullOrEmpty(animationName))
            {
                yield return StartCoroutine(WaitForAnimationStart(Animator.StringToHash(animationName)));
            }            
            if (!String.IsNullOrEmpty(animationEventName))
            {
                yield return StartCoroutine(WaitForAnimationEvent(animationEventName));
            }
            else
            {
                // With no named event, it waits on animator.FitsFloat for eventName and 0.01, and
                // stops early if the state leaves Casting.
                yield return StartCoroutine(WaitForAnimationFloat(eventName, 0.01f));                
            }
        }
        // The target may have died, moved away or left vision during the waits, so the cast is
        // cancelled instead of applied.
        if (!CanContinueCast(target))
        {
            Cancel();
            yield break;
        }
        yield return StartCoroutine(SpellAction(target));
    }

    IEnumerator WaitForAnimationEvent(string animationEvent)
    {
        while (!animator.GetEvent(animationEvent))
        {
            yield return null;
        }
    }

    protected virtual float CastTime
    {
        get
        {
            return config.CastTime;
        }
    }

    protected virtual bool HasCastTime
    {
        get
        {
            return config.CastTime > 0.0001f;
        }
    }

    /// <summary>
    /// Spells that do not want a target only need a valid caster here.
    /// </summary>
    protected virtual bool CanContinueCast(Attackable target)
    {
        return CheckCaster() && (!WantsTarget || (Attackable.IsAlive(target) && IsInRangeAndVision(target)));
    }

    protected virtual IEnumerator SpellAction(Attackable target)
    {
        // The state stops being Casting when the cast is cancelled, and a caster can be destroyed
        // or die during the waits; either case ends the cast without an effect or a cooldown.
        if (spellState != SpellState.Casting && caster != null)
        {
            UnpredictTarget(target);
            StopShooting();
            yield break;
        }
        if (caster != null)
        {
            if (caster.gameObject == null || !caster.IsAlive())
            {
                UnpredictTarget(target);
                StopShooting();
                yield break;
            }
        }

        // Positions fall back to Vector3.zero when there is no caster or no target.
        DoEffectWithAnimation(target, caster != null ? caster.transform.position : Vector3.zero, target != null ? target.Position : Vector3.zero);
        if (caster != null)
        {
            prefabConfig.attackSound.Play(caster.transform.position);
        }
        yield return StartCoroutine(DoCooldown());
    }

    /// <summary>
    /// Counts the cast, then sets the deadline to CastTimeEnded plus the cooldown. Example: the
    /// cast time ended at 10.0, the cooldown is 2 and the animation finished at 10.5, so the
    /// deadline is 12.0 and the wait is 1.5 s.
    /// </summary>
    protected IEnumerator DoCooldown(float? cooldown = null, bool withGlobalCooldown = true, bool actionEndedOk = true)
    {
        CastCount++;
        cooldown = cooldown ??  config.CooldownDelay;
        // When the cast-time step never ran, for example on research or Cancel, the cooldown
        // counts from now.
        CastTimeEnded = CastTimeEnded ?? Time.time;
        this.spellState = SpellState.Cooldown;
        float next = this.CastTimeEnded.Value + cooldown.Value;
        DelayTillNextAttack = next;
        VisualCooldownSize = next - Time.time;
        // Runs in parallel, so other spells are freed after the global cooldown, not after this
        // spell's cooldown.
        StartCoroutine(StopShootingRoutine(withGlobalCooldown));
        float leftCooldown = next - Time.time;
        if (leftCooldown > 0.0001f)
        {
            yield return new WaitForSeconds(leftCooldown);
        }
        CastTimeEnded = null;
        // The state returns to Idle only if no group or global deadline has been pushed later
        // during the wait; otherwise it stays Cooldown.
        if (IsIdle())
        {
            spellState = SpellState.Idle;
        }
    }

    protected IEnumerator StopShootingRoutine(bool withGlobalCooldown)
    {
        if (withGlobalCooldown && config.GlobalCooldown > 0.0001f)
        {
            yield return new WaitForSeconds(config.GlobalCooldown);
        }
        StopShooting();
    }

    protected virtual void StopShooting()
    {
        if (animator != null)
        {
            animator.Shooting(animatorSpellKind, false, null);
            animator.Casting(animatorSpellKind, false);
        }
        spellContainer.AllowNextSpell = true;
    }

    protected void DoEffectWithAnimation(Attackable target, Vector3 casterPosition, Vector3 targetPosition)
    {
        AnimateShooting(target);
        Effect(casterPosition, targetPosition, target);
    }
    
    /// <summary>
    /// Switches the animator from casting to shooting, aimed at the victim.
    /// </summary>
    protected virtual void AnimateShooting(Attackable victim = null)
    {
        if (animator != null)
        {
            animator.Shooting(animatorSpellKind, true, victim);            
            animator.Casting(animatorSpellKind, false);
        }
    }

    /// <summary>
    /// Same checks as the start of Cast, but it pays nothing.
    /// </summary>
    public bool CanCast(bool automatic = false)
    {
        return CheckCaster(automatic) && CanCastIgnoringMoneyCheck() && HaveMoneyToCast();
    }

    private bool HaveMoneyToCast()
    {
        return player.Fits(CastCost, caster);
    }
    
    public bool IsIdle()
    {
        return DelayTillNextAttack <= Time.time;
    }

    public bool CanCastIgnoringMoneyCheck()
    {
        // spellContainer.CanCast() must also agree.
        return IsIdle() && spellContainer.CanCast() && (!UseAmmo() || monster.ammoCount > 0);
    }

    /// <summary>
    /// distancek scales only the maximum range; MinAttackRange stays fixed.
    /// </summary>
    public bool IsInRangeAndVision(Attackable someTarget, float distancek = 1)
    {
        if (The.gameLogic.IsVisible(player, someTarget, caster))
        {
            float att = distancek;
            return IsInRange(someTarget, 0, att);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Ranged spells use the straight-line distance to where a moving target will be after
    /// predictTime. Melee spells use the graph's melee distance, shifted by the target's X
    /// velocity. With Border range, both half-widths are taken off: 5 minus 0.5 and 1 gives 3.5.
    /// The result never goes below 0.
    /// </summary>
    public float GetDistanceToTarget(Attackable someTarget, float predictTime = 0)
    {
        float dist;
        if (config.SpellRange == SpellRange.Ranged)
        {
            Vector3 shift = someTarget.graphTraveler.IsMoving() ?  someTarget.graphTraveler.RealDirection * someTarget.graphTraveler.GetSpeed() * predictTime : Vector3.zero;
            dist = Vector3.Distance(caster.Position, someTarget.Position + shift);            
        }
        else
        {
            //melee
            GraphPosition pos = someTarget.graphTraveler.graphPosition;
            if (predictTime > 0.0001f)
            {
                pos = someTarget.graphTraveler.GetShiftedPosition(someTarget.graphTraveler.GetVelocityX() * predictTime, GraphDirection.Right);
            }
            dist = (caster.graphTraveler.graph.GetMeleeDistance(caster.graphTraveler.graphPosition, pos));
        }
        if (config.RangeKind == RangeKind.Border)
        {
            dist -= caster.config.HalfWidth + someTarget.config.HalfWidth;
        }
        return Mathf.Max(0, dist);
    }

    /// <summary>
    /// Both limits are inclusive: with AttackRange 4, distancek 1 and MinAttackRange 1, every
    /// distance from 1 to 4 counts as in range.
    /// </summary>
    public bool IsInRange(Attackable someTarget, float predictTime = 0, float distancek = 1)
    {
        float dist = GetDistanceToTarget(someTarget, predictTime);
        return  dist <= config.AttackRange * distancek && dist >= config.MinAttackRange;
    }
    
    public virtual void CancelRemove()
    {
    }
    
    /// <summary>
    /// Idle and Cooldown do nothing beyond releasing the predictions. Casting stops every coroutine
    /// on this component and runs a zero cooldown that still adds to CastCount. Researching, or any
    /// other state, falls into the default branch and throws.
    /// </summary>
    public virtual void Cancel()
    {
        UnpredictAllTargets();
        switch (spellState)
        {
            case SpellState.Idle:
                break;
            case SpellState.Casting:
                StopAllCoroutines();
                StopShooting();
                StartCoroutine(DoCooldown(0, false, false));
                break;
            case SpellState.Cooldown:
                
                break;
            default:
                throw new Exception("Unknown spell state " + spellState);
        }
    }
    
    internal bool IsCasting()
    {
        return spellState == SpellState.Casting;
    }
    public virtual bool FitCategory(Attackable otherMob)
    {
        return this.config.FitCategory(player, otherMob);
    }
    
    /// <summary>
    /// Compares the direction to the target with the caster's facing on the horizontal plane only.
    /// In 2D, the sign of localScale.z flips the facing, and anything up to 91 degrees passes
    /// whatever MaxFireAngle is. A missing caster, the caster itself and a target at the caster's
    /// position always pass.
    /// </summary>
    internal bool IsInAngle(Transform someTarget)
    {
        if (caster == null || caster.transform == someTarget)
        {
            return true;
        }
        Vector3 lookTo = someTarget.position - caster.transform.position;
        Vector3 standart = Vector3.forward;
        if (caster.graphTraveler.Is2D)
        {
            standart.z = caster.transform.localScale.z;
        }
        Vector3 looking = caster.transform.rotation * standart;
        lookTo.y = 0;
        looking.y = 0;
        if (lookTo.sqrMagnitude < 0.0001f)
        {
            return true;
        }
        float angle = Vector3.Angle(lookTo, looking);
        return angle <= config.MaxFireAngle || (caster != null && caster.graphTraveler.Is2D && angle <= 91);
    }

    protected bool CompareByDistance(Attackable a, Attackable b)
    {
        float aDist = (caster.Position - a.Position).magnitude;
        float bDist = (caster.Position - b.Position).magnitude;
        return aDist < bDist;
    }

    /// <summary>
    /// Ranks two targets by a fixed order: a prioritized category first, then a monster over a
    /// building, then a target inside the firing angle, and finally distance and HP. The first rule
    /// that tells them apart decides.
    /// </summary>
    internal bool DefaultIsBetterTarget(Attackable a, Attackable b)
    {
        Attackable preferOne = PreferPrioritizedCategory(a, b);
        if (preferOne != null)
        {
            return preferOne == a;
        }
        preferOne = PreferMonsterToBuilding(a, b);
        if (preferOne != null)
        {
            return preferOne == a;
        }
        preferOne = GetBestInAngle(a, b);
        if (preferOne != null)
        {
            return preferOne == a;
        }

        return CompareByDistanceAndHp(this.caster, this.player, a, b);
    }

    public bool IsInQueue
    {
        get
        {
            int count = spellContainer.GetQueueSize(this);
            return count > 0;
        }
    }

    protected virtual bool UsePrediction
    {
        get
        {
            return config.UsePrediction && config.CastTime > 0 && !config.DisablePrediction;
        }
    }

    public virtual bool AllowDuplication
    {
        get
        {
            return false;
        }
    }

    protected Attackable PreferMonsterToBuilding(Attackable a, Attackable b)
    {
        if (a.monster != null && b.monster == null) { return a; }
        if (a.monster == null && b.monster != null) { return b; }
        return null;
    }

    protected Attackable PreferNotHero(Attackable a, Attackable b)
    {
        bool aIsHero = a.monster != null && a.monster.IsHero;
        bool bIsHero = b.monster != null && b.monster.IsHero;
        if (aIsHero && !bIsHero) { return a; }
        if (!aIsHero && bIsHero) { return b; }
        return null;
    }

    protected Attackable PreferPrioritizedCategory(Attackable a, Attackable b)
    {
        // Category and PrioritizedCategory are treated as bit flags; sharing any bit makes a
        // target prioritized.
        bool aPrio = (a.Category & config.PrioritizedCategory) != 0;
        bool bPrio = (b.Category & config.PrioritizedCategory) != 0;
        if (aPrio && !bPrio) { return a; }
        if (!aPrio && bPrio) { return b; }
        return null;
    }

    protected Attackable GetBestInAngle(Attackable a, Attackable b)
    {
        bool aInAngle = IsInAngle(a.transform);
        bool bInAngle = IsInAngle(b.transform);
        if (aInAngle && !bInAngle) { return a; }
        if (!aInAngle && bInAngle) { return b; }
        return null;
    }

    /// <summary>
    /// Distance is measured from the caster, or from the player's spawn when there is no caster.
    /// Targets less than 0.2 apart are ranked by lower predicted HP. When the HP values are also
    /// equal, a is preferred only if it is predicted as a target and b is not.
    /// </summary>
    public static bool CompareByDistanceAndHp(Attackable caster, PlayerClass player, Attackable a, Attackable b)
    {
        Vector3 pos = caster != null ? caster.transform.position : player.MobGraph.Spawn.position;
        float aDist = (pos - a.Position).magnitude;
        float bDist = (pos - b.Position).magnitude;
        float distance = (a.Position - b.Position).magnitude;
        if (distance < 0.2f)
        {
            float ahp = a.GetPredictedHP();
            float bhp = b.GetPredictedHP();
            if (Math.Abs(ahp - bhp) < 0.0001f)
            {
                return a.IsPredictedAsTarget() && !b.IsPredictedAsTarget();
            }
            return ahp < bhp;
        }
        return aDist < bDist;
    }

    protected IEnumerator WaitForAnimationStop(int animationId, bool allowToFade = false)
    {
        // Unless allowToFade is set, the wait also ends as soon as the animator starts fading.
        while (IsAnimatorEnabled() && animator.CurrentState == animationId)
        {
            yield return null;
            if (!allowToFade)
            {
                if (animator.IsFading())
                {
                    break;
                }
            }
        }
    }

    protected IEnumerator WaitForAnimationStart(int animationId)
    {
        // State 0 or a state change out of Casting ends the wait, so this never blocks once the
        // animator is idle or the cast has been cancelled.
        while (IsAnimatorEnabled() && animator.CurrentState != 0 && animator.CurrentState != animationId && spellState == SpellState.Casting)
        {
            yield return null;
        }
    }

    public virtual bool ProcessGraphTouchInput(GraphPosition position)
    {
        return true;
    }

    public virtual void ProcessScreenTouchInput(Vector2 position)
    {
        
    }
    
    public virtual bool CanUseSlot(Slot slot)
    {
        return false;
    }

    public virtual void ProcessSlotTouchInput(Slot slot)
    {

    }

    public virtual void Activated()
    {

    }

    public bool UseAmmo()
    {
        return config.AmmoCount > 0;
    }

    public virtual float GetDamage(Attackable someTarget)
    {
        return Mathf.Max(config.MinDamage, GetBaseAttackDamage() * config.DamageKoef.GetBonus(someTarget.Category, 1f) + config.DamageBonus.GetBonus(someTarget.Category, 0f) - someTarget.GetArmor());
    }
    

    protected virtual float GetBaseAttackDamage()
    {
        return this.config.AttackDamage;
    }

    /// <summary>
    /// Reuses the cooldown coroutine, with researchTime as the cooldown, so the spell cannot fire
    /// during research; the listener shows Researching until it ends.
    /// </summary>
    public void StartResearch(float researchTime)
    {
        StartCoroutine(StartResearchCoroutine(researchTime));
    }

    IEnumerator StartResearchCoroutine(float researchTime)
    {
        if (listener != null)
        {
            listener.SetState(SpellState.Researching);
        }
        yield return StartCoroutine(DoCooldown(researchTime));
        if (listener != null)
        {
            listener.SetState(SpellState.Idle);
        }
    }

    public bool IsAnimatorEnabled()
    {
        // At a time scale of 2 or more, this returns false and every animation wait is skipped.
        return animator != null && animator.enabled && Time.timeScale < 2;
    }

    protected IEnumerator WaitForAnimationFloat(string paramName, float value)
    {
        while (IsAnimatorEnabled() && paramName != string.Empty && animator.FitsFloat(paramName, value) && spellState == SpellState.Casting)
        {
            yield return null;
        }
    }

    public virtual void ToggleCast()
    {
        if (this.RequiresTouchInput != TouchInputKind.None)
        {
            ToggleCastToBestTarget();
        }
    }

    
    /// <summary>
    /// Only for hero casters. It refuses while any non-default spell in the container, this one
    /// included, is casting or queued; after that, this spell must not be the default attack, and
    /// must be idle, affordable and have a living caster.
    /// </summary>
    public virtual bool OnEnqueue(int queueSize)
    {
        if (caster == null || caster.monster == null || !caster.monster.IsHero)
        {
            return false;
        }
        foreach (var spell in spellContainer.allSpells)
        {
            if (!spell.config.DefaultAttack)
            {
                if (spell.spellState == SpellState.Casting)
                {
                    return false;
                }
                if (spellContainer.GetQueueSize(spell) > 0)
                {
                    return false;
                }
            }
        }
        return !config.DefaultAttack && IsIdle() && HaveMoneyToCast() && Attackable.IsAlive(caster);
    }

    public virtual bool OnManualDequeue()
    {
        return true;
    }
    
    /// <summary>
    /// Second step for touch-input spells: Cast has already paid and set Casting, and here the
    /// action starts only if the chosen target is valid.
    /// </summary>
    public void AllowAction(Attackable target = null)
    {
        if (CanContinueCast(target))
        {
            ActionIsAllowed = true;
            StartCoroutine(WaitAndAction(target));
        }
    }

    private void UpdateCooldownPercent()
    {
        if (listener != null && !this.UseFastGUI)
        {
            listener.UpdateCooldownPercent(GetCooldownPercent(), GetCooldownSeconds());
        }
    }

    private void ShowSpellInProcess()
    {
        if (listener != null)
        {
            listener.ShowSpellInProcess();
        }
    }

    private void HideSpellInProcess()
    {
        if (listener != null)
        {
            listener.HideSpellInProcess();
        }
    }

    private void ResetCooldown()
    {
        if (listener != null && !this.UseFastGUI)
        {
            listener.ResetCooldown();
        }
    }

    private void SpellStateChanged(SpellState oldState, SpellState newState)
    {
        if (listener != null)
        {
            listener.SpellStateChanged(oldState, newState);
        }
    }

    public virtual void OnAutoDequeue()
    {
    }

    /// <summary>
    /// Picks the targetable unit closest to the ray's line, with no range or vision check; it
    /// returns null when no unit can be targeted.
    /// </summary>
    public Attackable GetBestAttackableNearRay(Ray ray)
    {
        Attackable found = null;
        float minDist = float.PositiveInfinity;
        foreach (Attackable att in The.Cells.GetAllUnits())
        {
            if (this.CanBeTargeted(att))
            {
                float dist = Utils.DistanceToLine(ray, att.transform.position);
                if (minDist > dist)
                {
                    minDist = dist;
                    found = att;
                }
            }
        }
        return found;
    }

    public override string ToString()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // branch covers spells whose object has been destroyed.
        if (this == null)
        {
            return "Deleted " + spellKind;
        }
        return this.name;
    }

    public virtual List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        List<KeyValuePair<string, string>> spellList = new List<KeyValuePair<string, string>>();
        // The cooldown row shows a full cycle, cast time plus cooldown, with up to three decimals;
        // range is left out when it is zero.
        toList("CooldownDelay", string.Format("{0:0.###}", currentConfig.CooldownDelay + currentConfig.CastTime), spellList);
        if (currentConfig.AttackRange > float.Epsilon) toList("AttackRange", currentConfig.AttackRange, spellList);
		
		AddIncludeCategory(currentConfig, spellList);

        return spellList;
    }

	/// <summary>
	/// Builds one line with an entry for each IncludeCategory value. Each entry lists, joined with
	/// "+", every UnitCategory member except All whose bits are all set in that value; entries are
	/// separated by spaces.
	/// </summary>
	private static void AddIncludeCategory(SpellLevelConfig currentConfig, List<KeyValuePair<string, string>> spellList) {
		if (currentConfig.IncludeCategory.Count > 0) {
				string categoryLine = string.Empty;
            foreach (var cat in currentConfig.IncludeCategory) {
				Array categories = UnitCategory.GetValues (typeof(UnitCategory));
				string categoryValues = string.Empty;

				for(int i = 0; i <categories.Length; i++) {
                    var ucategory = (UnitCategory) categories.GetValue(i);
                    if (ucategory == UnitCategory.All)
                        continue;
					if ((cat & ucategory) == ucategory) {
						if (!string.IsNullOrEmpty(categoryValues)){
							categoryValues += "+";
						}
						categoryValues += "[" + ucategory + "]";
					}
				}

				categoryLine = categoryLine + categoryValues + " ";
            }
			
			toList("IncludeCategory", categoryLine, spellList);
		}
	}
    
    /// <summary>
    /// Only the seven listed kinds are supported; any other kind throws.
    /// </summary>
    public virtual KeyValuePair<string, string> GetPopupParam(SpellParamKind spellParamKind, float value)
    {
        switch (spellParamKind)
        {
            case SpellParamKind.AttackRange: return new KeyValuePair<string, string>("AttackRange", value.NormSigned());
            case SpellParamKind.AttackDamage: return new KeyValuePair<string, string>("AttackDamage", value.NormSigned());
            case SpellParamKind.CastTime: return new KeyValuePair<string, string>("CastTime", value.NormSigned());
            case SpellParamKind.CooldownDelay: return new KeyValuePair<string, string>("CooldownDelay", value.NormSigned());
            case SpellParamKind.Duration: return new KeyValuePair<string, string>("Duration", value.NormSigned());
            case SpellParamKind.SplashAttackDamage: return new KeyValuePair<string, string>("SplashAttackDamage", value.NormSigned());
            case SpellParamKind.SplashAttackRadius: return new KeyValuePair<string, string>("SplashAttackRadius", value.NormSigned());

        }
        throw new NotImplementedException("Not supported param " + spellParamKind + " in spell " + spellKind);
    }

    public static void toList(string paramName, string value, List<KeyValuePair<string, string>> spellList)
    {
        spellList.Add(new KeyValuePair<string, string>(Localization.Localize(paramName), value));
    }

    public static void toList(string paramName, float value, List<KeyValuePair<string, string>> spellList)
    {
        spellList.Add(new KeyValuePair<string, string>(Localization.Localize(paramName), String.Format("{0:0.##}", value)));
    }

    protected void ToggleCastToBestTarget()
    {
        Attackable best = GetBestVictim();
        if (best != null)
        {
            AllowAction(best);
        }
    }


    /// <summary>
    /// Linear scan that keeps whichever targetable unit in range and vision wins IsBetterTarget; it
    /// returns null when no unit qualifies.
    /// </summary>
    protected virtual Attackable GetBestVictim()
    {
        Attackable best = null;
        foreach (Attackable att in The.Cells.GetAllUnits())
        {
            if (this.CanBeTargeted(att) && IsInRangeAndVision(att, 1))
            {
                if (best == null || IsBetterTarget(att, best))
                {
                    best = att;
                }
            }            
        }
        return best;
    }

    /// <summary>
    /// When true, the listener's cooldown percent and cooldown reset calls are skipped.
    /// </summary>
    public virtual bool UseFastGUI { get { return false; } }
}
