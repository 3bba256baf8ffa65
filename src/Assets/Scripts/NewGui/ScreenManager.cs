/*
 * Checks the screen size and full-screen flag every frame; on any change it stores the new values,
 * invokes onScreenSizeChanged and re-anchors the UI through UIOptimizedAnchor.OnResize, then
 * re-anchors once more 0.1 s later.
 */
using System.Collections;
using UnityEngine;


public class ScreenManager : MonoBehaviour
{

    public OnScreenSizeChange onScreenSizeChanged;
    private Vector2 lastScreenSize;
    private bool lastScreenState;
    /// <summary>
    /// Registers itself in GuiBase.screenManager and captures the starting size, so Update reacts
    /// only to later changes.
    /// </summary>
    private void Awake()
    {
        GuiBase.screenManager = this;
        lastScreenSize = new Vector2(Screen.width, Screen.height);
        lastScreenState = Screen.fullScreen;
        if (onScreenSizeChanged != null)
        {
            onScreenSizeChanged(lastScreenSize, Screen.fullScreen);
        }
    }

    private void Update()
    {
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        if ((lastScreenSize != screenSize) || (lastScreenState != Screen.fullScreen))
        {
            ResizeScreen();
        }
    }

    public void ResizeScreen()
    {
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        lastScreenSize = screenSize;
        lastScreenState = Screen.fullScreen;
        if (onScreenSizeChanged != null)
        {
            onScreenSizeChanged(screenSize, Screen.fullScreen);
        }
        UIOptimizedAnchor.OnResize();
        StartCoroutine(ResizeOnceMore());
    }

    /// <summary>
    /// The delayed second OnResize recomputes anchors once more after the immediate pass.
    /// </summary>
    private IEnumerator ResizeOnceMore()
    {
        yield return new WaitForSeconds(0.1f);
        UIOptimizedAnchor.OnResize();
    }

}
