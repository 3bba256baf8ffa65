/*
 * Tweens a UILabel's vertical line spacing. OnUpdate blends from and to by the tween factor and
 * writes the result through value, which finds the label on first use and applies only the y part,
 * rounded to a whole number. Begin starts the tween from the label's current spacing.
 */
using UnityEngine;

public class TweenLabelSpacing : UITweener
{
    public Vector2 from;
    public Vector2 to;
    public bool steeperCurves;

    private UILabel label;

    public Vector2 value
    {
        get
        {
            if (label == null)
            {
                label = GetComponent<UILabel>();
            }
            return label != null ? new Vector2(to.x, label.spacingY) : Vector2.zero;
        }
        set
        {
            if (label == null)
            {
                label = GetComponent<UILabel>();
            }
            if (label != null)
            {
                label.spacingY = Mathf.RoundToInt(value.y);
                label.MarkAsChanged();
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (steeperCurves)
        {
            // Squaring leaves 0 and 1 unchanged but slows the start: at factor 0.5 the blend is
            // only a quarter of the way from from to to.
            factor = factor * factor;
        }
        value = from * (1f - factor) + to * factor;
    }

    public static TweenLabelSpacing Begin(UILabel label, float duration, Vector2 spacing)
    {
        TweenLabelSpacing comp = UITweener.Begin<TweenLabelSpacing>(label.gameObject, duration);
        comp.from = comp.value;
        comp.to = spacing;
        // With a duration of zero or less, the label jumps straight to the target spacing and the
        // tween is switched off.
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
