/*
 * Flies a thrown grenade along a gravity arc for a fixed time, then applies the subclass's Effect,
 * spawns the explosion over the network and destroys itself. In a network game, ManualStart also
 * tells the other peers to run Fly with the same velocity and duration, so their copies move the
 * same way, while only this instance applies the effect.
 */
using System.Collections;
using UnityEngine;

public abstract class AbstractGrenadeScript : MonoBehaviour
{
    public Transform Explosion;

    protected abstract void Effect(SpellLevelConfig config, PlayerClass casterPlayer);

    public void ManualStart(Vector3 velocity, float duration, SpellLevelConfig config, PlayerClass caster, Spell spell)
    {
        if (NetworkLogic.IsNetworkGame())
            networkView.RPC("Fly", RPCMode.Others, velocity, duration);
        StartCoroutine(GrenadeProcess(velocity, duration, config, caster, spell));
    }

    [RPC]
    private IEnumerator Fly(Vector3 velocity, float duration)
    {
        Timer t = new Timer(duration);
        while (!t.IsEnded())
        {
            // Per-frame Euler step in which velocity is updated before position.
            velocity += Physics.gravity*Time.deltaTime;
            transform.position += velocity*Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator GrenadeProcess(Vector3 velocity, float duration, SpellLevelConfig config, PlayerClass caster, Spell spell)
    {
        yield return StartCoroutine(Fly(velocity, duration));
        if (spell != null)
            spell.UnpredictAllTargets();
        Effect(config, caster);
        NetworkLogic.NetworkInstantiate(Explosion, transform.position, Quaternion.identity);
        NetworkLogic.NetworkDestroy(gameObject);
    }
}
