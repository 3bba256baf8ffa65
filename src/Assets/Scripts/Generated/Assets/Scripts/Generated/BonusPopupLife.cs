/*
 * Fills the label with the localized life gift text and amount; a null response shows 0 and logs a
 * message.
 */
using UnityEngine;

public  class BonusPopupLife : IngamePopup
{
	public UILabel PopupName ;
	
	public void SetBonus( BonusResponse bonusResponse )
	{
		if(bonusResponse != null)
			PopupName.text = string.Format( Localization.Localize("GiftGotLife"), bonusResponse.amount);		
		else
		{
			PopupName.text = string.Format( Localization.Localize("GiftGotLife"), 0);			
			Debug.Log("Null bonus response!");
		}
	}
}
