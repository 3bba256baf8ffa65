/*
 * Pins a shadow to the ground height it is given and shrinks it as its parent rises above that
 * ground.
 */
using UnityEngine;

public class Shadow : Script
{
    public float FadeHeight = 10f;

    private Vector3 initialScale;
    private float initialLocalY;
    private bool started;

    private void Awake()
    {
        initialScale = transform.localScale;
        initialLocalY = transform.localPosition.y;
        started = true;
    }

    public void ManualUpdate(float groundY)
    {
        // ManualUpdate may come before Awake; the initial scale and offset are then taken here.
        if (!started)
            Awake();
        Vector3 position = transform.position;
        float parentY = transform.parent != null ? transform.parent.position.y : position.y;
        float height = Mathf.Max(0, parentY + initialLocalY - groundY);
        position.y = groundY;
        transform.position = position;
        // With FadeHeight 10, a height of 4 gives 0.6 of the initial scale, and a height of 10 or
        // more gives 0.
        transform.localScale = initialScale * Mathf.Clamp01(1 - height / FadeHeight);
    }
}
