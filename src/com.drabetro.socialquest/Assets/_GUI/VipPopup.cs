/*
 * A popup offering the premium account and a friend invite. SetText writes the localized price
 * into the buy button label. ManualStart wires each button to its integration-service call,
 * followed by Close.
 */
using System;
using UnityEngine;

public class VipPopup : IngamePopup {

	public UIButton VipButton;
	public UIButton InviteFriendsButton;
	public UILabel vipButtonLabel;

	internal void SetText() {
		// The localized "BuyVipForRuby" text is used as a format string, with the premium account
		// price filling its placeholder.
		vipButtonLabel.text = String.Format(Localization.Localize("BuyVipForRuby"), Session.IntegrationService.GetItemPrice(ItemType.premium_account));

    }

	protected override void ManualStart() {
		UIEventListener.Get(InviteFriendsButton.gameObject).onClick = delegate(GameObject go) {
			Session.IntegrationService.InviteFriends();
			Close();
		};

		UIEventListener.Get(VipButton.gameObject).onClick = delegate(GameObject go) {
			Session.IntegrationService.PaymentService.Purchase(ItemType.premium_account);
			Close();
		};

    }
}
