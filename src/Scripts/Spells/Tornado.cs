/*
 * Places a Tornado unit on the graph that is removed after config.Duration. Aim from a graph
 * touch, or from the best victim when activated, is kept in startPosition. Effect spawns the
 * tornado there, otherwise at a point shifted AttackRange2 from the target along its owner's
 * default direction, otherwise at the caster, and throws if it has none of these. Automatic
 * targeting ranks candidates by how many enemies, weighed against own units, lie along the path
 * the tornado can cover in its lifetime.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Tornado : AttackSpell
{
    public Transform AimPointPrefab;
    public float DelayBeforeDestroy;

    private Transform aimPoint;

    /// <summary>
    /// Pending spawn position from SetAim; null when there is no explicit aim.
    /// </summary>
    private GraphPosition? startPosition;

    /// <summary>
    /// Speed of a tornado at this spell's level, read once in ManualStart; combined with Duration
    /// it gives the travel distance in GetVictimEstimation.
    /// </summary>
    private float monsterSpeed;


    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);

        monsterSpeed = MonstersSetup.GetMonsterLevelConfig(MonsterKind.Tornado, config.Level).UnitLevelConfig.Speed;
    }

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.GraphPosition; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return player.IsEnemy(victim.player) && FitCategory(victim);
    }

    public override void Activated()
    {
        var best = GetBestVictim();
        if (best != null)
        {
            SetAim(best.graphTraveler.graphPosition);
        }
    }

    /// <summary>
    /// Casts right away at the best victim instead of only aiming; with no victim nothing happens.
    /// </summary>
    public override void ToggleCast()
    {
        var best = GetBestVictim();
        if (best != null)
        {
            AllowAction(best);
        }
    }

    /// <summary>
    /// Nearest enemy within AttackRange of the caster that passes CanBeTargeted and
    /// IsInRangeAndVision; the strict &lt; keeps the first one found on ties.
    /// </summary>
    protected override Attackable GetBestVictim()
    {
        var minDistance = float.PositiveInfinity;
        Attackable result = null;

        foreach (var victim in The.Cells.GetEnemiesInRange(caster, config.AttackRange))
        {
            if (CanBeTargeted(victim))
            {
                if(!IsInRangeAndVision(victim, 1f))
                    continue;

                float distance = Vector3.Distance(caster.Position, victim.Position);
                if (distance < minDistance)
                {
                    result = victim;
                    minDistance = distance;
                }
            }
        }

        return result;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        var monster = The.gameLogic.AddMonster(player, MonsterKind.Tornado, null, false, config.Level, false);
        monster.graphTraveler.graph = The.AllGraph;
        // An explicit aim wins, since the target-based position is used only while startPosition
        // is still null.
        if(theTarget != null && startPosition == null)
        {
            startPosition = monster.graphTraveler.graph.GetShiftedPosition(
                theTarget.graphTraveler.graphPosition,
                theTarget.player.DefaultDirection,
                config.AttackRange2
                );
        }
        if (startPosition == null && caster != null)
        {
            startPosition = caster.graphTraveler.graphPosition;
        }
        if(startPosition == null)
        {
            throw new Exception("No target for Tortnado");
        }
        monster.graphTraveler.SetGraphPosition(startPosition.Value);
        // Cleared so a later cast does not reuse this aim.
        startPosition = null;
        
        if(aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
        }
        
        // Schedules removal after Duration, with DelayBeforeDestroy passed as the extra delay.
        monster.RemoveMonsterIn(config.Duration, DelayBeforeDestroy);
    }

    float GetVictimEstimation(Attackable a)
    {
        // Duration 4 and speed 2.5 give a 10-unit span, counted only on the side of the player's
        // default direction.
        var distance = config.Duration * monsterSpeed;
        float enemyCount = 0;
        float myCount = 0;
        var leftDistance = player.DefaultDirection == GraphDirection.Left ? distance : 0;
        var rightDistance = player.DefaultDirection == GraphDirection.Right ? distance : 0;
        foreach (var victim in The.Cells.GetAttackablesInRangeAllPlayers(a.Position, leftDistance, rightDistance))
        {
            if (victim.player.IsFriend(player))
                myCount++;
            else if (victim.player.IsEnemy(player))
                enemyCount++;
        }

        // Three enemies and one own unit give 3 / 2 = 1.5; the +1 avoids division by zero when no
        // own units are present.
        return enemyCount / (1 + myCount);
    }


    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return GetVictimEstimation(a) > GetVictimEstimation(b);
    }

    public override bool ProcessGraphTouchInput(GraphPosition position)
    {
        SetAim(position);
        return true;
    }

    void SetAim(GraphPosition position)
    {
        startPosition = position;
        var pos = position.GetGraphPosition();
        if (player == The.Players.Local)
        {
            if (aimPoint == null)
            {
                aimPoint = Instantiate(AimPointPrefab, pos, Quaternion.identity) as Transform;
            }
            else
            {
                aimPoint.transform.position = pos;
            }
        }
    }

    public override List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        // Victims are estimated from the walk a Tornado unit makes from the target's position, hit
        // by TornadoAttack.
        return CalculateWalkDistanceVictims(theTarget.Position, MonsterKind.Tornado, SpellKind.TornadoAttack, 1.2f, false);
    }

    public override void Cancel()
    {
        if (aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
        }
        base.Cancel();
    }
}
