/*
 * Base class for in-game popups. It shows a popup with a scale-up tween, closes it with a
 * scale-down tween, and stacks popups by panel depth. A static list keeps shown popups in the
 * order they were shown; the last active one is the top, and only the top reacts to Esc. A child
 * popup disables its parent's buttons and colliders while open and enables them again once hidden.
 * Close ends in Hide, which destroys the popup, or deactivates it if persistent, and then runs
 * onClose. Subclasses hook in through ManualAwake, ManualStart, AfterStartAnimation and
 * BeforeClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IngamePopup : MonoBehaviour
{
    /// <summary>
    /// The first popup's base depth is 10, and each later popup goes 10 above the highest depth
    /// that any shown popup uses.
    /// </summary>
    private const int FirstDepth = 10;
    private const int DepthStep = 10;
    private static readonly List<IngamePopup> shownPopups = new List<IngamePopup>();

    public CloseButton CloseButton;
    public CloseCross CloseCross;
    public float animationTime = 0.25f;

    internal Action onClose;
    internal IngamePopup parentPopup;
    internal bool persistent;
    internal GameObject onEscButton;
    internal List<UIPanel> panels = new List<UIPanel>();

    /// <summary>
    /// Each panel's depth as first seen, before any base was added. Reapplying depth therefore
    /// never piles offsets on top of each other.
    /// </summary>
    private readonly Dictionary<UIPanel, int> ownDepths = new Dictionary<UIPanel, int>();
    /// <summary>
    /// Only what this popup turned off is recorded, so EnableButtons never turns on something that
    /// was already off.
    /// </summary>
    private readonly List<Behaviour> disabledByPopup = new List<Behaviour>();
    private readonly List<Collider> disabledColliders = new List<Collider>();
    private bool awoken;
    private bool started;
    private bool shown;
    private bool closing;
    private int baseDepth;

    internal static bool PopupsShown()
    {
        // Destroyed popups compare equal to null in Unity and are pruned first. The method returns
        // true when any listed popup is active and not closing.
        shownPopups.RemoveAll(p => p == null);
        foreach (IngamePopup popup in shownPopups)
        {
            if (popup.gameObject.activeInHierarchy && !popup.closing)
            {
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        // These guards make ManualAwake and ManualStart run at most once per instance.
        if (!awoken)
        {
            awoken = true;
            ManualAwake();
        }
    }

    private void Start()
    {
        if (!started)
        {
            started = true;
            ManualStart();
        }
    }

    private void Update()
    {
        // Esc acts only on the top popup while it is shown and not closing. It clicks onEscButton
        // if one is set; otherwise it closes the popup when the close cross is active, and if
        // neither applies it does nothing.
        if (shown && !closing && Input.GetKeyDown(KeyCode.Escape) && IsTopPopup())
        {
            if (onEscButton != null)
            {
                UICamera.Click(onEscButton);
            }
            else if (CloseCross != null && CloseCross.gameObject.activeInHierarchy)
            {
                Close();
            }
        }
    }

    private void OnDestroy()
    {
        shownPopups.Remove(this);
    }

    protected virtual void ManualAwake()
    {
    }

    protected virtual void ManualStart()
    {
    }

    protected virtual void AfterStartAnimation()
    {
    }

    protected virtual void BeforeClose()
    {
    }

    private bool IsTopPopup()
    {
        shownPopups.RemoveAll(p => p == null);
        // Scans from the end and skips inactive entries, so a deactivated popup later in the list
        // doesn't hide the real top.
        for (int i = shownPopups.Count - 1; i >= 0; i--)
        {
            if (shownPopups[i].gameObject.activeInHierarchy)
            {
                return shownPopups[i] == this;
            }
        }
        return false;
    }

    public void StartAnimation()
    {
        if (!gameObject.activeSelf)
        {
            NGUITools.SetActive(gameObject, true);
        }
        closing = false;
        // Removing and then adding moves this popup to the end, making it the top even if it was
        // already listed.
        shownPopups.Remove(this);
        shownPopups.Add(this);
        shown = true;

        // Depth is set before the tween starts, so the popup draws above every shown popup from
        // its first frame.
        PrepareDepth();
        if (parentPopup != null)
        {
            parentPopup.DisableButtons();
        }
        EnableButtons();
        // Stops any alpha tween left by SlowHide and restores full opacity.
        SetAlpha(1f);

        // Grows from 1% scale to full over animationTime. AfterStartAnimation runs only if the
        // popup is still shown and not closing when the tween ends, so a popup closed
        // mid-animation skips it.
        transform.localScale = new Vector3(0.01f, 0.01f, 1f);
        TweenScale tween = TweenScale.Begin(gameObject, animationTime, Vector3.one);
        tween.method = UITweener.Method.EaseOut;
        EventDelegate.Set(tween.onFinished, delegate
        {
            if (shown && !closing)
            {
                AfterStartAnimation();
            }
        }, true);
    }

    public void Close()
    {
        // Repeated calls while closing are ignored; `this == null` catches a destroyed component.
        if (closing || this == null)
        {
            return;
        }
        // An inactive object can't run a tween, so an inactive popup that is still shown hides at
        // once. If it isn't shown, Close does nothing.
        if (!gameObject.activeInHierarchy)
        {
            if (shown)
            {
                closing = true;
                BeforeClose();
                Hide();
            }
            return;
        }
        closing = true;
        BeforeClose();
        // Turning input off here means nothing in the popup can be clicked during the closing
        // tween.
        DisableButtons();

        TweenScale tween = TweenScale.Begin(gameObject, animationTime, new Vector3(0.01f, 0.01f, 1f));
        tween.method = UITweener.Method.EaseIn;
        EventDelegate.Set(tween.onFinished, Hide, true);
    }

    private void Hide()
    {
        shown = false;
        shownPopups.Remove(this);
        if (parentPopup != null)
        {
            parentPopup.EnableButtons();
        }
        // A persistent popup is kept for reuse, with its scale restored from the 1% that the
        // closing tween left.
        if (persistent)
        {
            transform.localScale = Vector3.one;
            NGUITools.SetActive(gameObject, false);
        }
        else
        {
            Destroy(gameObject);
        }
        closing = false;

        // onClose runs last, after the popup has been destroyed or deactivated.
        Action action = onClose;
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Fades every panel over twice animationTime, so 0.25 gives 0.5 seconds. Input is turned off
    /// when fading out and back on when fading in.
    /// </summary>
    protected void SlowHide(bool visible)
    {
        float alpha = visible ? 1f : 0f;
        if (visible)
        {
            EnableButtons();
        }
        else
        {
            DisableButtons();
        }
        foreach (UIPanel panel in AllPanels())
        {
            TweenAlpha.Begin(panel.gameObject, animationTime * 2f, alpha);
        }
    }

    private void SetAlpha(float alpha)
    {
        foreach (UIPanel panel in AllPanels())
        {
            TweenAlpha running = panel.GetComponent<TweenAlpha>();
            if (running != null)
            {
                running.enabled = false;
            }
            panel.alpha = alpha;
        }
    }

    private List<UIPanel> AllPanels()
    {
        // Collects every panel under this popup, inactive ones included, plus panels registered in
        // `panels`, which can live outside this hierarchy. Duplicates are skipped.
        List<UIPanel> result = new List<UIPanel>();
        foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true))
        {
            result.Add(panel);
        }
        foreach (UIPanel panel in panels)
        {
            if (panel != null && !result.Contains(panel))
            {
                result.Add(panel);
            }
        }
        return result;
    }

    protected void PrepareDepth()
    {
        if (GetComponent<UIPanel>() == null)
        {
            gameObject.AddComponent<UIPanel>();
        }
        if (!shownPopups.Contains(this))
        {
            shownPopups.Add(this);
        }
        shown = true;

        // Worked example: another shown popup with base 10 and a highest own depth of 5 reaches
        // 15, so this popup gets base 25. With no other popup shown, top stays 0 and the base is
        // 10.
        int top = FirstDepth - DepthStep;
        foreach (IngamePopup popup in shownPopups)
        {
            if (popup != null && popup != this && popup.shown)
            {
                top = Math.Max(top, popup.baseDepth + popup.DepthRange());
            }
        }
        baseDepth = top + DepthStep;

        foreach (UIPanel panel in AllPanels())
        {
            SetPanelDepth(panel);
        }
    }

    protected void ApplyDepth(Transform target)
    {
        if (target == null)
        {
            return;
        }
        // For panels added under a target after showing: they are recorded in `panels` so a later
        // PrepareDepth covers them, then shifted by the current base.
        foreach (UIPanel panel in target.GetComponentsInChildren<UIPanel>(true))
        {
            if (!panels.Contains(panel))
            {
                panels.Add(panel);
            }
            SetPanelDepth(panel);
        }
    }

    private void SetPanelDepth(UIPanel panel)
    {
        if (panel == null)
        {
            return;
        }
        int own;
        if (!ownDepths.TryGetValue(panel, out own))
        {
            own = panel.depth;
            ownDepths[panel] = own;
        }
        // An own depth of 3 on base 25 gives a depth of 28.
        panel.depth = baseDepth + own;
    }

    /// <summary>
    /// The highest own depth among this popup's panels, or 0 if none; the next popup uses it to
    /// stay above this one.
    /// </summary>
    private int DepthRange()
    {
        int range = 0;
        foreach (KeyValuePair<UIPanel, int> pair in ownDepths)
        {
            range = Math.Max(range, pair.Value);
        }
        return range;
    }

    protected void DisableButtons()
    {
        foreach (UIButton button in GetComponentsInChildren<UIButton>(true))
        {
            // Only enabled controls whose nearest enclosing IngamePopup is this one are touched.
            // Popups nested inside keep their own controls.
            if (button.enabled && NGUITools.FindInParents<IngamePopup>(button.gameObject) == this)
            {
                button.enabled = false;
                disabledByPopup.Add(button);
            }
        }
        foreach (Collider collider in GetComponentsInChildren<Collider>(true))
        {
            if (collider.enabled && NGUITools.FindInParents<IngamePopup>(collider.gameObject) == this)
            {
                collider.enabled = false;
                disabledColliders.Add(collider);
            }
        }
    }

    protected void EnableButtons()
    {
        // Re-enables only what DisableButtons recorded, skips destroyed entries, and then forgets
        // all of them.
        foreach (Behaviour behaviour in disabledByPopup)
        {
            if (behaviour != null)
            {
                behaviour.enabled = true;
            }
        }
        disabledByPopup.Clear();
        foreach (Collider collider in disabledColliders)
        {
            if (collider != null)
            {
                collider.enabled = true;
            }
        }
        disabledColliders.Clear();
    }
}
