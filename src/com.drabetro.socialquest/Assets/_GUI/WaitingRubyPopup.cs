/*
 * Waits for rubies to arrive. SetRubies records a starting count, and each UpdateResources call
 * compares the current count against it. On a gain, it announces the difference and closes.
 */
using System;
using UnityEngine;

public class WaitingRubyPopup : IngamePopup {
	public UIButton BackToShop;

	int rubyCount;

	public void SetRubies(int get) {
		rubyCount = get;
	}

	protected override void ManualStart() {
		// Logs an error every time this popup starts.
		Debug.LogError("WaitingRubyPopup is used without editing? Ask Morgan!");
		UIEventListener.Get(BackToShop.gameObject).onClick = delegate(GameObject go) {
			Close();
			// Closes this popup first, then opens the payment window.
			GuiBase.OpenPaymentWindow(null);
		};
	}

	public void UpdateResources() {
		int rubyNow = Session.IntegrationService.Get(WealthType.RUBIES);

		// With a baseline of 10 and 25 rubies now, got is 15 and a popup reports 15. A difference
		// of zero or less leaves the popup open.
		int got = rubyNow - rubyCount;
		if (got > 0) {
			GuiBase.ShowSmallItemPopup("ruby-icon", String.Format(Localization.Localize("GotRubies"), got));
			Close();
		}
	}
}
