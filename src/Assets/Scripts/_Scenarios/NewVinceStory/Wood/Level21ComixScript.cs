/*
 * Plays a two-page comic by showing a page, then revealing its frames and speech bubbles one at a
 * time. Each step waits for the previous coroutine to finish. After the last bubble, it waits on
 * WaitForPage(2) and then calls Finish.
 */
using System.Collections;
using UnityEngine;

public class Level21ComixScript : Comix
{
    protected override void StartLevelComix()
    {
        StartCoroutine(StartLevel21Comix());
    }

    private IEnumerator StartLevel21Comix()
    {
        // Frame indices are grouped per page: page 0 uses 1, 0, 2, 3, 4 and page 1 uses 5 to 8.
        // Bubble indices run 0 to 9 across both pages, and every frame gets the same offset and
        // timing arguments.
        yield return StartCoroutine(ShowPage(0, 0.6f));

        // Frame #1
        yield return StartCoroutine(ShowFrame(1, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        // Frame 0 appears right after frame 1 under the first panel, before bubble 0.
        yield return StartCoroutine(ShowFrame(0, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(0, true, 0, 4, 0.6f));

        // Frame #2
        yield return StartCoroutine(ShowFrame(2, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(1, true, 0, 4, 0.6f));

        // Frame #3
        yield return StartCoroutine(ShowFrame(3, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(2, true, 0, 4, 0.6f));
        yield return StartCoroutine(ShowBubble(3, true, 0, 4, 0.6f));
        yield return StartCoroutine(ShowBubble(4, true, 0, 4, 0.6f));

        // Frame #4
        yield return StartCoroutine(ShowFrame(4, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(5, true, 0, 4, 0.6f));

        // Page #2
        yield return StartCoroutine(ShowPage(1, 0.6f));

        // Frame #1
        yield return StartCoroutine(ShowFrame(5, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(6, true, 0, 4, 0.6f));

        // Frame #2
        yield return StartCoroutine(ShowFrame(6, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(7, true, 0, 4, 0.6f));

        // Frame #3
        yield return StartCoroutine(ShowFrame(7, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(8, true, 0, 4, 0.6f));

        // Frame #4
        yield return StartCoroutine(ShowFrame(8, new Vector2(-2000, 775), false, 0, 1, 0.6f));
        yield return StartCoroutine(ShowBubble(9, true, 0, 4, 0.6f));

        // Finish runs only after this wait returns.
        yield return StartCoroutine(WaitForPage(2));

        Finish();
        yield break;
    }
}
