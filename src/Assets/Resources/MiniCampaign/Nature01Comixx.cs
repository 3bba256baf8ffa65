/// <summary>
/// Nature01Comixx.cs
/// Comix-type scenario for Nature 1 level
/// </summary>
public class Nature01Comixx : Comix
{
    /// <summary>
    /// Entry point for the level start. It only launches the page sequence, so the override returns
    /// at once.
    /// </summary>
    protected override void StartLevelComix()      // Level Start
    {
        base.StartCoroutine(StartLevel01Comix());
    }
    
    /// <summary>
    /// Plays page 0 frame by frame. Each ShowFrame is awaited and then held with WaitForPage: 2
    /// seconds for frames 0 to 3 and 7 seconds for the last, before Finish closes the comic.
    /// </summary>
    System.Collections.IEnumerator StartLevel01Comix()       // Page 0
    {
        yield return base.StartCoroutine(base.ShowPage(0, 0.6f, false));                            // Shows comix page
        yield return base.StartCoroutine(base.ShowFrame(0, new UnityEngine.Vector2(-2000f, 775f),  // Show Frame #0
            false, 0f, 1f, 0.6f));
        yield return base.StartCoroutine(base.WaitForPage(2f, string.Empty));
        yield return base.StartCoroutine(base.ShowFrame(1, new UnityEngine.Vector2(2263f, 775f),    // Show Frame #1
            false, 0f, 1f, 0.6f));
        yield return base.StartCoroutine(base.WaitForPage(2f, string.Empty));
        
        // Frames 2 and 4 use the same position vector, (-1031, -1882).
        yield return base.StartCoroutine(base.ShowFrame(2, new UnityEngine.Vector2(-1031f, -1882f), // Show Frame #2
            false, 0f, 1f, 0.6f));
        yield return base.StartCoroutine(base.WaitForPage(2f, string.Empty));
        
        yield return base.StartCoroutine(base.ShowFrame(3, new UnityEngine.Vector2(1031f, 768f),    // Show Frame #3
            false, 0f, 1f, 0.6f));
        yield return base.StartCoroutine(base.WaitForPage(2f, string.Empty));
        yield return base.StartCoroutine(base.ShowFrame(4, new UnityEngine.Vector2(-1031f, -1882f), // Show Frame #4
            false, 0f, 1f, 0.6f));
        yield return base.StartCoroutine(base.WaitForPage(7f, string.Empty));
        
        // Reached only after every awaited step above completes, which is 15 seconds of holds (4 ×
        // 2 + 7) plus the frame and page animations.
        base.Finish();
    }
}
