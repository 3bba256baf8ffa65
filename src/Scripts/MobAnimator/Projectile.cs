/*
 * Flies an object toward a target, following it while it moves, then plays a hit sound and either
 * destroys itself or sticks to the target for KeepTime. ManualStart sets all state and must run
 * before Update. Each frame, Update steers the velocity toward the target. It calls Arrive once
 * the projectile is close enough or after MaxFlightTime, and from then on the arrived flag stops
 * all movement.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public float KeepTime = 3f;
    public float HitDistance = 0.2f;
    public float MaxFlightTime = 5f;

    private GameObject hitTarget;
    private Vector3 targetPosition;
    private float speed;
    private Attackable target;
    private AudioClip hitSound;
    private bool keepProjectile;
    private Spell spell;
    private Vector3 velocity;
    private float startTime;
    private bool arrived;

    public void ManualStart(Vector3 from, GameObject hitTarget, float speed, Attackable target, AudioClip hitSound, bool keepProjectile, Spell spell, Vector3 initialVelocity)
    {
        transform.position = from;
        this.hitTarget = hitTarget;
        this.speed = Mathf.Max(0.01f, speed);
        this.target = target;
        this.hitSound = hitSound;
        this.keepProjectile = keepProjectile;
        this.spell = spell;
        velocity = initialVelocity;
        startTime = Time.time;
        arrived = false;
        targetPosition = GetTargetPosition();
        LookAlong(targetPosition - from);
    }

    void Update()
    {
        if (arrived)
        {
            return;
        }
        if (hitTarget != null)
        {
            targetPosition = GetTargetPosition();
        }
        Vector3 toTarget = targetPosition - transform.position;
        float step = speed * Time.deltaTime;
        // The hit radius grows to this frame's step, so a fast projectile lands instead of
        // overshooting. For example, speed 20 at 0.02 s per frame gives a step of 0.4, which beats
        // HitDistance 0.2.
        if (toTarget.magnitude <= Mathf.Max(HitDistance, step) || Time.time - startTime > MaxFlightTime)
        {
            transform.position = targetPosition;
            Arrive();
            return;
        }
        // Bends the velocity toward the target by about 5 × deltaTime of the way per frame, so an
        // initial sideways velocity turns into a curve.
        velocity = Vector3.Lerp(velocity, toTarget.normalized * speed, Mathf.Clamp01(Time.deltaTime * 5f));
        // If blending leaves the velocity below half the speed (a squared value below a quarter),
        // it snaps straight at the target so the projectile never crawls.
        if (velocity.sqrMagnitude < speed * speed * 0.25f)
        {
            velocity = toTarget.normalized * speed;
        }
        transform.position += velocity * Time.deltaTime;
        LookAlong(velocity);
    }

    private Vector3 GetTargetPosition()
    {
        if (hitTarget == null)
        {
            return targetPosition;
        }
        Vector3 offset = target != null ? target.damageZoneOffset : Vector3.zero;
        return hitTarget.transform.position + offset;
    }

    private void LookAlong(Vector3 direction)
    {
        if (direction.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }

    private void Arrive()
    {
        arrived = true;
        // The spell's attack sound is used only when no hit sound was given. Otherwise a temporary
        // AudioSource plays the clip and is destroyed after the clip's length.
        if (hitSound == null && spell != null && spell.prefabConfig != null && spell.prefabConfig.attackSound != null)
        {
            spell.prefabConfig.attackSound.Play(transform.position);
        }
        else if (hitSound != null)
        {
            var go = new GameObject("Projectile hit sound");
            go.transform.position = transform.position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = hitSound;
            source.Play();
            Destroy(go, hitSound.length);
        }
        if (keepProjectile && hitTarget != null)
        {
            transform.parent = hitTarget.transform;
            Destroy(gameObject, KeepTime);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
