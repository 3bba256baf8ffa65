/*
 * Shows the integration service's partner share icon on this object's UISprite, rechecking on
 * Awake and on each enable, and deactivates the sprite's object when there is no service or the
 * name is empty.
 */
using UnityEngine;

public class SocialNetworkIcon : MonoBehaviour 
{
	UISprite uISprite;

	// Use this for initialization
	void Awake () 
	{
		uISprite = GetComponent<UISprite>();	
		UpdateIcon();
	}
	
	private void UpdateIcon()
	{
		string spriteName = string.Empty;
		if (Session.IntegrationServiceExists())
		{
			spriteName = Session.IntegrationService.GetPartnerShareIcon();
		}

		if (spriteName != string.Empty)
		{
		    Utils.SetSpriteName(uISprite.transform, spriteName);
		}
		else
		{
            NGUITools.SetActive(uISprite.gameObject, false);
		}
	}

	void OnEnable()
	{
		UpdateIcon();
	}
}
