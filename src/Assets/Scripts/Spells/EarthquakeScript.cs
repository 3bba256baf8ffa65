/*
 * Delivers an earthquake as MaxFireAngle evenly spaced shocks spread over config.Duration. Each
 * shock plays a global sound (sent to other peers by RPC in network games), shakes the camera and
 * hits every unit fitting the spell's category. After the last shock the object destroys itself
 * over the network.
 */
using System.Collections;
using UnityEngine;

public class EarthquakeScript : MonoBehaviour
{
    public SoundPool AttackSound;

    public void ManualStart(PlayerClass player, SpellLevelConfig config)
    {
        StartCoroutine(Action(player, config));
    }

    private IEnumerator Action(PlayerClass player, SpellLevelConfig config)
    {
        // For example, a Duration of 3 with MaxFireAngle 6 gives a shock every 0.5 seconds.
        float delayBetweenShots = config.Duration / config.MaxFireAngle;
        for (int i = 0; i < config.MaxFireAngle; ++i)
        {
            AttackSound.PlayGlobal();
            if (NetworkLogic.IsNetworkGame())
            {
                networkView.RPC("ShakeSoundRPC", RPCMode.Others);
            }
            The.gameLogic.cameraScroller.Shake(delayBetweenShots, 0.25f);

            foreach (Attackable victim in The.Cells.GetAllUnits())
            {
                if (config.FitCategory(player, victim))
                {
                    victim.Hit(config.GetDamage(victim), config.DamageEffects, null, player);
                }
            }
            yield return new WaitForSeconds(delayBetweenShots);
        }

        NetworkLogic.NetworkDestroy(gameObject);
    }

    [RPC]
    private void ShakeSoundRPC()
    {
        AttackSound.PlayGlobal();
    }
}
