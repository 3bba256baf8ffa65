/*
 * Tweens a slider's value, or a sprite's fill amount when there is no slider, between two values.
 * Begin starts from the current value and can attach a one-shot finish callback.
 */
using UnityEngine;

public class TweenSliderValue : UITweener
{
    public float from;
    public float to = 1f;

    private UISlider slider;
    private UISprite sprite;
    private bool cached;

    /// <summary>
    /// Looks the components up only once. The sprite is sought only when no slider is found, so a
    /// slider wins when both exist.
    /// </summary>
    private void Cache()
    {
        if (cached)
        {
            return;
        }
        cached = true;
        slider = GetComponent<UISlider>();
        if (slider == null)
        {
            sprite = GetComponent<UISprite>();
        }
    }

    public float value
    {
        get
        {
            Cache();
            if (slider != null)
            {
                return slider.value;
            }
            // With neither component, the value reads as 0 and writes are dropped.
            return sprite != null ? sprite.fillAmount : 0f;
        }
        set
        {
            Cache();
            if (slider != null)
            {
                slider.value = value;
            }
            else if (sprite != null)
            {
                sprite.fillAmount = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public static TweenSliderValue Begin(GameObject go, float duration, float sliderValue, EventDelegate.Callback onFinish = null)
    {
        TweenSliderValue comp = UITweener.Begin<TweenSliderValue>(go, duration);
        comp.from = comp.value;
        comp.to = sliderValue;
        if (onFinish != null)
        {
            EventDelegate.Add(comp.onFinished, onFinish, true);
        }
        // A zero or negative duration applies the target at once and stops the tween.
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
