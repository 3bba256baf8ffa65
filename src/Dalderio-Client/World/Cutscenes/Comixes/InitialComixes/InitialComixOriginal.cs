/*
 * Plays the initial comic as one fixed coroutine sequence over pages 0 to 8. Each page is shown by
 * a page, frame and bubble step. The pages run strictly in order because every step is awaited
 * with yield return StartCoroutine. A final WaitForPage call ends the sequence, and Finish is then
 * called.
 */
using System.Collections;
using UnityEngine;

public class InitialComixOriginal : InitialComix {

    protected override void StartLevelComix() {
        // The base step registers the music and starts the track before any page appears, so the
        // music plays from the first page onward.
        base.StartLevelComix();
        StartCoroutine(StartInitialComix());
    }

    /// <summary>
    /// Each yield return StartCoroutine suspends this coroutine until the nested one completes, so
    /// a page's bubble finishes before the next page starts. Bubble arguments differ only in their
    /// fourth value: 10 for page 0, 15 for page 1 and 20 afterwards.
    /// </summary>
    IEnumerator StartInitialComix() {
        yield return StartCoroutine(ShowPage(0));
        yield return StartCoroutine(ShowFrame(0, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(0, false, 0, 10, .6f));

        yield return StartCoroutine(ShowPage(1));
        yield return StartCoroutine(ShowFrame(1, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(1, false, 0, 15, .6f));

        yield return StartCoroutine(ShowPage(2));
        yield return StartCoroutine(ShowFrame(2, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(2, false, 0, 20, .6f));

        yield return StartCoroutine(ShowPage(3));
        yield return StartCoroutine(ShowFrame(3, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(3, false, 0, 20, .6f));

        yield return StartCoroutine(ShowPage(4));
        yield return StartCoroutine(ShowFrame(4, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(4, false, 0, 20, .6f));

        yield return StartCoroutine(ShowPage(5));
        yield return StartCoroutine(ShowFrame(5, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(5, false, 0, 20, .6f));

        yield return StartCoroutine(ShowPage(6));
        yield return StartCoroutine(ShowFrame(6, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(6, false, 0, 20, .6f));

        yield return StartCoroutine(ShowPage(7));
        yield return StartCoroutine(ShowFrame(7, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(7, false, 0, 20, .6f));

        yield return StartCoroutine(ShowPage(8));
        yield return StartCoroutine(ShowFrame(8, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(8, false, 0, 20, .6f));

        // Finish runs only after this last wait returns, which is after the whole page sequence.
        yield return StartCoroutine(WaitForPage(3, "lastWait"));
        Finish();
    }
}
