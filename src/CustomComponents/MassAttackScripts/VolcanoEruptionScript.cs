/*
 * Runs a timed area attack: after InitialDelay, ShotAmount pulses fire DelayBetweenShots apart.
 * Each pulse emits one particle, schedules AttackSound SoundDelay seconds later, and hits the
 * enemies that pass FitCategory and InRange. The object is destroyed over the network
 * delayBeforeDestroy seconds after the last pulse.
 */
using UnityEngine;
using System.Collections;

public class VolcanoEruptionScript : MassAttackScript
{
    public DamageOverTimeNonStack effectPrefab;
    public SoundPool AttackSound;
	public ParticleSystem particlesToStop;

    public float delayBeforeDestroy = 5;
    public float SoundDelay = 1.5f;

    public override void ManualStart(SpellLevelConfig config, PlayerClass player)
    {
        this.StartCoroutine(Action(config, player));
    }

    IEnumerator Action(SpellLevelConfig config, PlayerClass player)
    {
        yield return new WaitForSeconds(InitialDelay);

		// Captured once, so every pulse's InRange test uses the starting position even if the
		// object moves.
		Vector3 center = transform.position;

        for (int i = 0; i < ShotAmount; i++)
        {
			particlesToStop.Emit(1);

            StartCoroutine(PlaySoundIn());

            var victoms = The.Cells.GetAttackablesInRange(player.Enemies, transform.position, config.AttackRange2);
            foreach (var victim in victoms)
            {
                if (config.FitCategory(player, victim) && InRange(config, victim, center))
                {
                    // A duration of 0.0001 or less skips the Burning effect, but the direct hit
                    // still lands.
                    if (config.EffectDuration > 0.0001f)
                        DamageOverTimeNonStack.TryAdd(effectPrefab, config.EffectPower, 0, config.EffectDuration, victim, BuffType.Burning, player);
                    victim.HitWithConfig(config, player);
                }
            }

            yield return new WaitForSeconds(DelayBetweenShots);
        }

        yield return new WaitForSeconds(delayBeforeDestroy);

        NetworkLogic.NetworkDestroy(gameObject);     
    }

    IEnumerator PlaySoundIn()
    {
        yield return new WaitForSeconds(SoundDelay);
        AttackSound.Play(gameObject);
    }
}
