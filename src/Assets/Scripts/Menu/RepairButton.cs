/*
 * Repair button used both in the equipment screen and inside an artifact popup. With no bound
 * artifact and nothing dragged, a click toggles a global Repair slot mode, in which clicking a
 * slot opens the repair popup for the dragged artifact. When an artifact is bound, or one is
 * dragged while Repair mode is off, a click or drop opens the repair popup directly.
 * UpdateSlotMode sets the highlight and shows the ruby price, and enables the button only when the
 * player can repair the item.
 */
using UnityEngine;

public class RepairButton : MonoBehaviour
{
	public UISprite backgroundSprite;
	public UISprite iconSprite;
	Artifact currentArtifact;
	internal ArtifactMenuPopup parentPopup;
	
	public UILabel buttonName;
	public UILabel buttonPrice;
	
	
	void Start()
	{
		// need to set Repair mode if globally it's Repair mode
		UpdateSlotMode();
	}
	
	/// <summary>
	/// The highlight shows only when nothing is bound and the global mode is Repair; the enabled
	/// state and price come from the bound artifact, or else the dragged one.
	/// </summary>
	internal void UpdateSlotMode()
	{
		if (currentArtifact==null)
		{
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Repair)
			{
				RepairModeOn();
			}
			else
			{
				RepairModeOff();
			}
		}
		else 
		{
			RepairModeOff();
		}
		
		//show buttonPrice and buttonName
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
				if (currentItem.CanRepair(Session.sessionPlayer))
				{
					Utils.SetEnabled(transform,true);
					// The price label shows the ruby cost followed by a "[ruby]" marker, and only
					// when CanRepair passes.
					buttonPrice.text = currentItem.GetRepairPriceRubies() + " [ruby]";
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
		UpdateSlotMode();
	}
	
	private void ShowPopup(Artifact item = null)
	{
		if (item==null)
		{
			
			item = StandartItemSlot.draggedArtifact;
		}
		
		// UpdatePopupAndCursor is passed as the callback so a parent popup can refresh after a
		// repair.
		GuiBase.OpenRepairPopup(item, UpdatePopupAndCursor, null);
	}
	
	private void UpdatePopupAndCursor()
	{
		if (parentPopup!=null)
		{
			parentPopup.RefreshData();
		}		
	}
	
	
	
	void OnClick()
	{
		// A dragged artifact opens the popup only outside Repair mode; in Repair mode the click
		// falls through and turns the mode off.
		if (currentArtifact != null || (StandartItemSlot.draggedArtifact != null && StandartItemSlot.SlotMode!=StandartItemSlot.ItemSlotMode.Repair))
		{
			if (currentArtifact == null)
			{
				Debug.Log("Repair artifact: "+StandartItemSlot.draggedArtifact.ArtifactKind);
				ShowPopup(null);
			}
			else
			{
				Debug.Log("Repair artifact: "+currentArtifact.ArtifactKind);
				ShowPopup(currentArtifact);
			}
		}
		else
		{
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Repair)
			{
				StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Menu;
				RepairModeOff();
			}
			else
			{
				StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Repair;
				// Stored as the mode action and called with no argument, so it repairs whatever
				// artifact is being dragged.
				StandartItemSlot.modeAction = delegate { 
					ShowPopup(null); 
				};
				RepairModeOn();
			}
		}
	}
	
	private void RepairModeOff()
	{
		backgroundSprite.spriteName = "flat-button-passive";
		iconSprite.spriteName = "repair-blue";
		iconSprite.MakePixelPerfect();
	}
	
	private void RepairModeOn()
	{
		
		backgroundSprite.spriteName = "flat-button-hover";
		
		iconSprite.spriteName = "repair-orange";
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
