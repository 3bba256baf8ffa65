/*
 * Equip/unequip button used both in the equipment screen and inside an artifact popup. With no
 * bound artifact it toggles a global Equip slot mode; in that mode clicking a slot runs Equip on
 * the dragged artifact. When an artifact is bound, or one is being dragged, a click or drop
 * toggles that artifact between equipped and unequipped. Both paths update the player model and
 * soft-save. They then mirror the change on screen by placing the artifact in a free equipment
 * slot or a free backpack slot.
 */
using UnityEngine;

public class EquipButton : MonoBehaviour
{
	public UISprite backgroundSprite;
	public UISprite iconSprite;
	public UILabel equipLabel;
	/// <summary>
	/// Slot the dragged artifact came from, remembered so it can redraw itself after a successful
	/// equip.
	/// </summary>
	StandartItemSlot CurrentSlot;
	/// <summary>
	/// Artifact bound by a popup; when null the button works on StandartItemSlot.draggedArtifact
	/// instead.
	/// </summary>
	Artifact currentArtifact;
	internal ArtifactMenuPopup parentPopup;
	
	public UILabel buttonName;
	public UILabel buttonPrice;
	
	
	void Start()
	{
		// need to set Equip mode if globally it's Equip mode
		UpdateSlotMode();
	}
	
	/// <summary>
	/// The highlight shows only when nothing is bound and the global mode is Equip; otherwise the
	/// label chooses Equip or Unequip. The button is enabled when the bound artifact, or else the
	/// dragged one, passes CanBeEquipped.
	/// </summary>
	internal void UpdateSlotMode()
	{
		if (currentArtifact==null)
		{
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Equip)
			{
				EquipModeOn();
			}
			else
			{
				EquipModeOff();
			}
		}
		else 
		{
			EquipModeOff();
		}
		
