// Stand-in for NGUI: UITweener, the base of the Tween* components: moves a factor 0..1 over `duration` each frame and calls OnUpdate.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public GameObject eventReceiver;
    public string callWhenFinished;

    bool mStarted;
    float mStartTime;
    float mFactor;
    int mDirection = 1;

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }
    public int direction { get { return mDirection; } }

    float rate { get { return (duration > 0f ? 1f / duration : 1000f) * mDirection; } }

    // Unscaled step of the current frame: how far realtimeSinceStartup moved since the last frame.
    static int sFrame = -1;
    static float sLastReal, sRealDelta;
    static float RealDelta()
    {
        int frame = Time.frameCount;
        if (frame != sFrame)
        {
            float now = Time.realtimeSinceStartup;
            sRealDelta = (sFrame == frame - 1 && now >= sLastReal) ? now - sLastReal : Time.fixedDeltaTime;
            sFrame = frame;
            sLastReal = now;
        }
        return sRealDelta;
    }

    protected virtual void Start() { Update(); }

    void Update()
    {
        float delta = ignoreTimeScale ? RealDelta() : Time.deltaTime;
        float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = time + delay;
            delta = 0f;
        }
        if (time < mStartTime) return;

        mFactor += rate * delta;
        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mDirection = -mDirection; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mDirection = -mDirection; }
        }

        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            Finished();
        }
        else Sample(mFactor, false);
    }

    void Finished()
    {
        UITweener before = current;
        current = this;
        if (onFinished != null && onFinished.Count > 0)
        {
            // Callbacks may restart this tweener (which gives it a fresh list); the ones that are kept go back after.
            List<EventDelegate> running = onFinished;
            onFinished = new List<EventDelegate>();
            EventDelegate.Execute(running);
            foreach (EventDelegate ed in running)
                if (ed != null && !ed.oneShot && !onFinished.Contains(ed)) onFinished.Add(ed);
        }
        if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        current = before;
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val)); break;
            case Method.EaseOut: val = Mathf.Sin(0.5f * Mathf.PI * val); break;
            case Method.EaseInOut: val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI); break;
            case Method.BounceIn: val = Bounce(val); break;
            case Method.BounceOut: val = 1f - Bounce(1f - val); break;
        }
        // The eased value goes straight to OnUpdate. NGUI's UITweener also passes it through its
        // animationCurve, which this stub does not have.
        OnUpdate(val, isFinished);
    }

    // Ball dropped from 1 landing at 0 and bouncing three times, mirrored so it rises from 0 to rest at 1.
    static float Bounce(float t)
    {
        const float k = 7.5625f;
        float v;
        if (t < 1f / 2.75f) v = k * t * t;
        else if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; v = k * t * t + 0.75f; }
        else if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; v = k * t * t + 0.9375f; }
        else { t -= 2.625f / 2.75f; v = k * t * t + 0.984375f; }
        return v;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        mDirection = forward ? 1 : -1;
        enabled = true;
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    public void Toggle()
    {
        mDirection = -mDirection;
        enabled = true;
    }

    public void Reset()
    {
        mStarted = false;
        mFactor = mDirection < 0 ? 1f : 0f;
        Sample(mFactor, false);
    }

    public void ResetToBeginning() { Reset(); }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mDirection = 1;
        comp.style = Style.Once;
        comp.eventReceiver = null;
        comp.callWhenFinished = null;
        comp.onFinished.Clear();
        comp.enabled = true;
        return comp;
    }
}
