/*
 * Shows a bonus reward in RewardLabel by reward type; any other type leaves the label as it was.
 */
using UnityEngine;

// classes: BonusResponse, IngamePopup, Localization, RewardType, UILabel
public class EquipmentScreenPopup : IngamePopup
{
    public UILabel RewardLabel;
    private BonusResponse bonus;
    internal void SetBonus(BonusResponse newbonus)
    {
        bonus = newbonus;
        switch (bonus.rewardType)
        {
            case RewardType.RUBIES:
                RewardLabel.text = bonus.amount + " [ruby]";
                break;
            case RewardType.GOLD:
                RewardLabel.text = bonus.amount + " [gold]";
                break;
			case RewardType.ITEM:
			RewardLabel.text = Localization.Localize(bonus.name);
			break;
        }
        // This writes back into the shared response, so day 7 becomes 2.
        bonus.day = bonus.day % 5;
    }
}
