/*
 * Shows a networked signal effect at the target for the spell's effect duration, then stops its
 * particles. It then drops a grenade from 15 units above the target and removes the signal once
 * the computed fall time has passed.
 */
using System.Collections;
using UnityEngine;

class CallTheBombScript : MonoBehaviour
{
    private const float DropHeight = 15f;
    private const float InitialVelocity = 0f;

    public Transform SignalEffectPrefab;
    public Transform grenadePrefab;

    public void ManualStart(Vector3 target, SpellLevelConfig config, PlayerClass caster)
    {
        StartCoroutine(Action(target, config, caster));
    }

    private IEnumerator Action(Vector3 target, SpellLevelConfig config, PlayerClass caster)
    {
        Transform signal = NetworkLogic.NetworkInstantiate(SignalEffectPrefab, target, Quaternion.identity);
        yield return new WaitForSeconds(config.EffectDuration);

        foreach (ParticleSystem ps in signal.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
        }

        Transform grenade = NetworkLogic.NetworkInstantiate(grenadePrefab, target + Vector3.up * DropHeight, Quaternion.identity);
        // The same fall time is passed to the grenade and used as the wait below, so the signal
        // disappears as the grenade reaches the target.
        float dropTime = Utils.GetDropTime(DropHeight);
        grenade.GetComponent<AbstractGrenadeScript>().ManualStart(Vector3.down * InitialVelocity, dropTime, config, caster, null);

        yield return new WaitForSeconds(dropTime);

        NetworkLogic.NetworkDestroy(signal.gameObject);
    }
}
