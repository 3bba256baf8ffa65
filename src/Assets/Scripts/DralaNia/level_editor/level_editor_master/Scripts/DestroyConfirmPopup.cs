/*
 * Shows a confirmation for destroying one of the player's buildings: SetBuilding fills in the
 * icon, level and damage bar. It binds the destroy button to destroy the building, close the popup
 * and then call onDestroySuccess if one is set. The bar fill is 1 − HpPercent, so a building at
 * 0.25 shows 0.75.
 */
using System;
using UnityEngine;

public class DestroyConfirmPopup : IngamePopup {
    public UILabel lvlLabel;
    public UILabel Header;
    public UILabel Descr;
    public UISprite ArtifactIcon;
    public UISprite Durability;
    public UIImageButton DestroyButton;
    internal Action onDestroySuccess;
    public void SetBuilding(Building building) {
        ArtifactIcon.spriteName = Utils.GetSpriteName(building.buildingKind, "icon90");
        ArtifactIcon.MakePixelPerfect();

        lvlLabel.text = building.level.ToString();
        Durability.fillAmount = 1 - building.attackable.HpPercent;
        // onClick is assigned rather than added, so calling SetBuilding again replaces the earlier
        // building's handler.
        UIEventListener.Get(DestroyButton.gameObject).onClick = (a) => {
            UnityEngine.Debug.Log("Destroy building:" + building.buildingKind);
            building.DestroyOwnBuilding();
            Close();
            if (onDestroySuccess != null) {
                onDestroySuccess();
            }
        };
    }
}
