/*
 * A damage effect that bursts every child particle system and briefly shows a "PoisonSmoke" child.
 * Make turns the smoke on and starts a timer of smokeTime seconds; Update hides the smoke once
 * that timer has ended.
 */
using UnityEngine;

public class Blood : DamageEffectPrefab
{
    private ParticleSystem[] emitters;
    private Transform smoke;
    private Timer timer;
    public float smokeTime = 0.2f;

    void Awake()
    {
        emitters = GetComponentsInChildren<ParticleSystem>();
        smoke = transform.FindChild("PoisonSmoke");
        if (smoke != null) smoke.gameObject.SetActive(false);
    }

    public override void Make(Transform target, float hp)
    {
        if (smoke != null)
        {
            smoke.gameObject.SetActive(true);
            timer = new Timer(smokeTime);
        }

        foreach (ParticleSystem e in emitters)
            if (e != null)
                e.Emit(Mathf.Clamp((int)(hp / 20), 1, 5));
    }

    void Update()
    {
        if (smoke != null && timer != null && timer.IsEnded())
            smoke.gameObject.SetActive(false);
    }
}
