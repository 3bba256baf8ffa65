/*
 * Base behaviour for a comic cutscene made of pages, frames and speech bubbles. StartComix hides
 * every listed element, resets to page 0 and calls StartLevelComix, which subclasses override to
 * run their sequence from the protected ShowPage, ShowFrame, ShowBubble and WaitForPage
 * coroutines. All waits share one skipStep flag, so SkipComixStep cuts short whichever wait is
 * running. Finish stops all coroutines and runs the finish callback once per start, however often
 * it is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Comix : MonoBehaviour
{
    public List<ComixPage> pages = new List<ComixPage>();
    public List<Transform> frames = new List<Transform>();
    public List<GameObject> bubbles = new List<GameObject>();

    /// <summary>
    /// Index of the page on screen; ShowPage hides it before showing a different page.
    /// </summary>
    internal int activePage;

    private Action onFinish;
    private bool finished;
    /// <summary>
    /// Each wait clears this flag when it starts and when it ends, so a skip requested while no
    /// wait is running is cleared by the next wait and lost.
    /// </summary>
    private bool skipStep;

    internal void StartComix(Action onFinishAction)
    {
        onFinish = onFinishAction;
        // Resetting finished lets the same comic play again with a new callback.
        finished = false;
        activePage = 0;
        foreach (ComixPage page in pages)
        {
            if (page != null)
            {
                NGUITools.SetActive(page.gameObject, false);
            }
        }
        foreach (Transform frame in frames)
        {
            if (frame != null)
            {
                NGUITools.SetActive(frame.gameObject, false);
            }
        }
        foreach (GameObject bubble in bubbles)
        {
            if (bubble != null)
            {
                NGUITools.SetActive(bubble, false);
            }
        }
        StartLevelComix();
    }

    protected virtual void StartLevelComix()
    {
    }

    internal virtual void SkipComixStep()
    {
        skipStep = true;
    }

    internal void Finish()
    {
        // Guards the callback so it runs once per StartComix, even when Finish is reached from
        // several places.
        if (finished)
        {
            return;
        }
        finished = true;
        // Stops the sequence coroutines before the callback, so nothing keeps running after the
        // comic ends.
        StopAllCoroutines();
        if (onFinish != null)
        {
            onFinish();
        }
    }

    protected void AddPage(ComixPage page)
    {
        if (page == null)
        {
            return;
        }
        // Puts the page under the comic, centred at unit scale, and hides it until ShowPage.
        page.transform.parent = transform;
        page.transform.localPosition = Vector3.zero;
        page.transform.localScale = Vector3.one;
        NGUITools.SetActive(page.gameObject, false);
        pages.Add(page);
    }

    protected Transform GetFrameTransform(int frameNr)
    {
        // Falls back to the page with the same number when frames has no entry, so a comic built
        // only from pages can use page numbers as frame numbers.
        if (frameNr >= 0 && frameNr < frames.Count && frames[frameNr] != null)
        {
            return frames[frameNr];
        }
        if (frameNr >= 0 && frameNr < pages.Count && pages[frameNr] != null)
        {
            return pages[frameNr].transform;
        }
        return null;
    }

    private GameObject GetBubble(int bubbleNr)
    {
        // Falls back to the Baloon of the page with the same number when bubbles has no entry.
        if (bubbleNr >= 0 && bubbleNr < bubbles.Count && bubbles[bubbleNr] != null)
        {
            return bubbles[bubbleNr];
        }
        if (bubbleNr >= 0 && bubbleNr < pages.Count && pages[bubbleNr] != null)
        {
            return pages[bubbleNr].Baloon;
        }
        return null;
    }

    private IEnumerator Wait(float seconds)
    {
        skipStep = false;
        // Uses Time.time, which follows the time scale, so a paused time scale also pauses comic
        // waits.
        float end = Time.time + seconds;
        while (Time.time < end && !skipStep)
        {
            yield return null;
        }
        skipStep = false;
    }

    private static void FadeIn(GameObject target, float time)
    {
        // Fades alpha from 0 to 1; with zero or negative time the alpha is set to 1 at once.
        TweenAlpha tween = TweenAlpha.Begin(target, time, 1f);
        tween.from = 0f;
        if (time <= 0f)
        {
            tween.value = 1f;
        }
    }

    protected IEnumerator ShowPage(int pageNr, float time = 0.6f, bool hidePrevious = true)
    {
        if (pageNr < 0 || pageNr >= pages.Count || pages[pageNr] == null)
        {
            Debug.LogWarning("Comix page " + pageNr + " not found in " + name);
            yield break;
        }
        // Hides the previous page only when it is a different, valid page; passing hidePrevious as
        // false lets pages stack.
        if (hidePrevious && activePage != pageNr && activePage >= 0 && activePage < pages.Count && pages[activePage] != null)
        {
            NGUITools.SetActive(pages[activePage].gameObject, false);
        }
        activePage = pageNr;
        GameObject page = pages[pageNr].gameObject;
        NGUITools.SetActiveSelf(page, true);
        FadeIn(page, time);
        // Waits out the fade time, so the next step starts once the page is shown, unless the wait
        // is skipped.
        yield return StartCoroutine(Wait(time));
    }

    protected IEnumerator ShowFrame(int frameNr)
    {
        // Defaults: no slide, a 0.6 s fade, no delay, then a 1 s hold.
        return ShowFrame(frameNr, Vector3.zero, true, 0f, 1f, 0.6f);
    }

    protected IEnumerator ShowFrame(int frameNr, Vector3 fromOffset, bool fade, float delay, float wait, float time)
    {
        Transform frame = GetFrameTransform(frameNr);
        if (frame == null)
        {
            Debug.LogWarning("Comix frame " + frameNr + " not found in " + name);
            yield break;
        }
        if (delay > 0f)
        {
            yield return StartCoroutine(Wait(delay));
        }
        // The frame's layout position is the slide target; the frame starts at that position plus
        // fromOffset.
        Vector3 position = frame.localPosition;
        NGUITools.SetActiveSelf(frame.gameObject, true);
        if (fromOffset != Vector3.zero)
        {
            TweenPosition move = TweenPosition.Begin(frame.gameObject, time, position);
            move.from = position + fromOffset;
            move.method = UITweener.Method.EaseOut;
            frame.localPosition = move.from;
        }
        if (fade)
        {
            FadeIn(frame.gameObject, time);
        }
        yield return StartCoroutine(Wait(time));
        // A slide tween still enabled after the wait, e.g. because the wait was skipped, is
        // stopped and the frame snapped to its target.
        TweenPosition running = frame.GetComponent<TweenPosition>();
        if (running != null && running.enabled)
        {
            running.enabled = false;
            frame.localPosition = position;
        }
        if (wait > 0f)
        {
            yield return StartCoroutine(Wait(wait));
        }
    }

    protected IEnumerator ShowBubble(int bubbleNr, bool fade, float delay, float showTime, float time)
    {
        GameObject bubble = GetBubble(bubbleNr);
        if (bubble == null)
        {
            Debug.LogWarning("Comix bubble " + bubbleNr + " not found in " + name);
            yield break;
        }
        if (delay > 0f)
        {
            yield return StartCoroutine(Wait(delay));
        }
        NGUITools.SetActive(bubble, true);
        if (fade)
        {
            FadeIn(bubble, time);
        }
        else
        {
            // Without fade, the bubble pops in by scaling from near zero to full size.
            bubble.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
            TweenScale scale = TweenScale.Begin(bubble, time, Vector3.one);
            scale.method = UITweener.Method.EaseOut;
        }
        // Waits showTime, not time, so the bubble's hold can differ from its animation length.
        yield return StartCoroutine(Wait(showTime));
    }

    protected IEnumerator WaitForPage(float seconds)
    {
        return WaitForPage(seconds, string.Empty);
    }

    protected IEnumerator WaitForPage(float seconds, string waitName)
    {
        // Only named waits are logged, with their length.
        if (!string.IsNullOrEmpty(waitName))
        {
            Debug.Log("Comix wait " + waitName + " " + seconds);
        }
        yield return StartCoroutine(Wait(seconds));
    }
}
