// Stand-in for NGUI: UIToggle, a checkbox (value, click to flip) or, with a group number, a radio button.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    static readonly List<UIToggle> mActive = new List<UIToggle>();

    public int group;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone) Set(value);
        }
    }

    void OnEnable() { if (!mActive.Contains(this)) mActive.Add(this); }
    void OnDisable() { mActive.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick() { if (enabled) value = !value; }

    /// <summary>
    /// Only flips the state, unchecks group mates and runs onChange. NGUI's Set also fades its
    /// activeSprite and plays its activeAnimation; this stub has neither.
    /// </summary>
    void Set(bool state)
    {
        if (!mStarted) { mIsActive = state; startsActive = state; return; }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (UIToggle t in mActive.ToArray())
                if (t != this && t != null && t.group == group) t.Set(false);
        mIsActive = state;
        UIToggle before = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = before;
    }
}
