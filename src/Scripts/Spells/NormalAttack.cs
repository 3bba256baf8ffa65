/*
 * Basic targeted attack that needs a caster; on each hit it emits one particle from every particle
 * system in its shot list before running the shared AttackSpell effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class NormalAttack : AttackSpell
{
    public string particleEffectTag;

    /// <summary>
    /// Null until ManualStart creates it, after base setup.
    /// </summary>
    protected List<ParticleSystem> particleSystemsShot;

    public override bool WantsTarget
    {
        get { return true; }
    }

    public override bool RequiresCaster
    {
        get { return true; }
    }

    protected internal override void Effect(Vector3 effectPosition, Vector3 victimPosition, Attackable theTarget)
    {
        // The null check lets Effect run even when the list was never created.
        if(particleSystemsShot != null)
        {
            foreach (var particleSystem in particleSystemsShot)
            {
                particleSystem.Emit(1);
            }
        }

        base.Effect(effectPosition, victimPosition, theTarget);

    }

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);

        if (particleEffectTag != string.Empty)
        {
            particleSystemsShot = new List<ParticleSystem>();
        }
    }
}
