/*
 * Plays the Level 4 comic: page 0, then four frames, each panned to a fixed offset and followed by
 * its speech bubbles (indices 0–5). Every step is awaited in order before waiting on page 3 and
 * calling Finish.
 */
using System.Collections;
using UnityEngine;

public class Level04Comix : Comix {
    protected override void StartLevelComix() {
        StartCoroutine(StartLevel04Comix());
    }

    IEnumerator StartLevel04Comix() {
        yield return StartCoroutine(ShowPage(0, 0.6f, false));
        yield return StartCoroutine(ShowFrame(0, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(0, true, 0, 4, 0.6f));
        yield return StartCoroutine(ShowBubble(1, true, 0, 4, 0.6f));

        yield return StartCoroutine(ShowFrame(1, new Vector2(2263, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(2, true, 0, 4, 0.6f));
        yield return StartCoroutine(ShowBubble(3, true, 0, 4, 0.6f));

        yield return StartCoroutine(ShowFrame(2, new Vector2(-1031, -1882), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(4, true, 0, 4, 0.6f));

        // Frame 3 reuses frame 0's offset, so the view returns to the opening position.
        yield return StartCoroutine(ShowFrame(3, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(5, true, 0, 4, 0.6f));

        yield return StartCoroutine(WaitForPage(3, ""));
        Finish();
    }
}
