/*
 * Reload ability for a unit that fires SteamShot. Casting sets reloading, waits a skill-based
 * delay, then refills the caster's energy to max. It links itself to the SteamShot in the same
 * container so that spell can refuse to fire while reloading. A manual reload is allowed only
 * below max energy, and an automatic one only below SteamShot's energy cost.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class ReloadSpell : Spell
{
    /// <summary>
    /// True from cast until the refill or Cancel; blocks another reload here and SteamShot casts.
    /// </summary>
    internal bool reloading;


    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);

        // A null result means the container has no SteamShot and no link is made.
        var steamShot = (SteamShot) spellContainer.Get(SpellKind.SteamShot);
        if (steamShot != null)
        {
            steamShot.reloadSpell = this;
        }
    }

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return true; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return true;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        reloading = true;
        // Started by name so Cancel can stop it with StopCoroutine using the same name.
        StartCoroutine("ReloadWithDelay");    
    }

    private IEnumerator ReloadWithDelay()
    {
        // The skill value is used directly as the wait in seconds.
        var customReloadSpeed = caster.player.sessionPlayer.GetSkillValue(SkillKind.ReloadSpeed);

        yield return new WaitForSeconds(customReloadSpeed);
        caster.SetEnergy(caster.config.MaxEnergy);
        reloading = false;
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return false;
    }


    public override void Cancel()
    {
        base.Cancel();
        
        StopCoroutine("ReloadWithDelay");
        reloading = false;
    }

    public override bool CheckCaster(bool isAutomatic = false)
    {
        if (!reloading)
        {
            if (base.CheckCaster(isAutomatic))
            {
                // The 0.0001 margin treats energy that is only a hair below max as full, so float
                // error does not allow a pointless reload.
                if (!isAutomatic)
                    return caster.Energy + 0.0001f < caster.config.MaxEnergy;
                else
                {
                    var steamShot = caster.monster.SpellContainer.Get(SpellKind.SteamShot);
                    if (steamShot != null)
                    {
                        // Energy 3 with a cost of 5 allows an automatic reload; energy 4.99998
                        // gives 5.00008, which is not below 5, so it does not.
                        var value = caster.Energy + 0.0001f < steamShot.CastCost[ResourceType.Energy];
                        return value;
                    }
                }
            }
        }

        // Also reached for an automatic check when the container has no SteamShot.
        return false;
    }
}
