using System;
using UnityEngine;

// Shows the time left on the label of its object (real time, so it runs on in pause) and calls `action` at the end.
public class CountDown : MonoBehaviour
{
    public Action action;
    public RealTimer myTimer;
    public bool hideSeconds;

    private bool waiting;
    private bool finished = true;
    private UILabel label;

    // timeLeft: seconds to count down. retryAfter: when there is nothing to count (timeLeft <= 0),
    // shows zero and ends after these seconds instead.
    public void SetTimer(float timeLeft, float retryAfter = 0f, bool hideSeconds = false)
    {
        this.hideSeconds = hideSeconds;
        waiting = timeLeft <= 0f;
        myTimer = new RealTimer(waiting ? retryAfter : timeLeft);
        finished = false;
        UpdateLabel();
    }

    void Update()
    {
        if (finished || myTimer == null)
            return;
        UpdateLabel();
        if (myTimer.IsEnded())
        {
            finished = true;
            if (action != null)
                action();
        }
    }

    private void UpdateLabel()
    {
        if (label == null)
            label = GetComponent<UILabel>();
        if (label == null)
            label = GetComponentInChildren<UILabel>();
        if (label == null)
            return;
        int seconds = waiting ? 0 : Mathf.CeilToInt(myTimer.Left());
        int hours = seconds / 3600, minutes = seconds / 60 % 60;
        if (hideSeconds)
        {
            int totalMinutes = (seconds + 59) / 60;
            label.text = string.Format("{0:00}:{1:00}", totalMinutes / 60, totalMinutes % 60);
        }
        else if (hours > 0)
            label.text = string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds % 60);
        else
            label.text = string.Format("{0:00}:{1:00}", minutes, seconds % 60);
    }
}
