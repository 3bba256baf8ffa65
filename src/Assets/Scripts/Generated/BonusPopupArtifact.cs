/*
 * Shows the artifact sprite named in the response and a localized text built from the localized
 * artifact name.
 */
using UnityEngine;

public  class BonusPopupArtifact : IngamePopup
{
	public UILabel PopupName ;
	public UISprite ArtifactTexture ;
	
	public void SetBonus( BonusResponse bonusResponse )
	{
		
		Debug.Log(bonusResponse);
		ArtifactTexture.spriteName = bonusResponse.name;
		
		PopupName.text = string.Format( Localization.Localize("GiftGotArtifact"), Localization.Localize(bonusResponse.name));
	}
}
