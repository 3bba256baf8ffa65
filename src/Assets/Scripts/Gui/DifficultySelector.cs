/*
 * Shows the difficulty choice popup for one level. SetLevel stores the level and runs Init. When
 * the player has enough stars, Init shows the four difficulty buttons; otherwise it hides them and
 * offers to buy stars with rubies. Init also fills in the title, the completion checks, the star
 * and gold rewards for each difficulty and, for levels never completed, the one-time gold and
 * experience rewards, and sizes the window to fit. Each difficulty button's click handler calls
 * LoadLevel, which writes the level and difficulty into Session before loading. localPlayer must
 * be assigned before SetLevel, because Init dereferences it throughout.
 */
using UnityEngine;
using quateMex;
using Common.Properties;
using System;

public class DifficultySelector : IngamePopup
{
    public GameObject buyStarsButton;
    public Transform easyButton;
    public Transform normalButton;
    public Transform hardButton;
    public Transform madButton;
    public UILabel levelNameLabel;
    public UILabel starsCountLabel;
    public UILabel oneTimeLabel;

    /// <summary>
    /// Level being shown; SetLevel assigns it and LoadLevel copies it into Session.
    /// </summary>
    internal LevelConfig currentLevel;
    /// <summary>
    /// Supplies the star totals and the current campaign; Init reads it without a null check.
    /// </summary>
    internal SessionPlayer localPlayer;


    private void LoadLevel(DifficultyLevel difficultyLevel)
    {
        // Both values are written to Session before the load call, which takes no arguments.
        Session.CurrentLevel = currentLevel;
        Session.sessionPlayer.DifficultyLevel = difficultyLevel;
        Session.LoadCurrentGameLevelOrComix();
    }

