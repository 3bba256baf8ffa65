/*
 * Shows or hides the cinematic overlay with its top and bottom bars, and runs fast forward.
 * Enabling places the bars through ResizeLines, can slide them in from beyond the edge, and binds
 * the fast-forward button; disabling ends any fast forward. Fast forward switches between a time
 * scale of 4 and the reset scale, from the button or from Escape while enabled. The fastForward
 * flag skips the reset when nothing was sped up.
 */
using UnityEngine;

public class Cinematic : Script
{
    private const float FastForwardScale = 4f;

    public DialogCloudCinematic dialogPanel;
    public Transform topLine;
    public Transform bottomLine;
    public GameObject fastForwardButton;
    public float lineHeight = 80f;

    internal bool cinematicEnabled;
    private bool fastForward;
    private DialogCloudCinematic currentPanel;

    public void SetEnabled(bool enabled, bool animate)
    {
        cinematicEnabled = enabled;
        NGUITools.SetActive(gameObject, enabled);
        if (enabled)
        {
            ResizeLines();
            if (animate)
            {
                if (topLine != null)
                    TweenPosition.Begin(topLine.gameObject, 0.5f, topLine.localPosition).from = topLine.localPosition + new Vector3(0, lineHeight, 0);
                if (bottomLine != null)
                    TweenPosition.Begin(bottomLine.gameObject, 0.5f, bottomLine.localPosition).from = bottomLine.localPosition - new Vector3(0, lineHeight, 0);
            }
            if (fastForwardButton != null)
                UIEventListener.Get(fastForwardButton).onClick = delegate(GameObject go) { ToggleFastForward(); };
        }
        else
        {
            CancelFastForward(true);
        }
    }

    private void ToggleFastForward()
    {
        if (fastForward)
        {
            CancelFastForward(true);
        }
        else
        {
            fastForward = true;
            Utils.SetTimeScale(FastForwardScale, false);
        }
    }

    /// <summary>
    /// The argument shadows the field. The scale is reset only when the argument is true and fast
    /// forward is on, so passing false, or calling this a second time, does nothing.
    /// </summary>
    public void CancelFastForward(bool fastForward)
    {
        if (this.fastForward && fastForward)
        {
            this.fastForward = false;
            Utils.ResetTimeScale();
        }
    }

    // A closed dialog destroys its panel (DialogCloudCinematic.Configure): each dialog gets a copy of the prefab's panel,
    // which stays hidden as the template; an open one is reused, not one whose dialog has ended (it is destroyed at the
    // end of the frame, after a dialog that follows at once would have been put on it).
    public DialogCloudCinematic GetDialogPanel()
    {
        if (dialogPanel == null)
            dialogPanel = GetComponentInChildren<DialogCloudCinematic>();
        if (dialogPanel == null)
            return null;
        if (currentPanel == null || currentPanel.simpleDialog != null && currentPanel.simpleDialog.Result.HasValue)
        {
            NGUITools.SetActive(dialogPanel.gameObject, false);
            currentPanel = NGUITools.AddChild(gameObject, dialogPanel.gameObject).GetComponent<DialogCloudCinematic>();
        }
        NGUITools.SetActive(currentPanel.gameObject, true);
        return currentPanel;
    }

    public void ResizeLines()
    {
        // Each bar is centred half a line inside its screen edge. With screenHeight 720,
        // resizeKoef 1 and lineHeight 80, halfHeight is 360 and the bars sit at y 320 and -320.
        float halfHeight = GuiBase.screenHeight / GuiBase.resizeKoef / 2f;
        if (topLine != null)
            topLine.localPosition = new Vector3(0, halfHeight - lineHeight / 2f, topLine.localPosition.z);
        if (bottomLine != null)
            bottomLine.localPosition = new Vector3(0, -halfHeight + lineHeight / 2f, bottomLine.localPosition.z);
    }

    private void Update()
    {
        if (cinematicEnabled && Input.GetKeyDown(KeyCode.Escape))
            ToggleFastForward();
    }
}
