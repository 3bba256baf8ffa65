/*
 * Drives the hero experience bar and level display. UpdateData turns raw experience into a fill
 * fraction, animates the slider and XML sprite toward it, and then writes the level, experience
 * and skill-point text. Awake sets the hero face sprites. Depending on the game type, it either
 * hides the experience panel or makes the face open the level-up window.
 */
using UnityEngine;

// classes: EventDelegate, Session, TweenSliderValue, The, UISlider
public class ExpProgressListener : MonoBehaviour
{
    public GameObject expPanel;
    public GameObject facePanel;
    public UISprite HeroFace;
    public XmlSprite HeroFaceXml;
    public UISlider slider;
    public XmlSprite sliderXml;
    public XmlLabel ExpCur;
    public XmlLabel Skills;
    public XmlLabel Lvl;
    private static UIEventListener.VoidDelegate als;
    private static UIEventListener.VoidDelegate alu;

    public void UpdateData(float exp, float start, float end, int heroLevel, int skillPoints)
    {
        // Clamping start to exp keeps the fraction at 0 or above. For example, exp 150 with start
        // 100 and end 200 gives 0.5, while exp 80 with start 100 gives 0.
        start = Mathf.Min(start, exp);
        float newSliderValue = (exp - start) / (end - start);
        if (slider != null)
        {
            if (gameObject.activeSelf && expPanel.activeSelf)
            {
                // A lower target means the bar has wrapped into a new level. It fills to 1 in 0.25
                // s, then restarts from 0 and runs to the new value in 0.5 s.
                if (slider.value > newSliderValue)
                {
                    TweenSliderValue tsv = TweenSliderValue.Begin(slider.gameObject, 0.25f, 1.0f);
                    // Set with the one-shot flag replaces any earlier onFinished handlers, and
                    // this one runs once.
                    EventDelegate.Set(tsv.onFinished, delegate()
                    {
                        slider.value = 0;
                        TweenSliderValue.Begin(slider.gameObject, 0.5f, newSliderValue);
                    }, true);
                }
                else
                {
                    TweenSliderValue.Begin(slider.gameObject, 0.5f, (newSliderValue));
                }
            }
            else
            {
                // If the bar or its panel is inactive, the value is set directly without
                // animation.
                slider.value = newSliderValue;
            }
        }

        if (sliderXml != null)
        {
            if (gameObject.activeSelf && expPanel.activeSelf)
            {
                // The XML sprite follows the same wrap-around rule, using its fillAmount as the
                // current value.
                if (sliderXml.fillAmount > newSliderValue)
                {
                    TweenSliderValue tsv = TweenSliderValue.Begin(sliderXml.gameObject, 0.25f, 1.0f);
                    EventDelegate.Set(tsv.onFinished, delegate()
                    {
                        sliderXml.fillAmount = 0;
                        TweenSliderValue.Begin(sliderXml.gameObject, 0.5f, newSliderValue);
                    }, true);
                }
                else
                {
                    TweenSliderValue.Begin(sliderXml.gameObject, 0.5f, (newSliderValue));
                }
            }
            else
            {
                sliderXml.fillAmount = newSliderValue;
            }
        }
        
        if (Lvl != null)
        {
            Lvl.text = heroLevel.ToString();
            // Whether Lvl is present also decides whether ExpCur and Skills are written. The text
            // reads like 150/200 followed by the localized Xp word inside an NGUI colour tag.
            ExpCur.text = exp + "/" + end + " [AAAAAA]" + Localization.Localize("Xp") + "[-]";

            if (skillPoints > 0)
            {
                Skills.text = skillPoints.ToString();
            }
            else
            {
                Skills.text = string.Empty;
            }
        }
    }

    void Awake()
    {
        if (HeroFace != null)
        {
            HeroFace.spriteName = Session.sessionPlayer.HeroMonster + "-hero-face";
        }

        if (HeroFaceXml != null)
        {
            HeroFaceXml.spriteName = Session.sessionPlayer.HeroMonster + "-hero-face";
        }
        if (Skills != null)
        {
            UIEventListener.Get(Skills.transform.parent.gameObject).onClick = a =>
            {
                if (The.gameLogic != null)
                {
                    The.gameLogic.gui.ShowLevelupWindow();
                }
            };
        }
        // Outside campaigns, the experience panel is hidden and the face stops taking clicks. In
        // campaigns, clicking the face opens the level-up window.
        if (Session.GameType != GameType.Campaign)
        {
            if (expPanel != null)
            {

                NGUITools.SetActive(expPanel, false);
            }
            facePanel.collider.enabled = false;
        }
        else
        {
            UIEventListener.Get(facePanel.gameObject).onClick = a =>
            {
                if (The.gameLogic != null)
                {
                    The.gameLogic.gui.ShowLevelupWindow();
                }
            };
        }
          
    }
}
