/*
 * Runs a blizzard at the object's position. After InitialDelay it strikes ShotAmount times. Each
 * strike strips healing and acid buffs from qualifying enemies, applies a frozen buff and a hit.
 * Afterwards it stops the listed particle systems and destroys itself over the network after
 * delayBeforeDestroy. A separate coroutine plays the attack sound SoundsCount times alongside the
 * strikes.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlizzardScript : MassAttackScript
{
    public Frozen hastePrefab;

    public SoundPool AttackSound;

    public List<ParticleSystem> particlesToStop;

    public float SoundsDelay;

    public int SoundsCount;

    public float InitialSoundsDelay;

    public float delayBeforeDestroy = 5f;

    public override void ManualStart(SpellLevelConfig config, PlayerClass player)
    {
        StartCoroutine(Action(config, player));
    }

    private System.Collections.IEnumerator Action(SpellLevelConfig config, PlayerClass player)
    {
        StartCoroutine(PlaySounds());

        yield return new WaitForSeconds(InitialDelay);

        // The center is read once, after the initial delay, so moving the object later does not
        // move the strike area.
        Vector3 center = transform.position;
        for (int i = 0; i < ShotAmount; ++i)
        {
            // The range query uses AttackRange2; FitCategory and InRange narrow the results
            // further.
            foreach (Attackable victim in The.Cells.GetAttackablesInRange(player.Enemies, center, config.AttackRange2))
            {
                if (config.FitCategory(player, victim) && InRange(config, victim, center))
                {
                    victim.buffs.RemoveBuff(BuffType.Healing);
                    victim.buffs.RemoveBuff(BuffType.Acid);
                    Frozen.TryAddBuff(hastePrefab, config.EffectPower, config.EffectDuration, victim, BuffType.Frozen, player);
                    victim.HitWithConfig(config, player);
                }
            }
            yield return new WaitForSeconds(DelayBetweenShots);
        }

        foreach (ParticleSystem system in particlesToStop)
        {
            system.Stop();
        }

        yield return new WaitForSeconds(delayBeforeDestroy);
        NetworkLogic.NetworkDestroy(gameObject);
    }

    private System.Collections.IEnumerator PlaySounds()
    {
        yield return new WaitForSeconds(InitialSoundsDelay);

        for (int i = 0; i < SoundsCount; ++i)
        {
            AttackSound.Play(gameObject);
            yield return new WaitForSeconds(SoundsDelay);
        }
    }
}
