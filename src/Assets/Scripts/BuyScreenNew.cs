/*
 * Builds and animates the ruby purchase list. ManualAwake clones ButtonPrefab once per pack
 * offered by the payment service and sizes MainPanel to fit. ManualStart hides the rows, and
 * InitButtons reveals them with staggered fade-and-slide tweens before starting looping hover
 * pulses. Each row's click is wired at creation and goes to BuyRuby, which starts a purchase
 * through the payment service, so rows are clickable even while animating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuyScreenNew : IngamePopup {

    public BuyScreenButton ButtonPrefab;
    public UISprite MainPanel;
    public List<BuyScreenButton> buyRubyButtonList;
    public GameObject animButton;
    public System.Action onConvert;
    private float delay = 0.1f;
    private float animTime = 0.3f;
    private UITweener.Method moveMethod = UITweener.Method.EaseOut;

    protected override void ManualAwake() {
        // Without both services no rows are built and the list stays empty.
        if (Session.IntegrationServiceExists() && Session.PaymentServiceExists()) { } else {
            return;
        }
        // A list that is already filled, for example in the inspector, is used as is.
        if (buyRubyButtonList.Count == 0) {


            ItemType[] packs = Session.IntegrationService.paymentService.ListAvailableRubiesPacks();
            int k = 0;
            float lowestRatio = float.MaxValue;

            // lowestRatio is the smallest value-per-price among the packs: packs of 10 for 1.0 and
            // 120 for 10.0 give 10 and 12, so 10.
            foreach (var pack in packs) {
                lowestRatio = System.Math.Min(lowestRatio, IntegrationService.GetItemValue(pack) / Session.IntegrationService.GetItemPriceFloat(pack));
            }

            foreach (var pack in packs) {
                // Clones are parented beside the prefab, which is then hidden so only the clones
                // show.
                BuyScreenButton button = NGUITools.AddChild(ButtonPrefab.transform.parent.gameObject, ButtonPrefab.gameObject).GetComponent<BuyScreenButton>();
                buyRubyButtonList.Add(button);
                NGUITools.SetActive(button.gameObject, true);
                button.Init(pack, k, lowestRatio, packs.Length);
                button.SetAction(BuyRuby);
                k++;
            }
            NGUITools.SetActive(ButtonPrefab.gameObject, false);
            // The panel grows 90 per row, the same step BuyScreenButton uses: four packs give 480.
            MainPanel.height = 120 + k * 90;
        }
    }

    protected override void ManualStart() {
        foreach (BuyScreenButton go in buyRubyButtonList) {
            NGUITools.SetActive(go.gameObject, false);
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

    void InitButtons() {
        // Reuses ManualStart to hide all rows and rebind animButton before the reveal restarts.
        ManualStart();
        if (Application.isPlaying || !Application.isEditor) {
            TweenAlpha tween = null;
            int i = 0;
            foreach (BuyScreenButton go in buyRubyButtonList) {
                NGUITools.SetActive(go.gameObject, true);
                // Rows are activated before alpha is zeroed; the tween then fades each one in from
                // 0 over 0.3s, delayed 0.1s per index.
                go.GetComponent<UIPanel>().alpha = 0;
                TweenPosition pos = TweenPosition.Begin(go.gameObject, animTime, go.transform.localPosition);
                pos.from = new Vector3(0, 0, -10);
                pos.method = moveMethod;
                pos.delay = delay * i;
                TweenAlpha alp = TweenAlpha.Begin(go.gameObject, animTime, 1);
                alp.from = 0;
                alp.delay = delay * i;
                // The last alpha tween has the largest delay and finishes last, so it starts the
                // hover pulses.
                tween = alp;
                i++;
            }

            if (tween != null) {
                EventDelegate.Set(tween.onFinished, delegate {
                    int j = 0;
                    foreach (BuyScreenButton go in buyRubyButtonList) {
                        List<UIButton> buttons = new List<UIButton>(go.GetComponents<UIButton>());
                        foreach (UIButton b in buttons) {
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

    private void BuyRuby(ItemType type)
    {
        // Both branches start the same purchase; the screen closes only when real-money purchase
        // is not disabled for the current partner.
        if (PartnerSetup.CurrentPartnerConfig.RealMoneyPurchaseDisabled)
        {
            Session.IntegrationService.PaymentService.Purchase(type);
        }
        else
        {
            Session.IntegrationService.PaymentService.Purchase(type);
            Close();
        }
    }

}