    public void SetLevel(LevelConfig levelConfig)
    {
        currentLevel = levelConfig;
        // Init rewrites the labels and click handlers, so calling SetLevel again with another
        // level refreshes the popup in place.
        Init();
    }
    private void Init()
    {
        string currentLevelName = currentLevel.Name;
        // Star gate: with enough stars in the current campaign, the difficulty buttons are shown
        // and the purchase button is hidden; otherwise the reverse.
        if (localPlayer.IsStarsEnoughtForLevel(currentLevelName, localPlayer.CurrentCampaign))
        {
            // Green count shows stars held against stars required, e.g. 12 / 10.
            starsCountLabel.text = "[00dd00]" + localPlayer.GetTotalStarsEarnedAndBought(localPlayer.CurrentCampaign) + "[-] / " + CampaignSetup.Campaigns[localPlayer.CurrentCampaign].GetNeededStartForLevel(currentLevel.Index) + " [star]";
            NGUITools.SetActive(easyButton.gameObject, true);
            NGUITools.SetActive(normalButton.gameObject, true);
            NGUITools.SetActive(hardButton.gameObject, true);
            NGUITools.SetActive(madButton.gameObject, true);
            NGUITools.SetActive(oneTimeLabel.gameObject, true);
            NGUITools.SetActive(buyStarsButton.gameObject, false);
        }
        else
        {
            // Shortfall in stars; e.g. 10 needed and 7 held gives 3.
            int neededStarCount = CampaignSetup.Campaigns[localPlayer.CurrentCampaign].GetNeededStartForLevel(currentLevel.Index) - localPlayer.GetTotalStarsEarnedAndBought(localPlayer.CurrentCampaign);
            // Rounded up to a whole number of rubies; with a ratio of 3, a shortfall of 3 stars
            // costs 9 rubies, and the label's second value divides that back into stars.
            int neededRuby = (int)Mathf.Ceil(neededStarCount * RubySetup.StarToRubyRatio);
            NGUITools.SetActive(buyStarsButton, true);
            buyStarsButton.transform.FindChild("Label").GetComponent<UILabel>().text = string.Format(Localization.Localize("UnlockStarsForRuby"), neededRuby, neededRuby / RubySetup.StarToRubyRatio);

            // Assigning onClick replaces any earlier handler, so repeated Init calls do not stack
            // purchases. A successful conversion refreshes resources and reruns Init, which takes
            // the enough-stars branch if the purchase covered the shortfall. A missing service or
            // a failed conversion opens the payment window instead.
            UIEventListener.Get(buyStarsButton).onClick = delegate (GameObject _) {
                if (Session.IntegrationServiceExists() && Session.IntegrationService.ConvertRubiesToStars((int)neededRuby))
                {
                    Session.sessionPlayer.NotifyGoldAndRubies();
                    Init();
                }
                else
                {
                    if (!Session.IntegrationServiceExists())
                    {
                        Debug.LogError("Session.IntegrationService raven Nullllllll");
                    }
                    GuiBase.OpenPaymentWindow();
                }
            };
            NGUITools.SetActive(easyButton.gameObject, false);
            NGUITools.SetActive(normalButton.gameObject, false);
            NGUITools.SetActive(hardButton.gameObject, false);
            NGUITools.SetActive(madButton.gameObject, false);
            NGUITools.SetActive(oneTimeLabel.gameObject, false);

            starsCountLabel.text = "[FF0000]" + localPlayer.GetTotalStarsEarnedAndBought(localPlayer.CurrentCampaign) + "[-] / " + CampaignSetup.Campaigns[localPlayer.CurrentCampaign].GetNeededStartForLevel(currentLevel.Index) + " [star]";
        }

        // Levels with a positive EndlessIndex are titled with the player's next endless level
        // number; other levels use the localized key formed from the level name plus "Name".
        if (currentLevel.EndlessIndex > 0)
        {
            levelNameLabel.text = string.Format(Localization.Localize("EndlessLevelIndex"), Session.sessionPlayer.GetNextEndlessLevel());
        }
        else
        {
            levelNameLabel.text = Localization.Localize(currentLevelName + "Name");
        }
        // completedTimes is overwritten, not summed: it ends as the rank of the hardest completed
        // difficulty (Easy 1 to Insane 4), or 0 if none is completed. The check mark is hidden for
        // each difficulty not completed.
        int completedTimes = 0;


        if (!Session.sessionPlayer.IsLevelCompletedAt(currentLevelName, DifficultyLevel.Easy))
        {
            NGUITools.SetActive(easyButton.FindChild("Check").gameObject, false);
        }
        else
        {
            completedTimes = 1;
        }
        if (!Session.sessionPlayer.IsLevelCompletedAt(currentLevelName, DifficultyLevel.Normal))
        {
            NGUITools.SetActive(normalButton.FindChild("Check").gameObject, false);
        }
        else
        {
            completedTimes = 2;
        }
        if (!Session.sessionPlayer.IsLevelCompletedAt(currentLevelName, DifficultyLevel.Hard))
        {
            NGUITools.SetActive(hardButton.FindChild("Check").gameObject, false);
        }
        else
        {
            completedTimes = 3;
        }
        if (!Session.sessionPlayer.IsLevelCompletedAt(currentLevelName, DifficultyLevel.Insane))
        {
            NGUITools.SetActive(madButton.FindChild("Check").gameObject, false);
        }
        else
        {
            completedTimes = 4;
        }
        // The star count on each button is its rank minus completedTimes, floored at 0, so only
        // difficulties above the best completed one still offer stars. E.g. with Normal completed
        // (2), Easy and Normal show 0, Hard 1 and Insane 2.
        easyButton.FindChild("RewardLabel").GetComponent<UILabel>().text = string.Format(Localization.Localize("LevelReward"), Utils.Multiply("[star]", Math.Max(0, 1 - completedTimes)), Session.sessionPlayer.GetWinGoldEveryWin(DifficultyLevel.Easy, currentLevel));
        normalButton.FindChild("RewardLabel").GetComponent<UILabel>().text = string.Format(Localization.Localize("LevelReward"), Utils.Multiply("[star]",Math.Max(0,2 - completedTimes)), Session.sessionPlayer.GetWinGoldEveryWin(DifficultyLevel.Normal, currentLevel));
        hardButton.FindChild("RewardLabel").GetComponent<UILabel>().text = string.Format(Localization.Localize("LevelReward"), Utils.Multiply("[star]", Math.Max(0, 3 - completedTimes)), Session.sessionPlayer.GetWinGoldEveryWin(DifficultyLevel.Hard, currentLevel));
        madButton.FindChild("RewardLabel").GetComponent<UILabel>().text = string.Format(Localization.Localize("LevelReward"), Utils.Multiply("[star]", Math.Max(0, 4 - completedTimes)), Session.sessionPlayer.GetWinGoldEveryWin(DifficultyLevel.Insane, currentLevel));

        // One-time gold and experience rewards are shown only until the level is completed at any
        // difficulty; the window is 420 high with them and 362 without.
        if (!Session.sessionPlayer.IsLevelCompleted(currentLevelName))
        {
            easyButton.FindChild("OneTimeButton").FindChild("RewardLabel").GetComponent<UILabel>().text = "+" + Session.sessionPlayer.GetLeftWinGoldOnce(DifficultyLevel.Easy, currentLevel) + " [gold]" + Utils.GetUnits(Session.sessionPlayer.GetLeftWinExpOnce(DifficultyLevel.Easy, currentLevel), "Xp", "\n+{0} [ffbb00]{1}[-]");
            normalButton.FindChild("OneTimeButton").FindChild("RewardLabel").GetComponent<UILabel>().text = "+" + Session.sessionPlayer.GetLeftWinGoldOnce(DifficultyLevel.Normal, currentLevel) + " [gold]" + Utils.GetUnits(Session.sessionPlayer.GetLeftWinExpOnce(DifficultyLevel.Normal, currentLevel), "Xp", "\n+{0} [ffbb00]{1}[-]");
            hardButton.FindChild("OneTimeButton").FindChild("RewardLabel").GetComponent<UILabel>().text = "+" + Session.sessionPlayer.GetLeftWinGoldOnce(DifficultyLevel.Hard, currentLevel) + " [gold]" + Utils.GetUnits(Session.sessionPlayer.GetLeftWinExpOnce(DifficultyLevel.Hard, currentLevel), "Xp", "\n+{0} [ffbb00]{1}[-]");
            madButton.FindChild("OneTimeButton").FindChild("RewardLabel").GetComponent<UILabel>().text = "+" + Session.sessionPlayer.GetLeftWinGoldOnce(DifficultyLevel.Insane, currentLevel) + " [gold]" + Utils.GetUnits(Session.sessionPlayer.GetLeftWinExpOnce(DifficultyLevel.Insane, currentLevel), "Xp", "\n+{0} [ffbb00]{1}[-]");
            transform.FindChild("Window").GetComponent<UISprite>().height = 420;
        }
        else
        {
            NGUITools.SetActive(easyButton.FindChild("OneTimeButton").gameObject, false);
            NGUITools.SetActive(normalButton.FindChild("OneTimeButton").gameObject, false);
            NGUITools.SetActive(hardButton.FindChild("OneTimeButton").gameObject, false);
            NGUITools.SetActive(madButton.FindChild("OneTimeButton").gameObject, false);
            NGUITools.SetActive(oneTimeLabel.gameObject, false);
            transform.FindChild("Window").GetComponent<UISprite>().height = 362;
        }
        // Each button loads the level at its own difficulty; the mad button maps to Insane.
        UIEventListener.Get(easyButton.gameObject).onClick = delegate(GameObject a)
        {
            LoadLevel(DifficultyLevel.Easy);
        };
        UIEventListener.Get(normalButton.gameObject).onClick = delegate(GameObject a)
        {
            LoadLevel(DifficultyLevel.Normal);
        };
        UIEventListener.Get(hardButton.gameObject).onClick = delegate(GameObject a)
        {
            LoadLevel(DifficultyLevel.Hard);
        };
        UIEventListener.Get(madButton.gameObject).onClick = delegate(GameObject a)
        {
            LoadLevel(DifficultyLevel.Insane);
        };

    }
}
