/*
 * Aimed grenade throw. For a point touched on the graph, AimAtWorld finds the weakest throw up to
 * MaxPower that reaches it; AimAt instead derives the power from the distance to a victim and
 * leads that victim's movement. Both store the velocity in throwDirection and the aim in
 * targetPoint. Update keeps re-aiming at the last touched position, carries the aim marker along
 * with the caster and lays out 20 fading trajectory dots. GrenadeSpellAction clears the aim, turns
 * the caster to face the throw and runs the base throw, whose flight time comes from GetTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class GrenadeSpell : AbstractGrenadeSpell
{
    public Transform AimPointPrefab;
    public Transform TraectoryPointPrefab;

    private Transform aimPoint;
    internal Vector3 throwDirection;
    private Transform[] traectoryPoints;
    private Vector3 lastDeltaPoint;
    private Vector3 targetPoint;
    private Vector3 aimPointOffset;
    private GraphPosition? lastAimPoint;

    protected virtual float MaxPower { get { return 9f; } }


    public override bool RequiresCaster { get { return true; } }

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);
        if (TraectoryPointPrefab != null)
        {
            // Twenty dots are created once and afterward only shown or hidden.
            traectoryPoints = new Transform[20];
            for (int i = traectoryPoints.Length - 1; i >= 0; i--)
            {
                traectoryPoints[i] = Instantiate(TraectoryPointPrefab) as Transform;
                traectoryPoints[i].gameObject.SetActive(false);
            }
        }
        // The default aim offset is AttackRange ahead in the player's default direction; for
        // example, AttackRange 6 facing left gives (-6, 0).
        lastDeltaPoint = new Vector3(config.AttackRange * (player.DefaultDirection == GraphDirection.Right ? 1 : -1), 0);
    }

    private bool UseTouch()
    {
        // Any required phase other than Began means the spell aims by graph touch.
        return config.RequiredTouchPhase != TouchPhase.Began;
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return UseTouch() ? TouchInputKind.Graph : TouchInputKind.None; }
    }

    protected override void StartThrowing()
    {
        if (grenadeTransform != null)
        {
            grenadeTransform.transform.parent = rightHand;
            grenadeTransform.transform.localPosition = Vector3.zero;
        }
    }

    protected override IEnumerator WaitBeforeCooldown()
    {
        yield return StartCoroutine(WaitForAnimationFloat("ShotEvent", 0.1f));
    }

    protected override IEnumerator WaitAfterCooldown()
    {
        yield break;
    }

    protected override Vector3 GetVelocity()
    {
        return throwDirection;
    }

    // should solve Y equation
    protected override float GetTime(Vector3 velocity, Vector3 targetPosition)
    {
        // Gravity's y is negative, so this gives the rise time: vy 4.905 with g -9.81 gives 0.5 s
        // and an apex 1.226 above the launch point.
        float timeToTop = -velocity.y / Physics.gravity.y;
        float extraHeight = -Physics.gravity.y / 2 * timeToTop * timeToTop;
        float extraHeightOfTarget = caster.Position.y - targetPosition.y;
        // The fall height adds the apex rise, the launch point's height over the caster, the
        // traveler's y offset and how far the target sits below the caster.
        float timeToDrop = Utils.GetDropTime(extraHeight + LaunchPoint.y - caster.transform.position.y + caster.graphTraveler.offset.y + extraHeightOfTarget);
        return timeToTop + timeToDrop;
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        yield return StartCoroutine(GrenadeSpellAction(target));
    }

    protected IEnumerator GrenadeSpellAction(Attackable target)
    {
        ClearAim();
        // Turns the caster when the throw's x direction opposes the way it faces.
        if (UseTouch() && GetVelocity().x * caster.graphTraveler.graphPosition.GetRealDirection().x < 0)
        {
            caster.monster.Turn(Graph.GetInversed(caster.graphTraveler.graphPosition.GetDirection()));
        }
        yield return StartCoroutine(AbstractGrenadeSpellAction(target));
    }

    protected override void OnLaunch()
    {
        base.OnLaunch();
        if (grenadeTransform != null)
        {
            // Puts the grenade model back in the weapon slot, after StartThrowing held it in the
            // hand.
            grenadeTransform.transform.parent = weaponSlot;
            grenadeTransform.transform.localPosition = Vector3.zero;
            grenadeTransform.transform.localRotation = Quaternion.identity;
        }
    }

    public override void Activated()
    {
        lastDeltaPoint = new Vector3(config.AttackRange * (player.DefaultDirection == GraphDirection.Right ? 1 : -1), 0);
        // Places a default aim only when none exists, so an existing marker survives
        // re-activation.
        if (aimPoint == null)
            AimAtWorld(caster.Position + lastDeltaPoint);
        base.Activated();
    }

    public override bool ProcessGraphTouchInput(GraphPosition position)
    {
        // Stored so that Update can re-aim every frame.
        lastAimPoint = position;
        return AimAtWorld(lastAimPoint.Value.GetGraphPosition());
    }

    private bool AimAtWorld(Vector3 point)
    {
        // Bisects the power between 0 and MaxPower to find the weakest throw that still reaches
        // the point, assuming reach grows with power; 17 halvings bring the gap under 0.0001. If
        // even MaxPower fails, the final check returns null and nothing changes.
        float min = 0;
        float max = MaxPower;
        while (max - min > 0.0001f)
        {
            float power = (min + max) / 2;
            Vector3? bestThrowDirection = AimAtRaw(point, power, false);
            if (bestThrowDirection != null)
                max = power;
            else
                min = power;
        }
        Vector3? finalThrowDirection = AimAtRaw(point, max, false);
        if (finalThrowDirection != null)
        {
            targetPoint = point;
            lastDeltaPoint = point - caster.Position;
            throwDirection = finalThrowDirection.Value;
            // The marker is created on the first successful aim, and the dots are shown at the
            // same time.
            if (aimPoint == null)
            {
                aimPoint = Instantiate(AimPointPrefab, point, Quaternion.identity) as Transform;
                if (traectoryPoints != null)
                {
                    for (int i = 0; i < traectoryPoints.Length; i++)
                    {
                        traectoryPoints[i].gameObject.SetActive(true);
                    }
                }
            }
            aimPoint.transform.position = point;
            // The offset is kept so Update can carry the marker along as the caster moves.
            aimPointOffset = aimPoint.transform.position - caster.Position;
            return true;
        }
        return false;
    }

    void Update()
    {
        if (lastAimPoint != null)
        {
            AimAtWorld(lastAimPoint.Value.GetGraphPosition());
        }
        if (aimPoint != null && Attackable.IsAlive(caster))
        {
            aimPoint.transform.position = caster.Position + aimPointOffset;
            if (traectoryPoints != null)
            {
                for (int i = 0; i < traectoryPoints.Length; i++)
                {
                    var render = traectoryPoints[i].GetComponentInChildren<Renderer>();
                    var color = render.renderer.material.color;
                    // Alpha fades from 1 on the first dot to 1/20 on the last.
                    color.a = (float) (traectoryPoints.Length - i)/traectoryPoints.Length;
                    // Dot i sits 3·i physics steps into the flight, so the dots span 57 steps.
                    traectoryPoints[i].transform.position = GetTrajectoryPoint(LaunchPoint, GetVelocity(), i * 3);
                    render.material.color = color;
                }
            }
        }
    }

    /// <summary>
    /// Closed form of stepping velocity before position by fixedDeltaTime: after n steps the
    /// position is start + n·dt·v + n(n+1)/2·dt²·g. For example, n = 1 gives start + dt·v + dt²·g.
    /// </summary>
    private Vector3 GetTrajectoryPoint(Vector3 startingPosition, Vector3 initialVelocity, float timestep)
    {
        float timeInterval = Time.fixedDeltaTime;
        Vector3 stepVelocity = timeInterval*initialVelocity;
        Vector3 stepGravity = timeInterval*timeInterval*Physics.gravity;
        Vector3 res = startingPosition + timestep * stepVelocity + (timestep * timestep + timestep) * stepGravity/2;
        return res;
    }

    public override void Cancel()
    {
        ClearAim();
        base.Cancel();
    }
    private void ClearAim()
    {
        // Clearing this stops Update from re-aiming.
        lastAimPoint = null;
        if (this.aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
            if (traectoryPoints != null)
            {
                for (int i = 0; i < traectoryPoints.Length; i++)
                {
                    traectoryPoints[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public override void ToggleCast()
    {
        AllowAction(null);
    }
    /// <returns>throwDirection</returns>
    public Vector3? AimAtRaw(Vector3 position, float power, bool shelter)
    {
        // Utils.AimAt returns a launch angle, or NaN when the point is out of reach at this power,
        // which becomes null here.
        float throwAngle = Utils.AimAt(LaunchPoint, position, Physics.gravity.y, power, shelter);
        if (!float.IsNaN(throwAngle))
        {
            // The horizontal unit direction is scaled by cos and the vertical part by sin, so the
            // result has length power; 45° at power 9 toward +x gives about (6.36, 6.36, 0).
            Vector3 horDir = new Vector3(position.x - LaunchPoint.x, 0, position.z - LaunchPoint.z).normalized * Mathf.Cos(throwAngle);
            return new Vector3(horDir.x, Mathf.Sin(throwAngle), horDir.z) * power;
        }
        return null;
    }

    public bool AimAt(Attackable victim, bool forcePrediction)
    {
        float separationX = Mathf.Abs(LaunchPoint.x - victim.Position.x);
        // Power grows with horizontal distance and is clamped to 2..MaxPower: with AttackRange 10,
        // a 3-unit gap gives 3/10·18 = 5.4, and gaps of 5 or more hit the cap of 9.
        float power = Mathf.Clamp(separationX / config.AttackRange * MaxPower * 2, 2, MaxPower);
        // calculating best speed vector
        Vector3? predictiveVelocity = AimAtRaw(victim.Position, power, false);
        if (predictiveVelocity == null)
            return false;
        float flyTime = GetTime(predictiveVelocity.Value, victim.Position);
        // Leads a moving victim by shifting the aim point by its velocity times the flight time.
        Vector3 victimVelocityOnFly = flyTime * victim.graphTraveler.GetVelocity();
        Vector3? finalVelocity = AimAtRaw(victim.Position + victimVelocityOnFly, power, false);
        if (finalVelocity != null)
        {
            throwDirection = finalVelocity.Value;
            // targetPoint keeps the victim's current position, not the led one, and GetTime later
            // measures the flight from it.
            targetPoint = victim.Position;
            return true;
        }
        // When the led point is out of reach, forcePrediction refuses the throw; otherwise the
        // spell falls back to the unled velocity.
        if (forcePrediction)
        {
            Debug.Log("!finalVelocity.HasValue");
            return false;
        }
        throwDirection = predictiveVelocity.Value;
        targetPoint = victim.Position;
        return true;
    }

    protected override Vector3 TargetPoint
    {
        get { return targetPoint; }
    }
}
