/*
 * Plays a two-page comic as one strictly ordered sequence. Each page, frame and bubble call is
 * awaited before the next one starts, so nothing overlaps, and Finish runs only after the last
 * wait has ended.
 */
using System.Collections;

public class HumanFinishComixScript : Comix
{
    protected override void StartLevelComix()
    {
        StartCoroutine(StartHumanFinishComix());
    }

    private IEnumerator StartHumanFinishComix()
    {
        // Bubble indices run 0 through 9 across both pages without restarting, while frame indices
        // run 0 through 6. Inserting an element means renumbering every later index of its kind.
        yield return StartCoroutine(ShowPage(0, 0.6f, false));
        yield return StartCoroutine(ShowFrame(0));
        yield return StartCoroutine(ShowBubble(0, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(1, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(1));
        yield return StartCoroutine(ShowBubble(2, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(3, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(2));
        yield return StartCoroutine(ShowBubble(4, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(3));
        yield return StartCoroutine(ShowBubble(5, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowPage(1, 0.6f, false));
        yield return StartCoroutine(ShowFrame(4));
        yield return StartCoroutine(ShowBubble(6, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(5));
        yield return StartCoroutine(ShowBubble(7, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowBubble(8, true, 0f, 4f, 0.6f));
        yield return StartCoroutine(ShowFrame(6));
        yield return StartCoroutine(ShowBubble(9, true, 0f, 4f, 0.6f));
        // Finish is reached only when this closing wait completes, so stopping the coroutine
        // earlier leaves the comic unfinished.
        yield return StartCoroutine(WaitForPage(2f, string.Empty));
        Finish();
    }
}
