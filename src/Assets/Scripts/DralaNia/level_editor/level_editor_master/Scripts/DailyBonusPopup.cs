/*
 * Fills a daily bonus popup. The reward label is set by reward type, and the day in a five-day
 * cycle is highlighted with all earlier days marked inactive. The day is taken as day % 5, so day
 * 7 gives 2: Day1 and Day2 become inactive and Day3 active. The reduced value is written back into
 * the response object.
 */
using UnityEngine;

public class DailyBonusPopup : IngamePopup {
    public Transform Day1;
    public Transform Day2;
    public Transform Day3;
    public Transform Day4;
    public Transform Day5;
    public UILabel RewardLabel;
    private BonusResponse bonus;

    internal void SetBonus(BonusResponse newbonus) {
        bonus = newbonus;
        // A reward type outside these three cases leaves the label text unchanged.
        switch (bonus.rewardType) {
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

        // C# remainder keeps the sign, so a negative day stays negative, reaches the default case
        // and changes no day.
        bonus.day = bonus.day % 5;
        // Days after the active one are not touched and keep whatever sprites they already have.
        switch (bonus.day) {
            case 0:
                SetActiveDay(Day1);
                break;

            case 1:
                SetInactiveDay(Day1);
                SetActiveDay(Day2);
                break;

            case 2:
                SetInactiveDay(Day1);
                SetInactiveDay(Day2);
                SetActiveDay(Day3);
                break;

            case 3:
                SetInactiveDay(Day1);
                SetInactiveDay(Day2);
                SetInactiveDay(Day3);
                SetActiveDay(Day4);
                break;

            case 4:
                SetInactiveDay(Day1);
                SetInactiveDay(Day2);
                SetInactiveDay(Day3);
                SetInactiveDay(Day4);
                SetActiveDay(Day5);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Requires a "Back" child, since its GetComponent call is not null-checked; the "Arrow" and
    /// "Label" children are optional.
    /// </summary>
    private void SetActiveDay(Transform day) {
        UISprite back = day.FindChild("Back").GetComponent<UISprite>();
        back.spriteName = "difficulty-pick-button-active";

        if (day.FindChild("Arrow") != null) {
            UISprite arrow = day.FindChild("Arrow").GetComponent<UISprite>();
            arrow.spriteName = "arrows-orange";
        }

        if (day.FindChild("Label") != null) {
            UILabel label = day.FindChild("Label").GetComponent<UILabel>();
            label.color = NGUIText.ParseColor("FFFDC3", 0);
            label.effectColor = new Color(1f, 0.64f, 0f, 0.28f);
        }
    }

    /// <summary>
    /// Mirrors SetActiveDay with the inactive sprite names and label colours.
    /// </summary>
    private void SetInactiveDay(Transform day) {
        UISprite back = day.FindChild("Back").GetComponent<UISprite>();
        back.spriteName = "difficulty-pick-button";

        if (day.FindChild("Arrow") != null) {
            UISprite arrow = day.FindChild("Arrow").GetComponent<UISprite>();
            arrow.spriteName = "arrows-blue";
        }

        if (day.FindChild("Label") != null) {
            UILabel label = day.FindChild("Label").GetComponent<UILabel>();
            label.color = NGUIText.ParseColor("C3FFFC", 0);
            label.effectColor = new Color(0f, 0.79f, 1f, 0.28f);
        }
    }
}
