/*
 * Offers one exchange of a computed number of rubies for gold. Callers set the amount through
 * SetGold or SetRubies, which also refresh the labels. ManualStart wires the exchange button,
 * whose click converts rubiesExchange and then reports, calls onConvert, or opens the payment
 * window.
 */
using UnityEngine;

public class BuyGoldScreenNew : IngamePopup {	
	public GameObject exchangeButton;
	public UILabel rubyCount;
	public UILabel goldCount;
	public UISprite window;
	public UILabel descr;
	public UILabel ButtonLabel;
	public UISprite ButtonBack;
	public System.Action onConvert;
	private int rubiesExchange;
	private int goldExchange;
    
	protected override void ManualStart() {
		InitButtons();
	}
	
	private void SetLabels() {
		rubyCount.text = rubiesExchange +" [ruby]";
		goldCount.text = goldExchange +" [gold]";
		
		// The label text depends on onConvert, so set onConvert before calling SetGold or
		// SetRubies.
		if (onConvert == null) {
			Utils.Localize(ButtonLabel, "ExchangeRubies");
			Utils.SetButtonSize(ButtonBack, ButtonLabel, 40, 16);
		} else {
			Utils.Localize(ButtonLabel,"ExchangeRubiesAndBuy");
			Utils.SetButtonSize(ButtonBack, ButtonLabel, 40, 16);
		}
	}
	
	public void SetRubies(int rubies) {
		rubiesExchange = rubies;
		goldExchange = rubiesExchange*RubySetup.RubiesToGoldRatio;		
		
		SetLabels();
	}	
	
	internal void SetDescrKey(string descrKey) {
		// Only emptiness matters: any non-empty key shows the same localized description and grows
		// the window from 280 to 352.
		if (string.IsNullOrEmpty(descrKey)) {
			NGUITools.SetActive(descr.gameObject, false);
            window.height = 280;
		} else {
			NGUITools.SetActive(descr.gameObject, true);
            Utils.Localize(descr, "YouNeedMoreGoldDescr2");
            window.height = 352;
		}
	}
	
	public void SetGold(int goldPrice) {
		// Buys at least one gold's worth, rounded up to whole rubies: with a price of 250, 100
		// gold held and a ratio of 100, the shortfall of 150 gives Ceil(1.5) = 2 rubies for 200
		// gold.
		int goldCount = Mathf.Max(1, goldPrice - Session.Save.CurrentGold);			
		SetRubies((int)Mathf.Ceil(goldCount*1f/RubySetup.RubiesToGoldRatio));
	}		
	
	/// <summary>
	/// ManualStart passes no action, so the action branches stay idle when wired from there.
	/// </summary>
	void InitButtons(System.Action action = null) {
		UIEventListener.Get(exchangeButton).onClick = (go) => {
			if (Session.IntegrationService.ConvertRubies(rubiesExchange)) {				
				if (onConvert == null) {
					GuiBase.ShowSmallItemPopup("gold-icon", string.Format(Localization.Localize("GotGold"), rubiesExchange * RubySetup.RubiesToGoldRatio), () => {
						Close();
						if (action != null) {
							action();
						}
					});
					
				} else {
					onConvert.Invoke();
					Close();
					if (action != null) {
						action();
					}
				}
			} else {
				GuiBase.OpenPaymentWindow(null);
			}
		};
	}
}
