/*
 * Builds and tracks the backpack's grid of storage slots and swaps artifacts in and out of them.
 * Awake sets the capacity to rows times columns and then calls clearStorageSlots. That method
 * fills the static slot list either from StorageSlot children already under this object or by
 * cloning the template into a grid and scaling the background to fit. Replace by number finds the
 * slot with that assigned slotNumber and passes it to the slot-based Replace, which returns the
 * artifact it displaced. GetFreeSlot is static and scans the shared list, so it sees the slots of
 * whichever Backpack filled the list last.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Backpack : MonoBehaviour
{
	public GameObject template;
	public UIWidget background;

	/// <summary>
	/// Default only; Awake overwrites it with maxRows * maxColumns, for example 4 * 4 = 16.
	/// </summary>
	internal int maxItemCount = 8;
	public int maxRows = 4;
	public int maxColumns = 4;
	public int spacing = 128;
	public int padding = 10;

	
	/// <summary>
	/// Static, so every Backpack and every static caller share one list.
	/// </summary>
	internal static List<StorageSlot> storageSlots = new List<StorageSlot>();
	
	
	void Awake()
	{
		maxItemCount = maxRows * maxColumns;
		clearStorageSlots();
	}
		
	public Artifact Replace(int slotNumber, Artifact item)
	{
		// Numbers at or above capacity change nothing and hand the item back to the caller.
		if(slotNumber < maxItemCount)
		{
			StorageSlot slot = GetStorageSlot(slotNumber);
			return Replace((StandartItemSlot)slot, item);
		}
		return item;
	}
	
	public Artifact Replace(StandartItemSlot slot, Artifact item)
	{
		
		// Read before SetArtifact overwrites it, so the caller gets the displaced artifact back.
		Artifact previousArtifact = slot.artifact;
		
		
		slot.SetArtifact(item);
		
		return previousArtifact;
	}
	
	private StorageSlot GetStorageSlot(int slotNumber)
	{
		foreach (StorageSlot slot in storageSlots)
		{
			if (slot.slotNumber==slotNumber)
			{
				return slot;
			}
		}
		return null;
	}
	
	internal static StorageSlot GetFreeSlot()
	{
		foreach (StorageSlot slot in storageSlots)
		{
			if (slot.artifact==null)
			{
				return slot;
			}
		}
		return null;
	}
	
	internal void clearStorageSlots()
	{
		storageSlots = new List<StorageSlot>();
		if (storageSlots!=null && storageSlots.Count>0)
		{
			Debug.Log("Resetting");
			foreach (StorageSlot slot in storageSlots)
			{
				slot.reset();
			}
		}
		else
		{
			if(transform.GetComponentInChildren<StorageSlot>()!=null)
			{
				
				int numberOfChildren = 0;
				// Existing children are numbered 0, 1, 2… in the order GetComponentsInChildren
				// returns them.
				foreach(StorageSlot child in transform.GetComponentsInChildren<StorageSlot>())
				{
					storageSlots.Add(child);
					if (child!=null)
					{
						child.backpack = this;
						child.slotNumber = numberOfChildren;
						child.reset();
						numberOfChildren++;
					}
				}
				
			}
			else
			{
				
				Debug.Log("Creating children");
				storageSlots = new List<StorageSlot>();
				if (template != null)
				{
					int numberOfChildren = 0;
					Bounds b = new Bounds();
					
					for (int row = 0; row < maxRows; ++row)
					{
						for (int col = 0; col < maxColumns; ++col)
						{
							GameObject go = NGUITools.AddChild(gameObject,template);
							Transform t = go.transform;
							
							// Reposition the object
							t.localPosition = new Vector3(padding + ((float)col + 0.5f) * spacing, -padding - ((float)row + 0.5f) * spacing, 0f);

							StorageSlot slot = go.GetComponent<StorageSlot>();
							storageSlots.Add(slot);
							if(slot!=null)
							{
								slot.backpack = this;
								slot.slotNumber = numberOfChildren;
							}
							
							// Bounds starts at the origin with zero size, so after the last cell
							// its size is the full grid: 4 by 4 with padding 10 and spacing 128
							// gives 20 + 512 = 532 on each axis.
							b.Encapsulate(new Vector3(padding * 2f + (col + 1) * spacing,
							                          -padding * 2f - (row + 1) * spacing, 0f));
							// With maxItemCount equal to rows times columns this fires on the last
							// cell, so the background is scaled here before the early return.
							if (++numberOfChildren >= maxItemCount)
							{
								if (background!=null)
								{
									background.transform.localScale = b.size;
								}
								return;
							}
						}
					}
					// Reached only when capacity exceeds the grid, so the loop finishes without
					// the early return.
					if (background!=null)
					{
						background.transform.localScale = b.size;
					}
				}
			}
		}
	}
}
