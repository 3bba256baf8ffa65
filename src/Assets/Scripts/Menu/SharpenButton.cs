/*
 * Button that switches the item slots in and out of sharpen mode and opens the sharpen popup for
 * an artifact. That artifact is the one bound to the button, the one being dragged, or the one a
 * slot hands over while the mode is on. It shares state with StandartItemSlot through the static
 * SlotMode, draggedArtifact and modeAction. When the popup finishes, the cursor is updated and the
 * parent popup is refreshed.
 */
using UnityEngine;

public class SharpenButton : MonoBehaviour
{
	public UISprite backgroundSprite;
	public UISprite iconSprite;
	Artifact currentArtifact;
	internal ArtifactMenuPopup parentPopup;

	public UILabel buttonName;
	public UILabel buttonPrice;

	void Start()
	{
		UpdateSlotMode();
	}

	internal void UpdateSlotMode()
	{
		// The button looks highlighted only when no artifact is bound to it and the slots are in
		// sharpen mode.
		if (currentArtifact == null && StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Sharpen)
		{
			SharpenModeOn();
		}
		else
		{
			SharpenModeOff();
		}

		if (buttonName != null)
		{
			Artifact currentItem = currentArtifact;
			if (currentItem == null)
			{
				currentItem = StandartItemSlot.draggedArtifact;
			}

			// The button stays enabled with no artifact at all, so it can still toggle the mode.
			// It is also enabled with an artifact the session player can upgrade, and then shows
			// the cost. An artifact that can't be upgraded disables the button and clears the
			// price.
			if (currentItem != null && currentItem.CanUpgrade(Session.sessionPlayer))
			{
				Utils.SetEnabled(transform, true);
				buttonPrice.text = currentItem.GetUpgradeCost() + " [gold]";
			}
			else
			{
				Utils.SetEnabled(transform, currentItem == null);
				buttonPrice.text = string.Empty;
			}
		}
	}

	internal void SetArtifact(Artifact item = null)
	{
		currentArtifact = item;
		// Called without an argument, this binds the dragged artifact, which may itself be null.
		if (item == null)
		{
			currentArtifact = StandartItemSlot.draggedArtifact;
		}
		UpdateSlotMode();
	}

	private void ShowPopup(Artifact item = null)
	{
		if (item == null)
		{
			item = StandartItemSlot.draggedArtifact;
		}
		if (item != null)
		{
			GuiBase.ShowSharpenPopup(item, UpdatePopupAndCursor);
		}
	}

	private void UpdatePopupAndCursor()
	{
		StandartItemSlot.UpdateCursor(false);
		if (parentPopup != null)
		{
			parentPopup.RefreshData();
		}
	}

	void OnClick()
	{
		// A bound artifact, or a dragged one outside sharpen mode, opens the popup at once.
		// Otherwise the click toggles sharpen mode. Turning the mode on sets modeAction, so a
		// later slot click opens the popup for the artifact that slot makes the dragged one.
		if (currentArtifact != null || (StandartItemSlot.draggedArtifact != null && StandartItemSlot.SlotMode != StandartItemSlot.ItemSlotMode.Sharpen))
		{
			ShowPopup(currentArtifact);
		}
		else if (StandartItemSlot.SlotMode == StandartItemSlot.ItemSlotMode.Sharpen)
		{
			StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Menu;
			SharpenModeOff();
		}
		else
		{
			StandartItemSlot.SlotMode = StandartItemSlot.ItemSlotMode.Sharpen;
			StandartItemSlot.modeAction = delegate { ShowPopup(null); };
			SharpenModeOn();
		}
	}

	private void SharpenModeOff()
	{
		backgroundSprite.spriteName = "flat-button-passive";
		iconSprite.spriteName = "sharpen-blue";
		iconSprite.MakePixelPerfect();
	}

	private void SharpenModeOn()
	{
		backgroundSprite.spriteName = "flat-button-hover";
		iconSprite.spriteName = "sharpen-orange";
		iconSprite.MakePixelPerfect();
	}

	void OnDrop(GameObject go)
	{
		// Dropping an artifact on the button opens the popup for that artifact.
		if (StandartItemSlot.draggedArtifact != null)
		{
			ShowPopup();
		}
	}
}
