/*
 * Fills the popup label with the localized ruby gift text and amount.
 */
using UnityEngine;

public  class BonusPopupRuby : IngamePopup
{
	
	public UILabel PopupName ;
	
	public void SetBonus( BonusResponse bonusResponse )
	{
		PopupName.text = string.Format( Localization.Localize("GiftGotRuby"), bonusResponse.amount);
	}
}
