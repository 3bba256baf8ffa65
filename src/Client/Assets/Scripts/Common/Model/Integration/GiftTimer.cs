/*
 * Each time the object is enabled, this starts a CountDown on it from the gift timer's remaining
 * time in the login data, or shows 00:00 when none remains.
 */
using UnityEngine;
using System;

public class GiftTimer : MonoBehaviour
{
    internal Action onTimerFinish;
    public bool hideSeconds = false;

    void OnEnable()
    {
        CountDown cd = GetComponent<CountDown>() ?? gameObject.AddComponent<CountDown>();
        if (cd != null)
        {
            // A missing gift timer counts as zero time left.
            float timeLeft = 0;
            if (Session.IntegrationService.LoginData.giftTimer != null)
            {
                timeLeft = Session.IntegrationService.LoginData.giftTimer.Left();
            }
            if (timeLeft > 0)
            {
                cd.SetTimer(timeLeft, 0, hideSeconds);
                if (onTimerFinish != null)
                {
                    // The callback is copied only here, so one assigned after enabling is not
                    // attached until the next enable.
                    cd.action = onTimerFinish;
                }
                else
                {
                    Debug.Log("Timer finish!");
                }
            }
            else
            {
                Debug.LogWarning("Gift timer = 0");
                cd.GetComponent<UILabel>().text = "00:00";
            }
        }
    }
}
