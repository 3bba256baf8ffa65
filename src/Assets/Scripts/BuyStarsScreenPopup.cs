/*
 * Lists star packs bought with rubies. ManualStart fills the labels of every second button from
 * RubySetup.StarsExchangeRates at the same index and hides all buttons. InitButtons runs after the
 * opening animation or on an animButton click and fades every button in with a stagger. When the
 * last fade ends, it wires clicks through AddActions and starts looping hover pulses. A click
 * converts rubies to stars with bonus for that pack's key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuyStarsScreenPopup : IngamePopup {

    public List<GameObject> buyGold;
    public GameObject animButton;
    public System.Action onConvert;
    private float delay = 0.1f;
    private float animTime = 0.3f;
    private UITweener.Method moveMethod = UITweener.Method.EaseOut;

    protected override void ManualStart() {
        // Only even indices are filled, using the rate at the same index, so StarsExchangeRates
        // must reach the last even index of buyGold; odd buttons keep their prefab content.
        for (int i = 0; i < buyGold.Count; i += 2) {
            GameObject button = buyGold[i];
            var pack = RubySetup.StarsExchangeRates[i];
            NGUITools.SetActive(button, false);

            // The bonus is the key minus the stars the ruby price buys, using integer division:
            // with key 120, 100 rubies and a ratio of 1, the bonus is 20 and the base is 100.
            int starPrice = pack.Key - pack.Value / RubySetup.StarToRubyRatio;
            int starCount = pack.Key - (starPrice > 0 ? starPrice : 0);
            // A bonus of zero or less becomes 1 and the base drops to match: key 10 at 10 rubies
            // gives a base of 9 and a bonus of 1.
            if (starPrice <= 0) {
                starCount += starPrice - 1;
                starPrice = 1;
            }
            var bonusButton = button.transform.FindChild("BonusButton");
            if (bonusButton != null) {
                // After the clamp the bonus is at least 1, so an existing BonusButton always gets
                // a label.
                if (starPrice > 0) {
                    bonusButton.FindChild("BonusLabel").GetComponent<UILabel>().text = "+" + starPrice + " [star]";
                } else {
                    NGUITools.SetActive(bonusButton.gameObject, false);
                }
            } else {
                // Rows without a bonus button show base plus bonus as one count, which equals the
                // key in both examples above.
                starCount += starPrice;
            }
            button.transform.FindChild("Money").GetComponent<UILabel>().text = starCount + " [star]";
            // The price label shows the pack's ruby cost.
            button.transform.FindChild("PriceButton").FindChild("ButtonLabel").GetComponent<UILabel>().text = pack.Value + " [ruby]";
        }
        if (Application.isPlaying || !Application.isEditor) {
            UIEventListener.Get(animButton).onClick = (go) => {
                InitButtons();
            };
        }
    }

    protected override void AfterStartAnimation() {
        InitButtons();
    }

    protected override void BeforeClose() {
        foreach (GameObject go in buyGold) {
            panels.Add(go.GetComponent<UIPanel>());
        }
    }

    void InitButtons() {
        if (Application.isPlaying || !Application.isEditor) {
            TweenAlpha tween = null;
            int i = 0;
            Debug.Log(buyGold);
            foreach (GameObject button in buyGold) {
                button.GetComponent<UIPanel>().alpha = 0;
                NGUITools.SetActive(button, true);
                TweenPosition pos = TweenPosition.Begin(button, animTime, button.transform.localPosition);
                pos.from = new Vector3(0, 0, -10);
                pos.method = moveMethod;
                pos.delay = delay * i;
                TweenAlpha alp = TweenAlpha.Begin(button, animTime, 1);
                alp.from = 0;
                alp.delay = delay * i;
                tween = alp;
                i++;
            }

            if (tween != null) {
                EventDelegate.Set(tween.onFinished, delegate {
                    int j = 0;
                    AddActions();
                    foreach (GameObject button in buyGold) {
                        List<UIButton> buttons = new List<UIButton>(button.GetComponents<UIButton>());
                        foreach (UIButton b in buttons) {
                            if (b.tweenTarget.name != "ButtonLabel") {
                                StartCoroutine(HoverAnimation(b, j));
                            }
                        }
                        j++;
                    }
                }, true);
            }

        }

    }

    void AddActions() {
        // Handlers go on the same even-indexed buttons; key is declared inside the loop, so each
        // closure keeps its own pack's key.
        for (int i = 0; i < buyGold.Count; i += 2) {
            GameObject button = buyGold[i];
            int key = RubySetup.StarsExchangeRates[i].Key;
            UIEventListener.Get(button).onClick = (go) => {
                BuyStarsForRubies(key);
            };
        }
    }

    /// <summary>
    /// Waits i*0.07s, then turns hover on for 0.3s and off for 3s, repeating until the coroutine is
    /// stopped.
    /// </summary>
    IEnumerator HoverAnimation(UIButton button2, int i) {
        yield return new WaitForSeconds(i * 0.07f);
        while (true) {
            button2.OnHover(true);
            yield return new WaitForSeconds(0.3f);
            button2.OnHover(false);
            yield return new WaitForSeconds(3f);
        }
    }

    /// <summary>
    /// UIButtonScale variant with a 0.1s stagger and a 2s rest.
    /// </summary>
    IEnumerator HoverAnimation(UIButtonScale button2, int i) {
        yield return new WaitForSeconds(i * 0.1f);
        while (true) {
            button2.OnHover(true);
            yield return new WaitForSeconds(0.3f);
            button2.OnHover(false);
            yield return new WaitForSeconds(2f);
        }
    }

    private void BuyStarsForRubies(int starsKey) {
        // On success without onConvert, a popup reports starsKey and gets Close as its callback;
        // otherwise onConvert runs and the popup closes. A failed conversion opens the payment
        // window.
        if (Session.IntegrationService.ConvertRubiestoStarsWithBonus(starsKey)) {
            if (onConvert == null) {
                GuiBase.ShowSmallItemPopup("star-icon", string.Format(Localization.Localize("GotStars"), starsKey), Close);
            } else {
                onConvert.Invoke();
                Close();
            }
        } else {
            GuiBase.OpenPaymentWindow(null);
        }
    }
}
