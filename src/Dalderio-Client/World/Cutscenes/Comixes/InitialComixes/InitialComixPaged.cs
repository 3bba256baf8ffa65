/*
 * Plays the same page, frame and bubble sequence as the original initial comic. Pages 1 to 8 come
 * from separate scenes that are loaded additively in the background while playback runs. A static
 * counter records the highest page loaded so far, and playback blocks on it before each page. The
 * same counter drives the skip-step button, which is shown only when a page beyond the active one
 * is loaded or when every page has loaded.
 */
using System.Collections;
using UnityEngine;

public class InitialComixPaged : InitialComix {
    /// <summary>
    /// Pages 1 through 8 are loaded from scenes, and page 0 is never loaded here, so it is shown
    /// without waiting.
    /// </summary>
    const int TotalComixPages = 8;

    /// <summary>
    /// The field is static, so every instance shares it. Pages load one after another in rising
    /// order, so a value of n also means pages 1 to n are all present.
    /// </summary>
    internal static int LastLoadedPage;

    /// <summary>
    /// LoaderUI assigns this button before the comic starts, so load callbacks can toggle it.
    /// </summary>
    internal GameObject SkipStepButton;

    protected override void StartLevelComix() {
        base.StartLevelComix();
        StartCoroutine(StartInitialComix());
    }

    IEnumerator StartInitialComix() {
        // Started without yield, so scene loading runs in parallel with playback of page 0.
        StartCoroutine(LoadPages());
        
        yield return StartCoroutine(ShowPage(0));
        yield return StartCoroutine(ShowFrame(0, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(0, false, 0, 10, .6f));

        // Blocks until page 1's scene has loaded and been added; each later page waits the same
        // way.
        yield return StartCoroutine(WaitPage(1));
        yield return StartCoroutine(ShowPage(1));
        yield return StartCoroutine(ShowFrame(1, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(1, false, 0, 15, .6f));

        yield return StartCoroutine(WaitPage(2));
        yield return StartCoroutine(ShowPage(2));
        yield return StartCoroutine(ShowFrame(2, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(2, false, 0, 20, .6f));

        yield return StartCoroutine(WaitPage(3));
        yield return StartCoroutine(ShowPage(3));
        yield return StartCoroutine(ShowFrame(3, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(3, false, 0, 20, .6f));

        yield return StartCoroutine(WaitPage(4));
        yield return StartCoroutine(ShowPage(4));
        yield return StartCoroutine(ShowFrame(4, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(4, false, 0, 20, .6f));

        yield return StartCoroutine(WaitPage(5));
        yield return StartCoroutine(ShowPage(5));
        yield return StartCoroutine(ShowFrame(5, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(5, false, 0, 20, .6f));

        yield return StartCoroutine(WaitPage(6));
        yield return StartCoroutine(ShowPage(6));
        yield return StartCoroutine(ShowFrame(6, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(6, false, 0, 20, .6f));

        yield return StartCoroutine(WaitPage(7));
        yield return StartCoroutine(ShowPage(7));
        yield return StartCoroutine(ShowFrame(7, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(7, false, 0, 20, .6f));

        yield return StartCoroutine(WaitPage(8));
        yield return StartCoroutine(ShowPage(8));
        yield return StartCoroutine(ShowFrame(8, Vector3.zero, true, 0, 0, 1));
        yield return StartCoroutine(ShowBubble(8, false, 0, 20, .6f));

        yield return StartCoroutine(WaitForPage(3, "lastWait"));
        Finish();
    }

    /// <summary>
    /// Polls once per frame. It returns at once if the page is already loaded, for example when
    /// LastLoadedPage is already 8 from an earlier load.
    /// </summary>
    IEnumerator WaitPage(int number) {
        while (LastLoadedPage < number) {
            yield return null;
        }
    }

    /// <summary>
    /// A skip goes through only while the button is allowed. The check is repeated after the base
    /// step so the button hides again if the page being moved to has no loaded successor yet.
    /// </summary>
    internal override void SkipComixStep() {
        if (CheckSkipButton()) {
            base.SkipComixStep();
            CheckSkipButton();
        }
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects, so pages that are not yet shown are
    /// found. The first name match wins, and null comes back when nothing matches.
    /// </summary>
    ComixPage FindPage(string name) {
        foreach (ComixPage page in Resources.FindObjectsOfTypeAll(typeof(ComixPage))) {
            if (page.name == name) {
                return page;
            }
        }
        return null;
    }

    /// <summary>
    /// Loads the page.
    /// </summary>
    /// <param name="scene">Scene to be loaded. E.g. "InitialComix1"</param>
    /// <param name="page">Name of page GameObject. E.g. "Page1"</param>
    /// <param name="index">Index of loaded page.</param>
    IEnumerator LoadPage(string scene, string page, int index) {
        // Waits until the scene data is streamed in, because an additive async load cannot start
        // before then.
        while (!Application.CanStreamedLevelBeLoaded(scene)) {
            yield return null;
        }
        // Loaded additively so the comic and loader objects in the current scene stay alive.
        AsyncOperation comixLoading = Application.LoadLevelAdditiveAsync(scene);
        while (!comixLoading.isDone) {
            yield return null;
        }
        // Waits one more frame after the load reports done before searching for the page object.
        yield return null;
        var page1 = FindPage(page);
        AddPage(page1);
        // Set only after AddPage, so WaitPage never releases playback before the page is
        // registered.
        LastLoadedPage = index;
        CheckSkipButton();
    }

    /// <summary>
    /// Checks the skip button and enables or disables it.
    /// </summary>
    /// <returns>True if button exists and is enabled.</returns>
    internal bool CheckSkipButton() {
        // Example: with LastLoadedPage 3 and activePage 2, the result is true. With both at 2, it
        // is false unless all 8 pages have loaded, and then it is always true.
        var status = LastLoadedPage > activePage || LastLoadedPage == TotalComixPages;
        NGUITools.SetActive(SkipStepButton, status);
        return status;
    }

    IEnumerator LoadPages() {
        // Each load is awaited before the next starts, which keeps LastLoadedPage rising. For i =
        // 3 it loads scene "InitialComix3" and looks for object "Page3".
        for (int i = 1; i <= TotalComixPages; i++) {
            yield return StartCoroutine(LoadPage(string.Format("InitialComix{0}", i), string.Format("Page{0}", i), i));
        }
    }
}
