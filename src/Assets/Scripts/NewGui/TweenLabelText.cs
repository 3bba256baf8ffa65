/*
 * Tweens a label's text as a counting integer. Each update lerps from the start value to the
 * target, rounds the result and writes it through the format string. Begin starts from the number
 * the label shows now.
 */
using UnityEngine;

public class TweenLabelText : UITweener
{
    public float from;
    public float to;
    public string format = "{0}";

    private UILabel label;

    private UILabel Label
    {
        get
        {
            if (label == null)
            {
                label = GetComponent<UILabel>();
            }
            return label;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        int current = Mathf.RoundToInt(Mathf.Lerp(from, to, factor));
        if (Label != null)
        {
            Label.text = string.IsNullOrEmpty(format) ? current.ToString() : string.Format(format, current);
        }
    }

    public static TweenLabelText Begin(GameObject go, float duration, int value)
    {
        TweenLabelText comp = UITweener.Begin<TweenLabelText>(go, duration);
        int current;
        UILabel target = go.GetComponent<UILabel>();
        // When there is no label, or its text is not a plain integer, the count starts from 0.
        comp.from = target != null && int.TryParse(target.text, out current) ? current : 0;
        comp.to = value;
        // A zero or negative duration jumps straight to the final value and stops the tween.
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