		if(buttonName!=null)
		{
			Artifact currentItem = currentArtifact;
			if(currentItem==null)
			{
				currentItem = StandartItemSlot.draggedArtifact;
			}
			
			// A 0.01 s tween effectively snaps the name and price labels into place.
			float time = 0.01f;
			
			TweenPosition tp1 = TweenPosition.Begin(buttonName.gameObject, time, new Vector2(0,27));
			tp1.from = new Vector2(0,-27);
			
			TweenPosition tp2 = TweenPosition.Begin(buttonPrice.gameObject, time, new Vector2(0,-27));
			tp2.from = new Vector2(0,27);
			
			TweenAlpha tw = TweenAlpha.Begin(buttonPrice.gameObject, time, 1);
			tw.from = 0;
			
			if(currentItem!=null)
			{
				
				if (currentItem.CanBeEquipped(Session.sessionPlayer))
				{
					Utils.SetEnabled(transform,true);
					buttonPrice.text = string.Empty;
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
	
	
	
	void OnClick()
	{
		// Acts on an artifact when one is bound or dragged; otherwise the click only toggles the
		// global mode.
		if (currentArtifact != null || StandartItemSlot.draggedArtifact != null)
		{
			if (currentArtifact == null)
			{
				Equip(null);
			}
			else 
			{
				Equip(currentArtifact);
				if (parentPopup!=null)
				{
					parentPopup.RefreshData();
				}
			}
			
			
			// SetArtifact(null) falls back to the dragged artifact, so in Equip mode the binding
			// follows the current drag.
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Equip)
			{
				Debug.Log("Setting artifact to nullll!");
				SetArtifact(null);
			}
		}
		else
		{
			if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Equip)
			{
				StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Menu;
				EquipModeOff();
			}
			else
			{
				StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Equip;
				// Stored as the mode action and called with no argument, so it acts on whatever
				// artifact is being dragged.
				StandartItemSlot.modeAction = delegate { 
					Equip();
				};
				EquipModeOn();
			}
		}
	}
	
	private void EquipModeOff()
	{
		Artifact artifact = currentArtifact;
		if (artifact==null)
		{
			artifact = StandartItemSlot.draggedArtifact;
		}

		
		
		backgroundSprite.spriteName = "flat-button-passive";
		
		if(artifact!=null)
		{
			
			// An artifact counts as equipped if the player reports it or if its current slot has a
			// real slot type; Equip uses the same test to pick its branch.
			if(Session.sessionPlayer.IsEquipped(artifact) || (artifact.CurrentSlot!=null && artifact.CurrentSlot.slot!=ArtifactSlot.None)){
				equipLabel.text = Localization.Localize("UnequipArtifact");
				iconSprite.spriteName = "unequip-blue";
			}
			else
			{
				equipLabel.text = Localization.Localize("EquipArtifact");
				iconSprite.spriteName = "equip-blue";
			}
		}
		else
		{
			equipLabel.text = Localization.Localize("EquipArtifact");
			iconSprite.spriteName = "equip-blue";
		}
		
		iconSprite.MakePixelPerfect();
	}
	
	private void EquipModeOn()
	{
		
		backgroundSprite.spriteName = "flat-button-hover";
		
		equipLabel.text = Localization.Localize("EquipArtifact");
		
		iconSprite.spriteName = "equip-blue";
		iconSprite.MakePixelPerfect();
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
	
	/// <summary>
	/// Toggles the artifact: unequipping moves it to a free backpack slot, while equipping puts it
	/// in the first free equipment slot of its type, but only if the player model accepts it.
	/// </summary>
	private void Equip(Artifact item = null)
	{
		if (item==null)
		{
			
			item = StandartItemSlot.draggedArtifact;
			if (item!=null)
			{
				CurrentSlot = item.CurrentSlot;
			}
		}
		
		// This local shadows the field, so the field keeps its value through the whole method.
		Artifact currentArtifact = item;
		
		if (currentArtifact == null)
		{
			Debug.Log("currentArtifact is null");
			return;
		}
		else
		{
			if (Session.sessionPlayer.IsEquipped(currentArtifact) || (currentArtifact.CurrentSlot!=null && currentArtifact.CurrentSlot.slot!=ArtifactSlot.None))
			{
				Debug.Log ("!Unequipping: "+currentArtifact);
				Session.sessionPlayer.UnequipArtifact(currentArtifact);
				Session.SoftSave();
				
				// Unequipping mirrors the change on screen by moving the artifact into the first
				// empty backpack slot.
				EquipmentScreen.UnequipArtifact(currentArtifact);
			}
			else
			{
				Debug.Log ("!Equipping: "+currentArtifact);
				// Screen slots change only after the player model accepts the equip; a rejection
				// opens the failure popup instead.
				if(Session.sessionPlayer.EquipArtifact(currentArtifact))
				{
					Session.SoftSave();
					
					EquipmentScreen es = FindObjectOfType(typeof(EquipmentScreen)) as EquipmentScreen;
					EquipmentSlot freeSlot = EquipmentScreen.GetFreeSlot(item.GetSlot());
					if (freeSlot!=null)
					{
						
						es.Equip(item,freeSlot);
						
						// Clearing the drag here ends the drag only when the artifact found a
						// visible slot.
						StandartItemSlot.SetDraggedArtifact(null);
						
					}
					else
					{
						Debug.Log("No place for visual enquip!!!");
					}
					
					if (CurrentSlot!=null)
					{
						// Redraws the source slot so it no longer shows the artifact that moved
						// out of it.
						CurrentSlot.UpdateArtifact();
					}
					
					EquipmentScreen.UpdateButtons();
				}
				else
				{
					Debug.Log("No place for equip!");
					GuiBase.ShowArtifactPopup(currentArtifact,null,ArtifactPopup.PopupType.ArtifactEquipFailed,Localization.Localize("EquipFailed"),Localization.Localize("EquipFailedDescr"),"equip-blue",false,false,null);
					if (parentPopup!=null)
					{
						parentPopup.RefreshData();
					}
				}
			}
		}
	}
	
	
	
	void OnDrop(GameObject go)
	{
		if (StandartItemSlot.draggedArtifact!=null)
		{
			Debug.Log ("ondrop"+StandartItemSlot.draggedArtifact.ArtifactKind);
			Equip();
		}
	}
}
