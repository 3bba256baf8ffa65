/*
 * Fills the popup label with the localized gold gift text and amount.
 */
using UnityEngine;

public  class BonusPopupGold : IngamePopup
{
	public UILabel PopupName ;
	
	public void SetBonus( BonusResponse bonusResponse )
	{
		PopupName.text = string.Format( Localization.Localize("GiftGotGold"), bonusResponse.amount);
	}
}
