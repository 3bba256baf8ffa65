/*
 * Plays the starring comic on a fixed timeline. It first registers the comic's prefabs and starts
 * the starring music track. The sequence then waits an initial delay and alternates frame
 * animations with page reveals. The frame for page n is shown and page n+1 revealed, then a wait
 * follows before the next frame. Pages 0 to 17 are covered, and Finish is called after frame 17.
 * Frame 3 also gets a separate label line-spacing tween that runs alongside it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarringComix : Comix {

    public List<PrefabConfig> prefabConfig;

    /// <summary>
    /// Prefabs are added before the coroutine starts, so the pages can rely on them.
    /// </summary>
    protected override void StartLevelComix() {
        PrefabLibrary.Add(prefabConfig);
        Music.Play(MusicTrackKind.Starring);
        StartCoroutine(StartStarringComix());
    }

    IEnumerator StartStarringComix() {
        // Shared timings for the regular steps; a few steps use literal values instead.
        float betweenTimeout = 2.2f;
        float beforeStartTimeout = 1.3f;
        float oneFrameLength = 3.6f;

        yield return StartCoroutine(WaitForPage(beforeStartTimeout));

        yield return StartCoroutine(ShowPage(0, 0));
        // The first frame uses a duration of 4.2 rather than oneFrameLength, unlike frames 1 and 2
        // and 4 to 17.
        yield return StartCoroutine(ShowFrame(0, Vector2.zero, true, 0, 4.2f, 0.7f));
        yield return StartCoroutine(ShowPage(1));
        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(1, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(2));

        // This wait uses the literal 2, and the one before frame 3 does too, instead of
        // betweenTimeout.
        yield return StartCoroutine(WaitForPage(2));
        yield return StartCoroutine(ShowFrame(2, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(3));

        yield return StartCoroutine(WaitForPage(2));
        // Started before frame 3 and not awaited, so the 6.7-second spacing tween overlaps the
        // 5-second frame animation and outlasts it.
        FrameCustomAnimation(3, 6.7f, new Vector3(20, 0, 0), LineSpacingAnimation);
        yield return StartCoroutine(ShowFrame(3, Vector2.zero, true, 0, 5, 0.7f));
        yield return StartCoroutine(ShowPage(4));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(4, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(5));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(5, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(6));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(6, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(7));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(7, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(8));

        // This gap before frame 8 is the longest in the sequence, at 4 instead of betweenTimeout.
        yield return StartCoroutine(WaitForPage(4));
        yield return StartCoroutine(ShowFrame(8, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(9));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(9, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(10));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(10, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(11));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(11, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(12));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(12, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(13));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(13, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(14));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(14, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(15));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(15, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(16));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(16, Vector2.zero, true, 0, oneFrameLength, 0.7f));
        yield return StartCoroutine(ShowPage(17));

        yield return StartCoroutine(WaitForPage(betweenTimeout));
        yield return StartCoroutine(ShowFrame(17, Vector2.zero, true, 0, oneFrameLength, 0.7f));

        // Reached only after frame 17's animation completes.
        Finish();
    }

    /// <summary>
    /// Tweens the spacing of the first UILabel under the frame to value's x and y, and z is
    /// ignored. For example, (20, 0, 0) targets spacing (20, 0) over the given time with an
    /// ease-out curve.
    /// </summary>
    void LineSpacingAnimation(float time, Vector3 value, Transform o) {
        var label = o.GetComponentInChildren<UILabel>();
        var tween = TweenLabelSpacing.Begin(label, time, new Vector2(value.x, value.y));
        tween.method = UITweener.Method.EaseOut;
        tween.steeperCurves = true;
    }

    /// <summary>
    /// Resolves the frame's transform through GetFrameTransform and hands it to the action
    /// synchronously. Any tween the action starts then runs on its own.
    /// </summary>
    void FrameCustomAnimation(int frameNr, float time, Vector3 value, System.Action<float, Vector3, Transform> action) {
        action.Invoke(time, value, GetFrameTransform(frameNr));
    }
}
