/*
 * Sell button used both in the equipment screen and inside an artifact popup. With no bound
 * artifact and nothing dragged, a click toggles a global Sell slot mode, in which clicking a slot
 * opens the sell popup for the dragged artifact. When an artifact is bound, or one is dragged
 * while Sell mode is off, a click or drop opens the sell popup directly. updateSlotMode highlights
 * the button, shows the gold price and enables the button only when the player can sell the item.
 */
using UnityEngine;

public class SellButton : MonoBehaviour
{
	public UISprite backgroundSprite;
	public UISprite iconSprite;
	Artifact currentArtifact;
	internal ArtifactMenuPopup parentPopup;
	
	public UILabel buttonName;
	public UILabel buttonPrice;
	
	static System.Action anx;
	void Start()
	{
		// need to set Sell mode if globally it's Sell mode
		updateSlotMode();
	}
	
	/// <summary>
	/// The highlight shows only when nothing is bound and the global mode is Sell; the enabled
	/// state and the gold price come from the bound artifact, or else the dragged one.
	/// </summary>
	internal void updateSlotMode()
	{
		if (currentArtifact==null)
		{
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Sell)
			{
				SellModeOn();
			}
			else
			{
				SellModeOff();
			}
		}
		else 
		{
			SellModeOff();
		}
		
		if(buttonName!=null)
		{
			Artifact currentItem = currentArtifact;
			if(currentItem==null)
			{
				currentItem = StandartItemSlot.draggedArtifact;
			}
			
			float time = 0.01f;
			
			TweenPosition tp1 = TweenPosition.Begin(buttonName.gameObject, time, new Vector2(0,27));
			tp1.from = new Vector2(0,-27);
			
			TweenPosition tp2 = TweenPosition.Begin(buttonPrice.gameObject, time, new Vector2(0,-27));
			tp2.from = new Vector2(0,27);
			
			TweenAlpha tw = TweenAlpha.Begin(buttonPrice.gameObject, time, 1);
			tw.from = 0;
			
			if(currentItem!=null)
			{
				
				if (currentItem.CanSell(Session.sessionPlayer))
				{
					Utils.SetEnabled(transform,true);
					buttonPrice.text = currentItem.GetSellPrice() + " [gold]";
				}
				else
				{
					Utils.SetEnabled(transform,false);
					buttonPrice.text = string.Empty;
				}
			}
			else
			{
				buttonPrice.text = string.Empty;
			}
		}
	}
	
	internal void SetArtifact(Artifact item = null)
	{
		currentArtifact = item;
		if (item==null)
		{
			currentArtifact = StandartItemSlot.draggedArtifact;
		}
		updateSlotMode();
	}
	
	/// <summary>
	/// Falls back to the dragged artifact and does nothing when neither is set; the callback passed
	/// to the popup updates the cursor.
	/// </summary>
	private void ShowPopup(Artifact item = null)
	{
		if (item==null)
		{
			
			item = StandartItemSlot.draggedArtifact;
		}
		if(item!=null)
		{
			GuiBase.OpenSellPopup(item, delegate { StandartItemSlot.UpdateCursor(false); });
		}
	}
	
	void OnClick()
	{
		// A dragged artifact opens the popup only outside Sell mode; in Sell mode the click falls
		// through and turns the mode off.
		if (currentArtifact != null || (StandartItemSlot.draggedArtifact != null && StandartItemSlot.SlotMode!=StandartItemSlot.ItemSlotMode.Sell))
		{
			if (currentArtifact == null)
			{
				ShowPopup(null);
			}
			else
			{
				ShowPopup(currentArtifact);
				// When bound to a popup's artifact, that popup is closed once the sell popup
				// opens.
				parentPopup.Close();
				
			}
		}
		else
		{
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Sell)
			{
				StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Menu;
				SellModeOff();
			}
			else
			{
				StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Sell;
				// Stored as the mode action and called with no argument, so it sells whatever
				// artifact is being dragged.
				StandartItemSlot.modeAction = delegate { 
					ShowPopup(null); 
				};
				SellModeOn();
			}
		}
	}
	
	private void SellModeOff()
	{
		backgroundSprite.spriteName = "flat-button-passive";
		iconSprite.spriteName = "gold-icon";
		iconSprite.MakePixelPerfect();
	}
	
	private void SellModeOn()
	{
		
		backgroundSprite.spriteName = "flat-button-hover";
		iconSprite.spriteName = "gold-icon";
		iconSprite.MakePixelPerfect();
	}
	
	void OnDrop(GameObject go)
	{
		if (StandartItemSlot.draggedArtifact!=null)
		{
			Debug.Log ("ondrop"+StandartItemSlot.draggedArtifact.ArtifactKind);
			ShowPopup();
		}
	}
}
