/*
 * Sets Close as the timer's finish callback, which GiftTimer reads only in OnEnable.
 */
using UnityEngine;

public class GiftNotSentTimerPopup : IngamePopup
{
    public GiftTimer timer;

    protected override void ManualStart()
    {
        timer.onTimerFinish = Close;
    }
}
