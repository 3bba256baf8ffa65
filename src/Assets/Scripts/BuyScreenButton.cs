/*
 * Sets up one row of the ruby purchase list. Init places the row by its index, fills its ruby,
 * bonus and price labels from the integration service, and picks which highlight objects show.
 * SetAction makes a click report the row's item type. Rows start transparent so the owning screen
 * can fade them in.
 */
using System;
using UnityEngine;

public class BuyScreenButton : MonoBehaviour {
    private ItemType currentItemType;

    public void Init(ItemType itemType, int ii, float lowestRatio, int total) {
        currentItemType = itemType;
        gameObject.GetComponent<UIPanel>().alpha = 0;
        // Centres the rows 90 units apart around y 0: with total 4, index 0 sits at 135 and index
        // 3 at -135.
        transform.localPosition = new Vector3(0, -(ii - (total - 1) * 1.0f / 2) * 90, 0);

        var priceStr = Session.IntegrationService.GetItemPrice(currentItemType);
        var itemValueInt = IntegrationService.GetItemValue(currentItemType);
        var itemValueIntPure = IntegrationService.GetItemBaseValue(currentItemType);
        float itemValueFloat = Session.IntegrationService.GetItemPriceFloat(currentItemType);
        var itemValueBonus = IntegrationService.GetItemBonusValue(currentItemType);
        // With no price string, the numeric price is shown instead.
        if (priceStr == string.Empty) {
            priceStr = itemValueFloat.ToString();
        }

        var icon = transform.FindChild("PriceButton").FindChild("ButtonBack").FindChild("ButtonIcon").GetComponent<UISprite>();
        var lighter = transform.FindChild("Lighter").gameObject;
        var tween = transform.FindChild("DialogTweenBlue").gameObject;
        var tweenlast = transform.FindChild("DialogTweenRed").gameObject;
        var rubyCount = transform.FindChild("Money").GetComponent<UILabel>();
        var bonusButton = transform.FindChild("BonusButton");
        var bonusCount = bonusButton.FindChild("ButtonBack").FindChild("ButtonBackGlow").FindChild("BonusLabel").GetComponent<UILabel>();
        var priceCount = transform.FindChild("PriceButton").FindChild("ButtonBack").FindChild("ButtonLabel").GetComponent<UILabel>();

        // The main label always shows the base value; the bonus button appears only when there is
        // a bonus.
        if (itemValueBonus > 0) {
            NGUITools.SetActive(bonusButton.gameObject, true);
            rubyCount.text = itemValueIntPure + " [ruby]";
            bonusCount.text = "+" + itemValueBonus + " [ruby]";
        } else {
            NGUITools.SetActive(bonusButton.gameObject, false);
            rubyCount.text = itemValueIntPure + " [ruby]";
        }
        priceCount.text = priceStr;
        var component = "";
        if (Session.IntegrationServiceExists()) {
            component = Session.IntegrationService.GetPartnerCurrencyIcon();
        }
        Utils.SetSpriteName(icon.gameObject, component);
        // Only the 120-ruby pack gets the lighter and the blue tween.
        if (currentItemType == ItemType.purchase_120_rubies) {
            NGUITools.SetActive(lighter, true);
            NGUITools.SetActive(tween, true);
        } else {
            NGUITools.SetActive(lighter, false);
            NGUITools.SetActive(tween, false);
        }
        // The last row swaps the blue tween for the red one, even when it is the 120-ruby pack.
        if (total - 1 == ii) {
            NGUITools.SetActive(tween, false);
            NGUITools.SetActive(tweenlast, true);
        } else {
            NGUITools.SetActive(tweenlast, false);
        }
    }

    public void SetAction(System.Action<ItemType> action) {
        // Reads currentItemType at click time, so the click uses the value set by Init.
        UIEventListener.Get(gameObject).onClick = (go) => {
            action(currentItemType);
        };
    }
}
