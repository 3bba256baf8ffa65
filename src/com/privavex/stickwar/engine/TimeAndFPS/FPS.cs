/*
 * Counts frames against unscaled real time, so pauses or slow motion don't skew the result, and
 * every updateInterval seconds stores the average frame rate as one-decimal text in stringFPS.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    public float updateInterval = 0.5f;

    internal string stringFPS = string.Empty;

    private float accumulated;
    private int frames;
    private float timeLeft;
    private float lastTime;

    private void Start()
    {
        timeLeft = updateInterval;
        lastTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        float delta = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;
        timeLeft -= delta;
        accumulated += delta;
        ++frames;
        if (timeLeft <= 0)
        {
            // Frames divided by the real time they took: 31 frames in 0.52 s gives "59.6"; a
            // zero-length window gives "0.0".
            stringFPS = (accumulated > 0 ? frames / accumulated : 0).ToString("f1");
            timeLeft = updateInterval;
            accumulated = 0;
            frames = 0;
        }
    }
}
