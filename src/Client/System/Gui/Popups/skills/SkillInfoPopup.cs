/*
 * Popup that lists the current campaign's visible skills as small buttons, shows the hero level
 * and offers an optional share button. SetSessionPlayer must run before ManualStart, which reads
 * sessionPlayer to build the buttons and the share handler.
 */
using UnityEngine;

public class SkillInfoPopup : IngamePopup
{
    public SkillSmallButton skillSmallButtonPrefab;
    public GameObject shareButton;
    public UILabel levelLabel;
    private SessionPlayer sessionPlayer;

    protected override void ManualStart()
    {
        // x counts only the skills that are shown, so hidden skills leave no gaps in the layout.
        int x = 0;
        foreach (var keyValuePair in SkillsSetup.GetSkillsForCampaign(sessionPlayer.CurrentCampaign))
        {
            if (SkillsSetup.ShowInUI(sessionPlayer,keyValuePair.Key))
            {
                SkillKind skillKind = keyValuePair.Key;
                SkillSmallButton skill = NGUITools.AddChild(gameObject, skillSmallButtonPrefab.gameObject)
                    .GetComponent<SkillSmallButton>();
                skill.SetSessionPlayer(sessionPlayer);
                skill.SetPositionIndex(x);
                skill.SetSkillKind(skillKind);
                x++;
            }
        }

        if (shareButton != null)
        {
            // The share handler reads the hero level when clicked. Without an integration service
            // or share support, the button is disabled instead.
            if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
            {
                UIEventListener.Get(shareButton.gameObject).onClick =
                    delegate { Session.IntegrationService
                        .ShareLevelUp(sessionPlayer.HeroLevel[sessionPlayer.HeroMonster].GetValue()); };
            }
            else
            {
                Utils.SetEnabled(shareButton.transform,false);
            }
        }
    }

    public void SetSessionPlayer(SessionPlayer player)
    {
        sessionPlayer = player;
        // The level label is filled here, not in ManualStart, from the current hero's level.
        levelLabel.text = sessionPlayer.HeroLevel[sessionPlayer.HeroMonster].GetValue().ToString();
    }
}
