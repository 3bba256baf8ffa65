/*
 * Runs a plain AI without idle state, aggro or memory. After one frame it walks toward the default
 * target. Each tick, unless a spell is already casting, it casts every castable spell: targeted
 * spells only at the target found by SearchTarget and only once facing it, untargeted spells at
 * once. Walking resumes when nothing is casting. The class also builds a 16-byte array from the
 * device id hash.
 */
using System.Collections;
using UnityEngine;

internal class SimpleMobAI : AbstractAI
{
    private const float ReactionTime = 0.2f;

    /// <summary>
    /// isIdle is ignored, and base.ManualStart is not called.
    /// </summary>
    public override void ManualStart(bool isIdle)
    {
        RunAI();
    }

    public override void RunAI()
    {
        if (!AiRunning)
        {
            AiRunning = true;
            StartCoroutine("AI");
        }
    }

    private IEnumerator AI()
    {
        // Wait shortly. Necessary for QualityDetection.DelayScale
        yield return null;

        AutoMove();
        while (IsAlive())
        {
            // Wakes early when an attack becomes possible sooner than ReactionTime. For example,
            // an attack ready in 0.05 s gives a wait of 0.05 s.
            yield return new WaitForSeconds(Mathf.Min(ReactionTime, SpellContainer.GetDelayTillNextAttack()));

            if (SpellContainer.IsCasting())
            {
                continue;
            }

            foreach (Spell spell in SpellContainer.allSpells)
            {
                if (spell.CanCast(false))
                {
                    if (spell.WantsTarget)
                    {
                        Attackable target = SearchTarget(spell, false);
                        if (target != null)
                        {
                            bool inAngle = spell.IsInAngle(target.transform);
                            // Out of angle it only turns toward the target; the cast happens on a
                            // later tick.
                            if (!inAngle)
                            {
                                if (monster != null)
                                {
                                    monster.StartLookAtTarget(target);
                                }
                            }
                            else
                            {
                                spell.Cast(target, true, false);
                            }
                        }
                    }
                    else
                    {
                        spell.Cast(null, true, false);
                    }
                }
            }

            if (!SpellContainer.IsCasting())
            {
                AutoMove();
            }
        }
    }

    private void AutoMove()
    {
        if (monster != null && AllowMove)
        {
            monster.MoveToDefaultTarget();
        }
    }

    /// <summary>
    /// Fills 12 of the 16 positions, each from one byte of GlobalSetup.DeviceIdHash combined with
    /// constants by addition or subtraction and XOR, truncated to a byte. Positions 6, 9, 10 and 13
    /// stay zero.
    /// </summary>
    internal static byte[] GetAiRandom()
    {
        byte[] value = new byte[16];
        byte[] deviceIdHash = GlobalSetup.DeviceIdHash;
        value[3] = (byte)(deviceIdHash[7] ^ 0x23u ^ 0xCu);
        value[15] = (byte)(deviceIdHash[12] + 155 ^ 0x7B);
        value[1] = (byte)(deviceIdHash[9] - 44 ^ 8);
        value[4] = (byte)(deviceIdHash[13] + 59 ^ 1);
        value[7] = (byte)(deviceIdHash[4] ^ 0x2A ^ 0);
        value[8] = (byte)(deviceIdHash[10] - 127 ^ 5);
        value[5] = (byte)(deviceIdHash[0] + 43 ^ 0xA);
        value[12] = (byte)(deviceIdHash[19] - 226 ^ 0xB);
        value[2] = (byte)(deviceIdHash[2] - 76 ^ 2);
        value[0] = (byte)(deviceIdHash[17] ^ 0x5D ^ 3);
        value[14] = (byte)(deviceIdHash[18] ^ 0x8A ^ 6);
        value[11] = (byte)(deviceIdHash[8] ^ 0x21 ^ 9);
        return value;
    }
}
