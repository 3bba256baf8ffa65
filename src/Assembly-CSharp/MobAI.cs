/*
 * Drives a monster's targeting and combat with Unity coroutines. ManualAwake resets the state and
 * ManualStart must run after it: it caches the default spell, the aggro permission and the two
 * scaled waits, then calls RunAI, which starts either the Idle loop or the AI loop. Idle polls
 * until a target or special target appears, or until OnHit wakes the monster; AI then repeatedly
 * searches for victims, runs CastSpells until casting stops, and chases the target, waits for the
 * attack cooldown or walks back to its default position. The current target, the per-spell
 * alternates in specialTarget and the aggro and memory timers are shared by these loops, and
 * SetTarget pairs each PredictTarget on a target with an UnpredictTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MobAI : AbstractAI
{
    /// <summary>
    /// Built once in ManualStart and reused by every yield, so the coroutines allocate no new wait
    /// objects per tick.
    /// </summary>
    private YieldInstruction Delay;

    private YieldInstruction DelayIdle;

    private const float ReactionTimeIdle = 0.25f;

    /// <summary>
    /// About 1/15 of a second, so with a DelayScale of 1 the busy loop re-evaluates roughly 15
    /// times per second, against 4 times per second when idle.
    /// </summary>
    private const float ReactionTime = 0.06666667f;

    protected Attackable target;

    /// <summary>
    /// Time after which AI searches again even while holding a target. ManualAwake sets it to
    /// NegativeInfinity so the first pass always searches, and CheckAggro moves it to now plus
    /// AggroTime.
    /// </summary>
    private float nextTargetTime;

    /// <summary>
    /// Set by CheckAggro or by the aggro memory. SearchVictim clears it first and remembers the
    /// chased target as lastTarget.
    /// </summary>
    private bool goToTarget;

    protected Spell defaultSpell;

    internal bool isIdle;

    /// <summary>
    /// Null while no memory window is open; otherwise the deadline until which a lost chase target
    /// is restored.
    /// </summary>
    private float? nextMemoryTime;

    internal bool allowAggro;

    /// <summary>
    /// Rebuilt on every SearchVictim: for each spell that cannot target the current target, the
    /// best alternate target found for it, or null.
    /// </summary>
    private Dictionary<Spell, Attackable> specialTarget;

    public override void ManualAwake()
    {
        base.ManualAwake();
        target = null;
        nextTargetTime = float.NegativeInfinity;
        goToTarget = false;
        defaultSpell = null;
        isIdle = false;
        nextMemoryTime = null;
        allowAggro = false;
        specialTarget = new Dictionary<Spell, Attackable>();
    }

    public override void ManualStart(bool isIdle)
    {
        base.ManualStart(isIdle);
        defaultSpell = SpellContainer.DefaultSpell;
        // The parameter shadows the field, so the assignment needs this.
        this.isIdle = isIdle;
        allowAggro = The.gameLogic.AllowAggro;
        // Both waits scale with QualityDetection.DelayScale. For example, a scale of 2 gives about
        // 0.133 s and 0.5 s.
        Delay = new WaitForSeconds(QualityDetection.DelayScale * ReactionTime);
        DelayIdle = new WaitForSeconds(QualityDetection.DelayScale * ReactionTimeIdle);
        RunAI();
    }

    public override void RunAI()
    {
        // AiRunning keeps a second call from starting a duplicate loop. The coroutines are started
        // by name so that OnHit can stop Idle by the same name.
        if (!AiRunning)
        {
            AiRunning = true;
            if (isIdle)
            {
                StartCoroutine("Idle");
            }
            else
            {
                StartCoroutine("AI");
            }
        }
    }

    public override bool IsIdle()
    {
        return isIdle;
    }

    /// <summary>
    /// The damage value is not used: a hit only switches an idle monster from the Idle loop to the
    /// AI loop.
    /// </summary>
    public override void OnHit(float damage)
    {
        if (isIdle)
        {
            isIdle = false;
            StopCoroutine("Idle");
            StartCoroutine("AI");
        }
    }

    private IEnumerator Idle()
    {
        // The search below uses a distance factor of 0.5, so idle monsters notice victims only at
        // half range. Whatever ends the loop (death, disabling, a follow traveler or a found
        // target), AI is started afterwards, and its own loop condition then decides whether
        // anything runs.
        while (isIdle && IsAlive() && enabled && monster.followTraveler == null)
        {
            SearchVictim(0.5f);
            bool any = false;
            foreach (KeyValuePair<Spell, Attackable> x in specialTarget)
            {
                if (x.Value != null)
                {
                    any = true;
                    break;
                }
            }
            if (target != null || any)
            {
                isIdle = false;
                break;
            }
            yield return DelayIdle;
        }
        StartCoroutine("AI");
    }

    /// <summary>
    /// Only spells that can be cast take part. The first spell that finds a monster ends the
    /// search, so monsters from earlier spells always win. Of the buildings, only the first
    /// non-null one is kept. tmpResultBuilding starts at null for each spell, so IsBetterTarget
    /// compares buildings only within one spell.
    /// </summary>
    private void SearchTargetForAllSpells(float distancek, ref Attackable resultMonster, ref Attackable resultBuilding)
    {
        foreach (Spell s in SpellContainer.allSpells)
        {
            if (s.CanCast(false))
            {
                Attackable tmpResultBuilding = null;
                SearchTargetForSpell(s, distancek, ref resultMonster, ref tmpResultBuilding);
                if (resultMonster != null)
                {
                    return;
                }
                if (resultBuilding == null)
                {
                    resultBuilding = tmpResultBuilding;
                }
            }
        }
    }

    /// <summary>
    /// Candidates come from the cells within the spell's AttackRange around this unit and are
    /// filtered by CanBeTargeted and IsInRangeAndVision scaled by distancek. Monsters and
    /// non-monsters are kept in separate results, each the best by IsBetterTarget. An incoming
    /// non-null value is kept unless a candidate beats it, so callers pass nulls for a fresh
    /// search.
    /// </summary>
    private void SearchTargetForSpell(Spell spell, float distancek, ref Attackable resultMonster, ref Attackable resultBuilding)
    {
        IEnumerable<Attackable> victims = The.Cells.GetAttackablesInRange(spell.TargetPlayers, attackable.Position, spell.config.AttackRange);
        foreach (Attackable a in victims)
        {
            if (spell.CanBeTargeted(a))
            {
                if (spell.IsInRangeAndVision(a, distancek))
                {
                    if (a.monster != null)
                    {
                        if (resultMonster == null || spell.IsBetterTarget(a, resultMonster))
                        {
                            resultMonster = a;
                        }
                    }
                    else if (resultBuilding == null || spell.IsBetterTarget(a, resultBuilding))
                    {
                        resultBuilding = a;
                    }
                }
            }
        }
    }

    private bool IsInAggroRange(Attackable victim, float distancek)
    {
        // With a melee default spell, a victim on an edge this unit's graph does not own is
        // rejected unless it is already in melee range.
        if (defaultSpell.config.SpellRange == SpellRange.Melee && !attackable.graphTraveler.graph.Own(victim.graphTraveler.graphPosition.Edge) && !defaultSpell.IsInRange(victim, 0f, distancek))
        {
            return false;
        }
        // Example: with AggroRangeFront 6 and distancek 0.5, a victim in front must be within 3
        // units.
        float range = (!monster.IsTargetInFront(victim)) ? monster.config.UnitLevelConfig.AggroRangeBack : monster.config.UnitLevelConfig.AggroRangeFront;
        return Vector3.Distance(attackable.Position, victim.Position) <= range * distancek;
    }

    private IEnumerator CastSpells()
    {
        CastResult result;
        Spell currentSpell;
        do
        {
            // Casting and NotInAngle keep the loop going. Any other result ends it, after one
            // Delay unless the result was None.
            result = TryCastSpells(target, out currentSpell);
            if (result == CastResult.Casting || result == CastResult.NotInAngle)
            {
                // Stops walking when the spell cannot be cast on the move, or when a non-hero
                // target is already inside the spell's plain range.
                if ((result == CastResult.Casting && !currentSpell.config.CanWalkAndCast) || ((target.monster == null || !target.monster.IsHero) && currentSpell.IsInRange(target, 0f, 1f)))
                {
                    monster.StopMove();
                }
                monster.StartLookAtTarget(target);
            }
            else
            {
                // Try to cast spells which cannot target the current target
                foreach (KeyValuePair<Spell, Attackable> keyValue in specialTarget)
                {
                    if (keyValue.Value != null)
                    {
                        bool inAngle = true;
                        bool inRange = true;
                        // inAngle and inRange are passed in as true and their returned values are
                        // ignored.
                        TryCastSpell(keyValue.Value, keyValue.Key, ref inAngle, ref inRange);
                    }
                }
            }
            if (result != CastResult.None)
            {
                yield return Delay;
            }
        }
        while (enabled && IsAlive() && target != null && target.IsAlive() && (result == CastResult.Casting || result == CastResult.NotInAngle));
    }

    /// <summary>
    /// Priority order: a monster from any castable spell; then a monster for the default spell
    /// while it cannot be cast; then the best aggroable, visible enemy monster within front and
    /// back aggro range; otherwise the best building, which may be null and so clear the target.
    /// Each monster choice goes through CheckAggro.
    /// </summary>
    private void SearchTarget(float distancek)
    {
        Attackable bestMonster = null;
        Attackable bestBuilding = null;

        SearchTargetForAllSpells(distancek, ref bestMonster, ref bestBuilding);

        if (bestMonster != null)
        {
            SetTarget(bestMonster);

            CheckAggro(bestMonster, distancek);
        }
        else
        {
            // Search only for default spell if not already searched above
            if (defaultSpell != null && !defaultSpell.CanCast(false))
            {
                SearchTargetForSpell(defaultSpell, distancek, ref bestMonster, ref bestBuilding);

                if (bestMonster != null)
                {
                    SetTarget(bestMonster);

                    CheckAggro(bestMonster, distancek);

                    return;
                }
            }

            // Aggro the best surrounding enemy unit
            if (defaultSpell != null)
            {
                foreach (PlayerClass player in attackable.player.Enemies)
                {
                    foreach (Attackable victim in The.Cells.GetAttackablesInRangeFrontBack(player.player, attackable, monster.config.UnitLevelConfig.AggroRangeFront * distancek, monster.config.UnitLevelConfig.AggroRangeBack * distancek))
                    {
                        if (IsInAggroRange(victim, distancek) && SpellContainer.CanBeAggroed(victim) && The.gameLogic.IsVisible(attackable.player, victim, attackable) && victim.monster != null)
                        {
                            // The first candidate is taken as is; later ones replace it only when
                            // CompareByDistanceAndHp prefers them.
                            if (bestMonster == null || Spell.CompareByDistanceAndHp(attackable, attackable.player, victim, bestMonster))
                            {
                                bestMonster = victim;
                            }
                        }
                    }
                }
                if (bestMonster != null)
                {
                    SetTarget(bestMonster);

                    CheckAggro(bestMonster, distancek);

                    return;
                }
            }

            SetTarget(bestBuilding);
        }
    }

    private void CheckAggro(Attackable bestMonster, float distancek)
    {
        // Callers set target to bestMonster just before this, so both checks concern the same
        // unit.
        if (allowAggro && SpellContainer.CanBeAggroed(target) && IsInAggroRange(bestMonster, distancek))
        {
            goToTarget = true;
        }
        // Reset even when no chase starts, so the chosen target is kept for AggroTime seconds
        // before AI searches again.
        nextTargetTime = Time.time + monster.config.UnitLevelConfig.AggroTime;
    }

    private void GoToTarget()
    {
        bool targetInFront = monster.IsTargetInFront(target);
        float castTime = 0f;
        // A target behind the monster is checked with the default spell's CastTime as the second
        // range argument; a target in front is checked with 0.
        if (!targetInFront && defaultSpell != null)
        {
            castTime = defaultSpell.config.CastTime;
        }
        if (defaultSpell != null && defaultSpell.IsInRange(target, castTime, 1f))
        {
            monster.StopMove();
            monster.StartLookAtTarget(target);
        }
        else if (AllowMove)
        {
            monster.StartMove(target.graphTraveler.graphPosition);
        }
    }

    protected virtual void SearchVictim(float distancek)
    {
        // Only a target that was being chased counts for the memory below.
        Attackable lastTarget = goToTarget ? target : null;
        goToTarget = false;

        SearchTarget(distancek);

        specialTarget.Clear();
        if (target != null)
        {
            foreach (Spell spell in SpellContainer.allSpells)
            {
                if (!spell.CanBeTargeted(target))
                {
                    Attackable bestMonster = null;
                    Attackable bestBuilding = null;
                    SearchTargetForSpell(spell, distancek, ref bestMonster, ref bestBuilding);
                    specialTarget[spell] = bestMonster ?? bestBuilding;
                }
            }
        }

        // Example: with AggroMemory 3 and a chased target lost at t=10, the deadline is 13.
        // Searches at 11 and 12 restore the target and the chase; the first search at 13 or later
        // drops it and closes the window.
        if (target == null && lastTarget != null)
        {
            if (!nextMemoryTime.HasValue)
            {
                nextMemoryTime = Time.time + monster.config.UnitLevelConfig.AggroMemory;
            }
            float nextMemoryTimeValue = nextMemoryTime.Value;
            if (Time.time < nextMemoryTimeValue)
            {
                SetTarget(lastTarget);
                goToTarget = true;
            }
            else
            {
                nextMemoryTime = null;
            }
        }
        // Closes the window whenever the remembered target is not the one kept, so a later loss
        // starts a full new window.
        if (target == null || target != lastTarget)
        {
            nextMemoryTime = null;
        }
    }

    /// <summary>
    /// Returns false only when movement is not allowed. Otherwise it either keeps following the
    /// current follow target or heads for the default target, and returns true.
    /// </summary>
    public virtual bool MoveToDefaultPosition()
    {
        if (!AllowMove)
        {
            return false;
        }
        if (monster.ContinueToFollowTarget())
        {
            return true;
        }
        monster.MoveToDefaultTarget();
        return true;
    }

    protected GraphPosition GetDefaultTargetPosition()
    {
        return monster.attackable.graphTraveler.graph.Target.GetAnyGraphPosition();
    }

    private IEnumerator AI()
    {
        // Wait shortly. Necessary for QualityDetection.DelayScale
        yield return null;

        while (IsAlive() && enabled)
        {
            // Do not search while initial walking is running
            if (!monster.IsInitialWalking())
            {
                // Searches again when there is no target or when the aggro time from CheckAggro
                // has expired.
                if (target == null || nextTargetTime < Time.time)
                {
                    SearchVictim(1f);
                }
            }

            if (target == null)
            {
                MoveToDefaultPosition();
                monster.SeeTarget = false;
                yield return DelayIdle;
                continue;
            }

            // Blocks this loop until the casting loop ends.
            yield return StartCoroutine(CastSpells());

            if (!IsAlive())
            {
                yield break;
            }

            if (target == null || !target.IsAlive())
            {
                monster.StopLookAt();
                SetTarget(null);
                continue;
            }

            // goToTarget just gets set to true if a monster is in sight. There is
            // no need to check again here
            if (goToTarget)
            {
                GoToTarget();
                monster.SeeTarget = true;
                yield return Delay;
                continue;
            }

            // No monster found: wait for Cooldown & recast
            if (defaultSpell != null && defaultSpell.IsInRange(target, 0f, 1f) && defaultSpell.CanBeTargeted(target))
            {
                monster.StopMove();
                monster.StartLookAtTarget(target);
                monster.SeeTarget = true;
                // Waits for the later of aggro expiry and the next possible attack. Example: aggro
                // ends in 2 s and the next attack is possible in 0.5 s, so the wait is 2 s.
                float time = Mathf.Max(nextTargetTime - Time.time, SpellContainer.GetDelayTillNextAttack() - Time.time);
                yield return new WaitForSeconds(time);
                continue;
            }

            // A monster that can move drops its target and walks on. One that cannot move picks
            // the best target of the default spell from where it stands.
            if (MoveToDefaultPosition())
            {
                SetTarget(null);
            }
            else
            {
                // Search only for default spell if not already searched above
                Attackable bestMonster = null;
                Attackable bestBuilding = null;

                SearchTargetForSpell(defaultSpell, 1f, ref bestMonster, ref bestBuilding);

                SetTarget(bestMonster ?? bestBuilding);
            }
            yield return Delay;
        }
    }

    /// <summary>
    /// Setting the current target again does nothing; otherwise the old target is unpredicted
    /// before the new one is predicted.
    /// </summary>
    private void SetTarget(Attackable newTarget)
    {
        if (target == newTarget)
        {
            return;
        }
        if (target != null)
        {
            target.UnpredictTarget(attackable);
        }
        target = newTarget;
        if (target != null)
        {
            target.PredictTarget(attackable);
        }
    }

    /// <summary>
    /// Gives the last PredictTarget its matching UnpredictTarget when the monster is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (target != null)
        {
            target.UnpredictTarget(attackable);
        }
    }
}
