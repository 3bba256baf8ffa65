/*
 * Hero default shot with a combo ramp and a temporary flamethrower mode. Shots fired closer
 * together than timeBetweenShots raise the shot number up to maxShotLevel, and damage grows with
 * it; Update resets the number to 0 after a pause and reports the stage to the listener.
 * ActivateFlamethrower swaps the spell kind and cost and sends firing to an ActivateFlamethrower
 * object until its Timer ends, when Update restores SteamShot. Casting is refused while the linked
 * ReloadSpell reloads, and the unit is slowed during the cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SteamShot : HeroDefaultSpell
{
    public float timeBetweenShots;
    public float damageKoef;
    public int maxShotLevel;

    /// <summary>
    /// Count of consecutive shots in the current combo; 0 after a pause, capped through
    /// GetCurrentShotNumber.
    /// </summary>
    private int lastShotNumber;
    private float lastShot;

    private SpellKind currentSpellKind;

    /// <summary>
    /// Cost used while currentSpellKind is not SteamShot, set by ActivateFlamethrower.
    /// </summary>
    private GameResources shotCostResources;

    private Timer flamethrowerTimer;
    private ActivateFlamethrower activateFlamethrower;

    internal ReloadSpell reloadSpell;

    public override bool RequiresCaster
    {
        get { return true; }
    }

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);

        // ReloadSpell.ManualStart sets this same link, so it is made whichever of the two starts
        // last, as long as the other is already in the container.
        reloadSpell = (ReloadSpell)spellContainer.Get(SpellKind.SteamReload);

        currentSpellKind = prefabConfig.SpellKind;
    }
    

    protected internal override void Effect(Vector3 effectPosition, Vector3 victimPosition, Attackable theTarget)
    {
        // Normal mode runs the base attack. Once the timer has ended but Update has not yet
        // cleared it, Effect does nothing.
        if(flamethrowerTimer == null)
        {
            base.Effect(effectPosition, victimPosition, theTarget);

            lastShot = Time.time;
            // Recorded after base.Effect, so this shot's damage was computed from the same number
            // that is stored here.
            lastShotNumber = GetCurrentShotNumber();

            if (listener != null)
            {
                listener.SetSpellStage(lastShotNumber);
            }
        }
        else if(!flamethrowerTimer.IsEnded())
        {
            activateFlamethrower.Fire();
        }
    }

    protected override float GetBaseAttackDamage()
    {
        // With damageKoef 0.25, shot 1 deals base damage and shot 3 deals 1 + 2 × 0.25 = 1.5 times
        // base.
        return base.GetBaseAttackDamage() * (1+(GetCurrentShotNumber() - 1) * damageKoef);
    }

    /// <summary>
    /// Simulates a combo without firing: it adds per-shot damage while advancing lastShotNumber,
    /// then restores it. With base 40 and koef 0.25 against 100 HP: 40, 90, 150, so 3 shots. The
    /// &lt;= means damage that exactly equals HP needs one more shot, and 0 HP still counts 1.
    /// </summary>
    public override int GetNeededShotCountToKill(Attackable victim)
    {
        var saveNumber = lastShotNumber;
        int result = 0;
        float sumDamage = 0f;
        while(sumDamage <= victim.HP)
        {
            sumDamage += GetDamage(victim);
            lastShotNumber = GetCurrentShotNumber();
            result++;
        }
        lastShotNumber = saveNumber;

        return result;
    }

    void Update()
    {
        // Fires every frame once no shot has come for timeBetweenShots, keeping the stage at 0
        // until the next shot.
        if(lastShot + timeBetweenShots < Time.time)
        {
            lastShotNumber = 0;
            if(listener != null)
            {
                listener.SetSpellStage(lastShotNumber);
            }
        }

        // End of flamethrower mode: clear the timer, stop the shooting animation, go back to the
        // SteamShot kind and tell the listener.
        if (flamethrowerTimer != null && flamethrowerTimer.IsEnded())
        {
            flamethrowerTimer = null;
            if (animator != null)
            {
				animator.Shooting(animatorSpellKind, false);
            }

            currentSpellKind = SpellKind.SteamShot;
            if(listener != null)
            {
                listener.UpgradeSpellKind(currentSpellKind);
            }
        }
    }
    
    private int GetCurrentShotNumber()
    {
        // With maxShotLevel 3, lastShotNumber 0, 1, 2 and 3 give 1, 2, 3 and 3.
        return Mathf.Min(lastShotNumber + 1, maxShotLevel);
    }

    public override bool OnManualDequeue()
    {
        return false;
    }

    public override GameResources CastCost
    {
        get
        {
            if (currentSpellKind == SpellKind.SteamShot)
            {
                return base.CastCost;
            }
            else
                return shotCostResources;
        }
    }

    IEnumerator StopShootingCoroutine()
    {
        yield return new WaitForSeconds(0.2f);

        if (animator != null)
        {
			animator.Shooting(animatorSpellKind, false);
        }
    }

    /// <summary>
    /// Only re-enables the next spell in the container; the shooting animation is stopped by
    /// StopShootingCoroutine.
    /// </summary>
    protected override void StopShooting()
    {
		spellContainer.AllowNextSpell = true;
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        if (spellState != SpellState.Casting || caster == null)
        {
            StopShooting();
            yield break;
        }

        animator.Casting(animatorSpellKind, false);

        if (!caster.IsAlive())
        {
            Cancel();
            yield break;
        }

		animator.Shooting(animatorSpellKind);

        // Restarting the coroutine stops the shooting animation 0.2 s after the latest shot, so
        // rapid shots keep it playing.
        StopCoroutine("StopShootingCoroutine");
        StartCoroutine("StopShootingCoroutine");
        // The passed target is replaced by the AI's current target.
        target = caster.monster.currentTarget;
        if (target != null && CanBeTargeted(target)) // the AI's target may be a friend its healing looks at
        {
            Effect(caster.transform.position, target.transform.position, target);
        }
        else
        {
            // Without a valid enemy the shot still fires, at the caster's own position with a null
            // target.
            Effect(caster.transform.position, caster.transform.position, null);
        }

        if (!CheckCaster())
            yield break;

        // Slows the unit to 0.8 for the cooldown plus cast time; the modifier is removed after the
        // cooldown only if the caster check still passes.
        var m = monster.graphTraveler.AddSpeedModifier(0.8f, config.CooldownDelay + config.CastTime);

        yield return StartCoroutine(DoCooldown());

        if (!CheckCaster())
            yield break;

        monster.graphTraveler.Speed.RemoveModifier(m);
    }

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        var list = new List<KeyValuePair<string, string>>();
        toList("AttackDamage", currentConfig.AttackDamage, list);
        return list;
    }

    /// <summary>
    /// The animator follows the current mode, so flamethrower animations replace SteamShot ones
    /// while it lasts.
    /// </summary>
    public override SpellKind animatorSpellKind
    {
        get
        {
            return currentSpellKind;
        }
    }

    public void ActivateFlamethrower(float duration, GameResources newCost, ActivateFlamethrower newActivateFlamethrower)
    {
        flamethrowerTimer = new Timer(duration);
        Debug.Log("currentSpellKind: " + currentSpellKind +">" + SpellKind.ActivateFlamethrower);
        currentSpellKind = SpellKind.FlameThrower;

        shotCostResources = newCost;
        activateFlamethrower = newActivateFlamethrower;
        if (listener != null)
        {
            // The listener is told ActivateFlamethrower, while currentSpellKind itself becomes
            // FlameThrower.
            listener.UpgradeSpellKind(SpellKind.ActivateFlamethrower);
        }
    }


    public override bool CheckCaster(bool isAutomatic = false)
    {
        if (base.CheckCaster(isAutomatic))
        {
            // A reload in progress blocks every shot, manual or automatic.
            if (reloadSpell != null && reloadSpell.reloading)
                return false;

            return true;

        }
        return false;
    }
}
