/*
 * Runs in the editor and can rebuild a single equipment slot under this object. It destroys any
 * EquipmentSlot children, instantiates the prefab, and gives the new slot this placeholder's slot
 * type, a matching name and a localized label.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EquipmentSlotPlaceholder : MonoBehaviour
{
	public ArtifactSlot slot;
	public GameObject equipmentSlotPrefab;
	
	private void UpdateSlot()
	{
		foreach (EquipmentSlot child in transform.GetComponentsInChildren<EquipmentSlot>())
		{
			NGUITools.DestroyImmediate(child.gameObject);
		}
				
		EquipmentSlot equipmentSlot = NGUITools.AddChild(gameObject,equipmentSlotPrefab).GetComponent<EquipmentSlot>();
		equipmentSlot.slot=slot;
		equipmentSlot.name="EquipmentSlot-"+slot.ToString();
		equipmentSlot.label.text = Localization.Localize(slot.ToString());
	}
	
	void Start ()
	{
		
	}
	
	void Update ()
	{
	}
}
