/*
 * Repeating spell: first cast after StartTime seconds, then again every Interval seconds with no
 * end.
 */
using UnityEngine;

public class SpellWaveConfig
{
    public float Interval;
    public SpellKind SpellKind;
    public float StartTime;

    public SpellWaveConfig(SpellKind spellKind, float startTime, float interval)
    {
        SpellKind = spellKind;
        StartTime = startTime;
        Interval = interval;
    }
}
