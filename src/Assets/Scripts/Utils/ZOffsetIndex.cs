/*
 * Hands out z offsets in steps of 0.1 between from and to. It prefers a slot never used, or else
 * the least-used slot, and counts each hand-out per slot.
 */
using System.Collections.Generic;

class ZOffsetIndex
{
    private readonly Dictionary<int, int> offsetToCount = new Dictionary<int, int>();

    public float GetBestOffset(float from, float to)
    {
        int offset = 0;
        int count = 999;
        // Slots are tenths: from 0.1 to 0.3 scans slots 1..3 and returns 0.1, 0.2, 0.3, then 0.1
        // again because ties keep the first minimum.
        for (int i = (int)(from * 10); i <= to * 10; i++)
        {
            if (!offsetToCount.ContainsKey(i) || offsetToCount[i] == 0)
            {
                offsetToCount[i] = 1;
                return i / 10f;
            }
            if (offsetToCount[i] < count)
            {
                offset = i;
                count = offsetToCount[i];
            }
        }

        offsetToCount[offset] = count + 1;
        return offset / 10f;
    }
}
