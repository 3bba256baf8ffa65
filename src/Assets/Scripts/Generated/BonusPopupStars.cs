/*
 * Fills the popup label with the localized stars gift text and the received amount.
 */
using UnityEngine;

public  class BonusPopupStars : IngamePopup
{
	
	public UILabel PopupName ;
	
	public void SetBonus( BonusResponse bonusResponse )
	{
		PopupName.text = string.Format( Localization.Localize("GiftGotStars"), bonusResponse.amount);
	}
}
