/*
 * Lays out the equipment screen from the player's artifacts and keeps a table of what sits in each
 * equipment slot. ShowArtifacts numbers the EquipmentSlots in the scene per slot type and rebuilds
 * and clears the backpack. It then places each equipped artifact in a free equipment slot and each
 * unequipped artifact of the player's race in the next backpack slot. Replace is the single point
 * that changes an equipment slot: it updates the player model, soft-saves, records the artifact in
 * mItems and sets it on the visible slot. Static helpers refresh every action button and slot
 * found in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EquipmentScreen : MonoBehaviour
{
	/// <summary>
	/// One array per slot type, sized by ArtifactsSetup.SlotCount and indexed by an EquipmentSlot's
	/// slotNumber.
	/// </summary>
	internal Dictionary<ArtifactSlot, Artifact[]> mItems;
	
	public Backpack backpack;
	
	public GameObject smallMenu;
	
	
	internal void ShowArtifacts()
	{
		mItems = new Dictionary<ArtifactSlot, Artifact[]>();
		Dictionary<ArtifactSlot, int> SlotNumbers = new Dictionary<ArtifactSlot, int>();

		StandartItemSlot.equipmentScreen = this;
		// Every enum value gets a counter, but _LastDoNotUse gets no array.
		foreach (ArtifactSlot vSlot in Enum.GetValues(typeof(ArtifactSlot)))
		{
			if (!SlotNumbers.ContainsKey(vSlot))
			{SlotNumbers[vSlot]=0;}
			if (!mItems.ContainsKey(vSlot) && vSlot!=ArtifactSlot._LastDoNotUse)
			{mItems[vSlot] = new Artifact[ArtifactsSetup.SlotCount[vSlot]];}
		}
		//equipment screen build by prefabs now

		foreach (EquipmentSlot es in FindObjectsOfType(typeof(EquipmentSlot)) as EquipmentSlot[])
		{
			es.slotNumber = SlotNumbers[es.slot];
			SlotNumbers[es.slot]++;
		}
		
		// The backpack is rebuilt before anything is placed, so artifacts go into a fresh slot
		// list.
		backpack.clearStorageSlots();
		
		foreach (EquipmentSlot es in FindObjectsOfType(typeof(EquipmentSlot)) as EquipmentSlot[])
		{
			es.reset();
		}
		
		if (Backpack.storageSlots != null)
		{
			foreach (StorageSlot storageSlot in Backpack.storageSlots)
			{
				if (storageSlot.artifact != null)
				{
					Debug.Log("To null " + storageSlot.artifact.ArtifactKind);
				}
				storageSlot.reset();
			}
		}
		
		// Iterates over a copy so the player's collection can change while artifacts are placed.
		Dictionary<int, Artifact> artifactsCopy = new Dictionary<int, Artifact>(Session.sessionPlayer.Artifacts);
		
		// Backpack positions are handed out in order; once they run past capacity,
		// Backpack.Replace returns the artifact without placing it.
		int backpackPosition = 0;
		foreach (KeyValuePair<int, Artifact> kvp in artifactsCopy)
		{
			Artifact artifact = kvp.Value;
			
			if(Session.sessionPlayer.IsEquipped(artifact))
			{
				EquipmentSlot freeSlot = GetFreeSlot(artifact.GetSlot());
				if(freeSlot!=null)
				{
					Equip(kvp.Value,freeSlot);
				}
				else
				{
					Debug.Log("No place for enquip!!!");
				}
			}
			else
			{
				
				if (Session.sessionPlayer.IsArtifactsFitsRace(artifact))
				{
					backpack.Replace(backpackPosition,kvp.Value);
					backpackPosition++;
				}
			}
		}
		
		// Called with instant true, so with no artifact being dragged the small menu is hidden at
		// once rather than animated.
		ToggleSmallButtonPanel(true);
	}
	
	/// <summary>
	/// Returns the first empty slot of the given type in FindObjectsOfType order, or null when all
	/// are full.
	/// </summary>
	internal static EquipmentSlot GetFreeSlot(ArtifactSlot slot)
	{
		foreach (EquipmentSlot es in FindObjectsOfType(typeof(EquipmentSlot)) as EquipmentSlot[])
		{
			if (es.slot == slot && es.artifact == null)
			{
				return es;
			}
		}
		return null;
	}
	
	void Start()
	{
		ShowArtifacts();
	}
	
	/// <summary>
	/// Returns what the caller should hold afterwards: the item itself if it is rejected, otherwise
	/// the artifact it displaced (null if the slot was empty). A null item empties the slot.
	/// </summary>
	public Artifact Replace(EquipmentSlot equipmentSlot, ArtifactSlot slot, int slotNumber, Artifact item)
	{
		ArtifactKind artifactKind = (item != null) ? item.ArtifactKind : ArtifactKind.None;
		if (slot != ArtifactSlot.None)
		{
			// An item whose own slot type differs from the target is refused and handed back
			// unchanged.
			if (artifactKind != ArtifactKind.None && item.GetSlot() != slot)
			{
				return item;
			}
			Artifact previousModel = mItems[slot][slotNumber];
			
			if (previousModel != null)
			{
				Session.sessionPlayer.UnequipArtifact(previousModel);
				Session.SoftSave();
			}
			
			// Skips equipping an item the player already has equipped, as happens when
			// ShowArtifacts lays out saved equipment.
			if (item != null && !Session.sessionPlayer.IsEquipped(item))
			{
				Session.sessionPlayer.EquipArtifact(item);
				Session.SoftSave();
			}
			
			mItems[slot][slotNumber] = item;
			equipmentSlot.SetArtifact(item);
			
			
			if (previousModel!=null)
			{
				Debug.Log("Picking:" + previousModel.ArtifactKind);
			}
			return previousModel;
		}
		else
		{
			if (item != null)
			{
				Debug.LogWarning("Can't equip \"" + item.ArtifactKind + "\" because it doesn't specify an item slot");
			}
		}
		return item;
	}
	
	/// <summary>
	/// Uses the item's own slot type with the given slot's number, so Replace accepts the item when
	/// the two types match.
	/// </summary>
	public Artifact Equip(Artifact item, EquipmentSlot equipmentSlot)
	{
		if (item != null)
		{
			ArtifactSlot realSlot = item.GetSlot();
			return Replace(equipmentSlot,realSlot, equipmentSlot.slotNumber,item);
		}
		return item;
	}
	
	public Artifact Unequip(Artifact item, EquipmentSlot equipmentSlot)
	{
		if (item != null)
		{
			ArtifactKind artifactKind = item.ArtifactKind;
			ArtifactSlot realSlot = item.GetSlot();
			if (artifactKind != ArtifactKind.None)
			{
				Debug.Log("Unequip");
				Debug.Log(artifactKind + " << " + realSlot + "Auto!");
				
				// Passing null empties the slot and returns the artifact that was in it.
				return Replace (equipmentSlot, realSlot, equipmentSlot.slotNumber, null);
			}
		}
		return item;
	}
	
	
	
	public Artifact GetItem(ArtifactSlot slot, int slotNumber)
	{
		// Returns null for slot None, before ShowArtifacts has built the table, or for a number
		// past the array; negative numbers are not checked.
		if (slot != ArtifactSlot.None && mItems != null && mItems.ContainsKey(slot) && slotNumber < mItems[slot].Length)
		{
			return mItems[slot][slotNumber];
		}
		
		return null;
	}

	internal static void UpdateButtons()
	{
		foreach (RepairButton rb in FindObjectsOfType(typeof(RepairButton)) as RepairButton[])
		{
			rb.UpdateSlotMode();
		}

		foreach (SharpenButton sb in FindObjectsOfType(typeof(SharpenButton)) as SharpenButton[])
		{
			sb.UpdateSlotMode();
		}
		
		foreach (SellButton sb in FindObjectsOfType(typeof(SellButton)) as SellButton[])
		{
			sb.updateSlotMode();
		}
		foreach (EquipButton sb in FindObjectsOfType(typeof(EquipButton)) as EquipButton[])
		{
			sb.UpdateSlotMode();
		}
	}
	
	
	internal static void UpdateSlots()
	{
		foreach (StandartItemSlot sis in FindObjectsOfType(typeof(StandartItemSlot)) as StandartItemSlot[])
		{
			sis.UpdateArtifact();
		}
		
		UpdateButtons();
	}

	
	
	/// <summary>
	/// The small button panel slides in and fades up while an artifact is dragged; otherwise it
	/// hides, instantly or over 0.2 s.
	/// </summary>
	public void ToggleSmallButtonPanel(bool instant = false)
	{
		UpdateButtons();
		float time = 0.2f;
		if (StandartItemSlot.draggedArtifact == null)
		{
			if (instant)
			{
				smallMenu.GetComponent<UIPanel>().alpha = 0f;
			}
			else
			{
				TweenPosition tp = TweenPosition.Begin(smallMenu, time, new Vector3(0,-300));
				TweenAlpha tw = TweenAlpha.Begin(smallMenu, time, 0);
				
			}
		}
		else
		{
			
			TweenPosition tp = TweenPosition.Begin(smallMenu, time, new Vector3(0,-320));
			tp.from = new Vector3(0,-340);
			TweenAlpha tw = TweenAlpha.Begin(smallMenu, time, 1);
			tw.from = 0;
		}
	}
	
	
	/// <summary>
	/// Puts the artifact in the first empty backpack slot and refreshes the buttons; if the
	/// backpack is full it only logs.
	/// </summary>
	public static void UnequipArtifact(Artifact artifact)
	{
		StorageSlot UnequippedSlot = Backpack.GetFreeSlot();
		if (UnequippedSlot!=null)
		{
			UnequippedSlot.SetArtifact(artifact);
		}
		else
		{
			Debug.Log("No place for Unequip!!!");
		}
		UpdateButtons();
	}
}
