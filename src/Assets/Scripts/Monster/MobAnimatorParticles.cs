/*
 * Plays a particle system as a mob animator effect, but only when the parent's attackable exists
 * and is visible in the stack. Stop halts it, and a missing particle system is logged; Stop also
 * logs each ancestor's name to help locate the object.
 */
using UnityEngine;
public class MobAnimatorParticles: MobAnimatorAbstractEffect
{
    public int emits = 0;
    public override void Play(MobAnimator parent, Attackable target)
    {
        // Unity makes a destroyed component compare equal to null, so calls after destruction do
        // nothing.
        if (this == null)
        {
            return;
        }

        var a = parent.GetAttackable();
        if (a != null && a.IsVisibleInStack())
        {
            if (particleSystem != null)
            {
                if (emits != 0)
                {
                    particleSystem.Emit(emits);
                }
                else
                {
                    particleSystem.Play();
                }
            }
            else
            {
                Debug.LogError("MobAnimatorParticles dobavlen na objekt na kotorom net particleSystem");
            }
        }
    }

    public override void Stop(MobAnimator parent, Attackable target)
    {
        if (this == null)
            return;
        if (particleSystem != null)
            particleSystem.Stop();
        else
        {
            Debug.LogError("Pochemu-to particle system = null in "+name);
            var ii = transform.parent;
            while (ii != null)
            {
                Debug.LogError("in "+ii.name);
                ii = ii.parent;
            }
        }
    }
}
