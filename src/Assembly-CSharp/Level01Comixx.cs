/*
 * Plays the level 1 comic as one scripted sequence of pages, frames and speech bubbles, chosen by
 * index through the base Comix helpers. Each helper is yielded through StartCoroutine, so every
 * step finishes before the next starts, and Finish runs only after the last page wait.
 */
using System.Collections;
using UnityEngine;


public class Level01Comixx : Comix
{
	protected override void StartLevelComix()
	{
		StartCoroutine(StartLevel01Comix());
	}

	IEnumerator StartLevel01Comix()
	{
		yield return StartCoroutine(ShowPage(0, 0.6f, false));
		yield return StartCoroutine(ShowFrame(0, new Vector2(-2000f, 775), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowFrame(1, new Vector2(2263f, 775f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowFrame(2, new Vector2(-1031f, -1882f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowFrame(3, new Vector2(1031f, 768f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowFrame(4, new Vector2(-1031f, -1882f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowBubble(0, true, 0f, 4, 0.6f));
		// Page 0 ends with a page wait, but page 1 has none and moves straight on to page 2 after
		// its last bubble.
		yield return StartCoroutine(WaitForPage(3, string.Empty));

		yield return StartCoroutine(ShowPage(1, 0.6f, false));
		yield return StartCoroutine(ShowFrame(5, new Vector2(-2000f, 775), false, 0f, 1, 0.6f));
		// Bubbles play in the order listed, not in index order: page 1 shows 1, 2, 9, 3, 4, 5, 6
		// and page 2 shows 8.
		yield return StartCoroutine(ShowBubble(1, true, 0f, 4, 0.6f));
		yield return StartCoroutine(ShowBubble(2, true, 0f, 4, 0.6f));
		yield return StartCoroutine(ShowFrame(6, new Vector2(-1024f, -1670f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowBubble(9, true, 0f, 4, 0.6f));
		yield return StartCoroutine(ShowFrame(7, new Vector2(2263f, 775f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowBubble(3, true, 0f, 4, 0.6f));
		yield return StartCoroutine(ShowBubble(4, true, 0f, 4, 0.6f));
		yield return StartCoroutine(ShowFrame(8, new Vector2(-1031f, -1882f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowBubble(5, true, 0f, 4, 0.6f));
		yield return StartCoroutine(ShowBubble(6, true, 0f, 4, 0.6f));

		yield return StartCoroutine(ShowPage(2, 0.6f, false));
		yield return StartCoroutine(ShowFrame(9, new Vector2(-1600f, -17f), false, 0f, 1, 0.6f));
		yield return StartCoroutine(ShowBubble(8, true, 0f, 4, 0.6f));
		yield return StartCoroutine(WaitForPage(0, string.Empty));

		Finish();
	}
}
