/*
 * Equipment slot that labels itself with its slot type and accepts only artifacts whose own slot
 * type matches. It sends every replacement through the equipment screen, which updates the player
 * model; with no screen set, the item comes back unchanged.
 */
using UnityEngine;

public class EquipmentSlot : StandartItemSlot
{
	
	void Awake()
	{
		label.text = slot.ToString();
	}
	
	internal bool canEquip(Artifact item)
	{
		ArtifactKind artifactKind = (item != null) ? item.ArtifactKind : ArtifactKind.None;
		
		if (slot != ArtifactSlot.None && artifactKind != ArtifactKind.None && item.GetSlot() == slot)
		{
			return true;
		}
		
		return false;
	}
	
	protected override Artifact Replace(Artifact item)
	{
		return (equipmentScreen != null) ? equipmentScreen.Replace(this, slot, slotNumber, item) : item;
	}
}
