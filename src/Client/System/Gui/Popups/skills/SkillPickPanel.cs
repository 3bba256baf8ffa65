/*
 * Level-up panel where the player picks a skill to upgrade. StartCustomAnimation opens it,
 * optionally with level-up particles on the local hero and an intro tween. EnableSkillButtons then
 * slides the share button and side panels in, rebuilds the upgrade buttons through DrawSkills and
 * enables them. The created buttons are tracked in skillUpgradeButtons, which Disable,
 * ReDrawSkills and TerminateChildren walk. TerminatePopup and TerminateWithSkillAnimation fade the
 * panel, close it, restore the previous music and run onTerminate. If no skill can be upgraded,
 * DrawSkills terminates the panel and opens the skill info popup instead.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System;

public class SkillPickPanel : IngamePopup
{
    public GameObject LevelUpParticlesMeshPrefab;
    public UIButton skillsButton;
    public GameObject skillUpgradeButtonPrefab;
    private SessionPlayer sessionPlayer;
    /// <summary>
    /// Buttons created by the latest DrawSkills. TerminateChildren empties it.
    /// </summary>
    internal List<SkillUpgradeButton> skillUpgradeButtons = new List<SkillUpgradeButton>();
    /// <summary>
    /// Static, so one particle effect is shared across instances. Each new show or termination
    /// destroys the previous one.
    /// </summary>
    private static GameObject levelUpParticles;
    /// <summary>
    /// Runs at the end of TerminateWithSkillAnimation, after Close.
    /// </summary>
    public Action onTerminate;
    public Transform innerPanel;
    public GameObject header;
    public UILabel panelName;
    public UILabel levelLabel;
    public UILabel skillLabel;
    public GameObject terminateButton;

    public GameObject levelPanel;
    public UISprite levelPanelBackground;
    public GameObject skillPanel;
    public UISprite skillPanelBackground;
    public UIButton shareButton;


    private void AnimateShareButton()
    {
        // The share button fades in and rises from y -326 to -275. At the same time the two side
        // panels move to x -130 and 130 and widen to 372, all over 0.5 s.
        TweenAlpha animationShare = TweenAlpha.Begin(shareButton.gameObject, 0.5f, 1f);
        animationShare.from = 0;
        animationShare.method = UITweener.Method.EaseOut;

        TweenPosition animationPositionShare = TweenPosition.Begin(shareButton.gameObject, 0.5f, new Vector3(0, -275,0));
        animationPositionShare.from = new Vector3(0,-326,0);
        animationPositionShare.method = UITweener.Method.EaseOut;

        NGUITools.SetActive(shareButton.gameObject, true);

        TweenPosition animationPositionLevelPanel = TweenPosition.Begin(levelPanel, 0.5f, new Vector3(-130,0,0));
        animationPositionLevelPanel.method = UITweener.Method.EaseOut;

        TweenPosition animationPositionSkillPanel = TweenPosition.Begin(skillPanel, 0.5f, new Vector3(130, 0, 0));
        animationPositionSkillPanel.method = UITweener.Method.EaseOut;

        TweenWidth levelPanelWidthTween = TweenWidth.Begin(levelPanelBackground, 0.5f, 372);
        levelPanelWidthTween.method = UITweener.Method.EaseOut;
        TweenWidth skillPanelWidthTween = TweenWidth.Begin(skillPanelBackground, 0.5f, 372);
        skillPanelWidthTween.method = UITweener.Method.EaseOut;
    }

    internal void StartCustomAnimation(bool withParticles)
    {
        PrepareDepth();
        // The panel is placed at z -60 after the depth is prepared.
        transform.localPosition = new Vector3(0, 0, -60);
        UIEventListener.Get(terminateButton).onClick = delegate (GameObject a) { TerminatePopup(); };
        // Escape acts like the terminate button.
        onEscButton = terminateButton;
        
        // Without a local hero the panel terminates at once, before any particles or tweens. The
        // particles are parented to that hero.
        if (The.Players.Local.Hero==null)
		{
			TerminatePopup();
			return;
		}

        if (withParticles)
        {
            NGUITools.SetActive(header, true);
            ShowLevelUpParticles();

            // A 1 s alpha tween from 0 to 0 serves as a delay. When it ends, the inner panel is
            // scaled to 12 and shrinks to 1 while fading in, and then the skill buttons are
            // enabled.
            TweenAlpha showInnerPanel = TweenAlpha.Begin(innerPanel.gameObject, 1f, 0);
            showInnerPanel.from = 0;
            EventDelegate.Set(showInnerPanel.onFinished, delegate
            {
                innerPanel.localScale = new Vector3(12, 12, 12);
                TweenAlpha openInnerPanel = TweenAlpha.Begin(innerPanel.gameObject, 0.5f, 1);
                openInnerPanel.from = 0;
                TweenScale closeInnerPanel = TweenScale.Begin(innerPanel.gameObject, 0.5f, new Vector3(1, 1, 1));
                closeInnerPanel.method = UITweener.Method.EaseIn;
                EventDelegate.Set(closeInnerPanel.onFinished, EnableSkillButtons);
            }, true);

            // At the same time the name header fades in and bounces up from the center to y 270.
            TweenAlpha showName = TweenAlpha.Begin(panelName.transform.parent.gameObject, 1f, 1);
            showName.from = 0;
            panelName.transform.parent.localPosition = new Vector3(0, 0, 0);
            TweenPosition nameMoveTween = TweenPosition.Begin(panelName.transform.parent.gameObject, 1f, new Vector3(0, 270, 0));
            nameMoveTween.from = new Vector3(0, 0, 0);
            nameMoveTween.method = UITweener.Method.BounceIn;
        }
        else
        {
            NGUITools.SetActive(header, false);
            // Without particles the header is hidden and the buttons are enabled at once, with no
            // intro.
            EnableSkillButtons();
        }
        UIEventListener.Get(skillsButton.gameObject).onClick =
        delegate
        {
            // Opens the skill info popup with no close callback, leaving this panel open
            // underneath.
            GuiBase.OpenSkillInfoPopup(sessionPlayer, null);
        };

        if (shareButton != null)
        {
            if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
            {
                // The share handler reads the hero level when clicked. Without share support the
                // button is disabled instead.
                UIEventListener.Get(shareButton.gameObject).onClick =
                    delegate {
                        Session.IntegrationService
                            .ShareLevelUp(sessionPlayer.HeroLevel[sessionPlayer.HeroMonster].GetValue());
                    };
            }
            else
            {
                Utils.SetEnabled(shareButton.transform, false);
            }
        }
    }

    public void ShowLevelUpParticles()
    {
        if (levelUpParticles != null)
        {
            // Only one effect is kept, so any previous one is destroyed first.
            Destroy(levelUpParticles);
        }
        levelUpParticles = Instantiate(LevelUpParticlesMeshPrefab) as GameObject;
        // Parented to the local hero at its origin, so the effect follows the hero.
        levelUpParticles.transform.parent = The.Players.Local.Hero.transform;
        levelUpParticles.transform.localPosition = new Vector3(0, 0, 0);
        // The effect is destroyed when its child TweenScale finishes. The callback reads the
        // static field at that moment.
        EventDelegate.Set(levelUpParticles.GetComponentInChildren<TweenScale>().onFinished, delegate
        {
            Destroy(levelUpParticles);
        }, true);
    }

    public void SetSessionPlayer(SessionPlayer sessionPlayer1)
    {
        sessionPlayer = sessionPlayer1;
    }

    internal void DrawSkills()
    {
        // Old buttons are hidden with no delay and the list is cleared before new ones are made,
        // so repeated calls do not stack buttons.
        TerminateChildren(null, 0);
        levelLabel.text = sessionPlayer.HeroLevel[sessionPlayer.HeroMonster].GetValue().ToString();
        skillLabel.text = sessionPlayer.SkillPoints[sessionPlayer.HeroMonster].GetValue().ToString();
        int i = 0;
        foreach (SkillKind skillKind in sessionPlayer.GetSkillsForUpgrade())
        {
            if (SkillsSetup.ShowInUI(sessionPlayer,skillKind))
            {
                SkillUpgradeButton skill = NGUITools.AddChild(innerPanel.gameObject, skillUpgradeButtonPrefab)
                    .GetComponent<SkillUpgradeButton>();
                skill.SetSessionPlayer(sessionPlayer);
                skill.SetPanel(this);
                skill.SetPositionIndex(i);
                skill.SetSkillKind(skillKind);
                skillUpgradeButtons.Add(skill);
                // Each button is created disabled. EnableSkillButtons enables them all after
                // DrawSkills returns.
                skill.Disable();
                i++;
            }
        }
        // No visible upgradeable skill: the panel is terminated and the skill info popup is opened
        // at the end of this block.
        if (i==0) {
        	TerminatePopup();
        	StringBuilder stringBuilder = new StringBuilder ();
            foreach (var keyValuePair in SkillsSetup.GetSkillsForCampaign(sessionPlayer.CurrentCampaign))
            {
                if (SkillsSetup.ShowInUI(sessionPlayer,keyValuePair.Key))
                {
                    SkillKind skillKind = keyValuePair.Key;
        			int skillValue = (int)sessionPlayer.CurrentHeroSkillLevel[skillKind];
					SkillConfig skillConfig = SkillsSetup
			                .GetSkillConfig(sessionPlayer.CurrentCampaign, skillKind);
					string localizeExtra = String.Empty;
					if (skillConfig.LocalizeByRace)
					{
						localizeExtra = The.Players.Local.Race.ToString ();
					}
					int skillMaxValue = skillConfig.MaxLevel;
        			
                    stringBuilder.AppendLine (
						skillValue+"/"+skillMaxValue+
						" [00FFFF]" + Localization.Localize (skillKind + localizeExtra) + 
						"[-] - " + Localization.Localize ("HeroStat" + skillKind + localizeExtra));
                }
            }
			GuiBase.OpenSkillInfoPopup (sessionPlayer, null);
		}
    }

    /// <summary>
    /// Updates the labels and each tracked button's info. EnableSkillButtons then rebuilds every
    /// button through DrawSkills and replays the share animation.
    /// </summary>
    internal void ReDrawSkills()
    {
        levelLabel.text = sessionPlayer.HeroLevel[sessionPlayer.HeroMonster].GetValue().ToString();
        skillLabel.text = sessionPlayer.SkillPoints[sessionPlayer.HeroMonster].GetValue().ToString();
        foreach (SkillUpgradeButton skillUpgradeButton in skillUpgradeButtons)
        {
            skillUpgradeButton.SetSkillInfo();
        }
        EnableSkillButtons();
    }

    private void EnableSkillButtons()
    {
        AnimateShareButton();
        DrawSkills();
        foreach (SkillUpgradeButton button in skillUpgradeButtons)
        {
            button.Enable();
        }
    }

    /// <summary>
    /// Every button except the picked one is disabled. The picked button keeps its state.
    /// </summary>
    public void Disable(SkillUpgradeButton pickedUpgradeButton)
    {
        foreach (SkillUpgradeButton button in skillUpgradeButtons)
        {
            if (button != pickedUpgradeButton)
            {
                button.Disable();
            }
        }
    }

    /// <summary>
    /// The picked button is spared from TerminateDown but is still dropped from the list.
    /// </summary>
    private void TerminateChildren(SkillUpgradeButton pickedUpgradeButton, float hideTime)
    {
        foreach (SkillUpgradeButton button in skillUpgradeButtons)
        {
            if (button != pickedUpgradeButton)
            {
                button.TerminateDown(hideTime);
            }
        }
        skillUpgradeButtons.Clear();
    }

    public void TerminatePopup()
    {
        if (levelUpParticles != null)
        {
            Destroy(levelUpParticles);
        }
        // Passing null and 0 hides every button.
        TerminateWithSkillAnimation(null, 0);
    }

    public void TerminateWithSkillAnimation(SkillUpgradeButton pickedUpgradeButton, float terminateTime)
    {
        // Fades the whole panel and the inner panel over 0.3 s and hides the other buttons over
        // 0.3 s. Close is called right away, without waiting for the tweens.
        TweenAlpha hideElements = TweenAlpha.Begin(gameObject, 0.3f, 0);
        TweenAlpha theCroods = TweenAlpha.Begin(innerPanel.gameObject, 0.3f, 0);
        TerminateChildren(pickedUpgradeButton, 0.3f);
        Close();
        // Music is restored and onTerminate runs after Close.
        Music.RestorePrevious();
        if (onTerminate != null)
        {
            onTerminate();
        }
    }
}
