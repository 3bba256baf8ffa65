/*
 * Spawns an EnergyWall monster for the caster's player and removes it after the effect duration.
 * Its start position comes first from a touched graph position. Failing that, it comes from a
 * point shifted AttackRange2 from the target along the target player's default direction, and
 * failing that, from the caster. The position is cleared after every cast. Automatic targeting
 * prefers spots where the wall's reach covers many enemies and few friends.
 */
using UnityEngine;

public class EnergyWall : AttackSpell
{
    public Transform AimPointPrefab;
    public float DelayBeforeDestroy;

    private Transform aimPoint;

    private GraphPosition? startPosition;

    /// <summary>
    /// Speed of the wall unit at this spell's level, read once in ManualStart. GetVictimEstimation
    /// multiplies it by Duration to get the wall's reach.
    /// </summary>
    private float monsterSpeed;

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);
        monsterSpeed = MonstersSetup.GetMonsterLevelConfig(MonsterKind.EnergyWall, config.Level).UnitLevelConfig.Speed;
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

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        Monster wall = The.gameLogic.AddMonster(player, MonsterKind.EnergyWall, null, false, config.Level);

        // A touched position takes priority, since the target and caster fallbacks only fill
        // startPosition while it is still null.
        if (theTarget != null && startPosition == null)
        {
            startPosition = theTarget.graphTraveler.graph.GetShiftedPosition(theTarget.graphTraveler.graphPosition, theTarget.player.DefaultDirection, config.AttackRange2);
        }

        if (startPosition == null && caster != null)
        {
            startPosition = caster.graphTraveler.graphPosition;
        }

        // Reached only when no touch, target or caster supplied a position.
        if (startPosition == null)
        {
            throw new System.Exception("No target position");
        }

        wall.graphTraveler.SetGraphPosition(startPosition.Value);
        startPosition = null;

        if (aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
        }

        wall.RemoveMonsterIn(config.EffectDuration, DelayBeforeDestroy);
    }

    private float GetVictimEstimation(Attackable a)
    {
        float range = config.Duration * monsterSpeed;
        float enemies = 0;
        float friends = 0;
        // The range is counted only on the side matching the player's DefaultDirection: for Left,
        // xLeft = range and xRight = 0.
        float xLeft = player.DefaultDirection == GraphDirection.Left ? range : 0;
        float xRight = player.DefaultDirection == GraphDirection.Right ? range : 0;

        foreach (Attackable b in The.Cells.GetAttackablesInRangeAllPlayers(a.Position, xLeft, xRight))
        {
            if (b.player.IsFriend(player))
            {
                friends++;
            }
            else if (b.player.IsEnemy(player))
            {
                enemies++;
            }
        }

        // The 1 added to friends prevents division by zero and makes any friend lower the score.
        // Four enemies and one friend score 4/2 = 2, while three enemies and no friends score 3.
        return enemies / (1 + friends);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return (GetVictimEstimation(a) > GetVictimEstimation(b));
    }

    /// <summary>
    /// Stores the touch for the next Effect and shows the aim marker or moves it to the new spot.
    /// </summary>
    public override bool ProcessGraphTouchInput(GraphPosition position)
    {
        startPosition = position; 
          
        Vector3 aimPosition = position.GetGraphPosition();
        if (aimPoint == null)
        {
            aimPoint = Instantiate(AimPointPrefab, aimPosition, Quaternion.identity) as Transform;
        }
        else
        {
            aimPoint.transform.position = aimPosition;
        }
        
        return true;
    }
}
