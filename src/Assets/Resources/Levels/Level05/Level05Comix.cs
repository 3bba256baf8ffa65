/*
 * Plays the level-five comic page as one strict sequence, where each step is waited on before the
 * next one starts. It shows page 0, then four frames, each followed by its own speech bubbles,
 * then WaitForPage, and only then Finish. Bubble indices run from 0 to 9 across the whole page and
 * do not restart per frame.
 */
using System.Collections;
using UnityEngine;

public class Level05Comix : Comix
{
    protected override void StartLevelComix()
    {
        StartCoroutine(StartLevel05Comix());
    }

    private IEnumerator StartLevel05Comix()
    {
        // Every step yields on its own coroutine, so reordering these lines reorders what appears
        // on screen.
        yield return StartCoroutine(ShowPage(0, 0.6f, false));
        yield return StartCoroutine(ShowFrame(0, new Vector2(-2000f, 775f), false, 0f, 1f, 0.6f));
        yield return StartCoroutine(ShowBubble(0, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(1, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(1, new Vector2(2263f, 775f), false, 0f, 1f, 0.6f));
        yield return StartCoroutine(ShowBubble(2, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(3, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(2, new Vector2(-1031f, -1882f), false, 0f, 1f, 0.6f));
        yield return StartCoroutine(ShowBubble(4, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(5, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(3, new Vector2(-2000f, 775f), false, 0f, 1f, 0.6f));
        yield return StartCoroutine(ShowBubble(6, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(7, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(8, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(9, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(WaitForPage(3f, string.Empty));
        Finish();
    }
}
