/*
 * Shows a grid of gold packs bought with rubies, one prefab button per entry in
 * RubySetup.GoldExchangeRates, matched by position. ManualStart fills the labels and hides every
 * button. AfterStartAnimation and the animButton click both run InitButtons, which fades and
 * slides the buttons in one after another. Click handlers (AddActions) and looping hover pulses
 * start only when the last fade ends, so a pack cannot be bought mid-animation. A click converts
 * rubies through the integration service, then reports the gold, hands off to onConvert, or opens
 * the payment window on failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuyGoldBigScreenNew : IngamePopup {

    public List<GameObject> buyGold;
    public GameObject animButton;
    public System.Action onConvert;
    private float delay = 0.1f;
    private float animTime = 0.3f;
    private UITweener.Method moveMethod = UITweener.Method.EaseOut;

    protected override void ManualStart() {
        int i = 0;
        // Rates pair with buttons by index, so buyGold needs at least as many entries as there are
        // rates or buyGold[i] throws; extra buttons keep their prefab text.
        foreach (GoldPackConfig pack in RubySetup.GoldExchangeRates) {
            GameObject button = buyGold[i];
            NGUITools.SetActive(button, false);
            button.transform.FindChild("Money").GetComponent<UILabel>().text = pack.Gold + " [gold]";
            int bonusGold = pack.GetBonusGold();
            // With no bonus the BonusLabel is left untouched and keeps whatever the prefab holds.
            if (bonusGold > 0) {
                button.transform.FindChild("BonusButton").FindChild("BonusLabel").GetComponent<UILabel>().text = "+" + bonusGold + " [gold]";
            }
            button.transform.FindChild("PriceButton").FindChild("ButtonLabel").GetComponent<UILabel>().text = pack.Ruby + " [ruby]";
            i++;
        }
        // False only in the editor outside play mode, so edit-time runs attach no listener.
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
        // Adds every button panel to the inherited panels list, so the base class's list covers
        // them when the popup closes.
        foreach (GameObject go in buyGold) {
            panels.Add(go.GetComponent<UIPanel>());
        }
    }

    void InitButtons() {
        if (Application.isPlaying || !Application.isEditor) {
            TweenAlpha tween = null;
            int i = 0;
            foreach (GameObject button in buyGold) {
                // Each button starts invisible at z -10 and tweens to its laid-out position and
                // full alpha over 0.3s, delayed 0.1s per index; with four buttons the last starts
                // at 0.3s and ends at 0.6s.
                button.GetComponent<UIPanel>().alpha = 0;
                NGUITools.SetActive(button, true);
                TweenPosition pos = TweenPosition.Begin(button, animTime, button.transform.localPosition);
                pos.from = new Vector3(0, 0, -10);
                pos.method = moveMethod;
                pos.delay = delay * i;
                TweenAlpha alp = TweenAlpha.Begin(button, animTime, 1);
                alp.from = 0;
                alp.delay = delay * i;
                // Keeps only the last alpha tween; all share one duration and it has the largest
                // delay, so it finishes last.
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
                            // Buttons whose tweenTarget is named ButtonLabel get no pulse; the
                            // others pulse with a start stagger of 0.07s per row index j.
                            if (b.tweenTarget.name!="ButtonLabel") {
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
        Debug.Log("AddActions");
        int i = 0;
        foreach (var pack in RubySetup.GoldExchangeRates) {
            // Handlers are assigned, not added, so repeated runs of InitButtons leave one click
            // handler per button.
            UIEventListener.Get(buyGold[i]).onClick = (go) => {
                BuyGoldForRubies(pack.Pack);
            };
            i++;
        }
    }

    /// <summary>
    /// Waits i*0.07s, then forever turns hover on for 0.3s and off for 3s, a 3.3s cycle that lasts
    /// until Unity stops the coroutine with its object.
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
    /// Same loop for UIButtonScale, with a 0.1s stagger and a 2s rest.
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

    private void BuyGoldForRubies(GoldPack goldKey) {
        // On success without onConvert, a popup reports the pack and gets Close as its callback;
        // with onConvert, the callback runs first and the screen closes at once. A failed
        // conversion opens the payment window and leaves this screen open.
        if (Session.IntegrationService.ConvertRubiesToGold(goldKey)) {
            if (onConvert == null) {
                GuiBase.ShowSmallItemPopup("gold-icon", string.Format(Localization.Localize("GotGold"), goldKey), Close);
            } else {
                onConvert.Invoke();
                Close();
            }
        } else {
            GuiBase.OpenPaymentWindow(null);
        }
    }
}
