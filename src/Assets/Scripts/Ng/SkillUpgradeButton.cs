/*
 * Shows one skill offered in a skill pick panel and upgrades it when clicked. SetSessionPlayer and
 * SetPanel must be called before SetSkillKind, since SetSkillInfo and Activate use both
 * references. SetSkillInfo picks one of three looks: maxed, upgradeable with points left, or out
 * of points. Only the upgradeable look turns the collider on, so the collider decides whether
 * clicks reach Activate. After an upgrade, Activate either has the panel redraw the skills for
 * another pick, or, when no points remain, plays the exit animation and hands control back to the
 * panel.
 */
using UnityEngine;

public class SkillUpgradeButton : MonoBehaviour
{
	SkillKind skillKind;

	public UILabel Changes;
	public UILabel Descr;
    public UILabel Lvl;
    public GameObject LvlUpSprite;
	public UILabel Name;
	public UITexture Texture;
	
	private SessionPlayer sessionPlayer;
    private SkillPickPanel skillPickPanel;
	
	int currentLevel = 0;
	int maxLevel = 0;
	
	public void SetSkillKind(SkillKind kind)
	{
		skillKind = kind;
		SetSkillInfo();
	}
	
	internal void SetSkillInfo()
	{
        string race = string.Empty;
        // For race-specific skills, the starting race name becomes part of the face, name and
        // description keys.
        if ( SkillsSetup.GetSkillConfig(sessionPlayer.CurrentCampaign, skillKind).LocalizeByRace )
        {
           race = sessionPlayer.CurrentCampaignConfig.InitialHumanPlayer.Race.ToString();
        }

		Texture.mainTexture = PrefabLibrary.GetFace(skillKind + race);
		Name.text = Localization.Localize(skillKind + race);
		currentLevel = (int)sessionPlayer.CurrentHeroSkillLevel[skillKind];
			
		SkillConfig skillConfig = SkillsSetup.GetSkillConfig(sessionPlayer.CurrentCampaign, skillKind);
		if(skillConfig == null)
		{
			Debug.LogError("No such skill " + skillKind + " for campaign: " + sessionPlayer.CurrentCampaign);
			return;
		}
		
		maxLevel = skillConfig.MaxLevel;
		Descr.text = Localization.Localize("HeroStat" + skillKind + race);
			
		// A maxed skill always gets the maxed look, whatever the remaining skill points.
		if(currentLevel < maxLevel)
		{
			if(sessionPlayer.CurrentSkillPoints>0)
			{
				SetDefaultDesign();
			}
			else
			{
				SetNoPointsDesign();
			}
		}
		else
		{
			SetMaxDesign();	
		}
	}
	
	
	void SetMaxDesign()
	{
        NGUITools.SetActive(LvlUpSprite, false);
        Changes.text = "[FFFF00]" + sessionPlayer.GetSkillValueFromHeroVisual(skillKind) +"[-]";
        Lvl.text =  "[star] [FFFF00]"+ currentLevel +"/"+maxLevel +"[-] [star]";
        // Turning the collider off stops a maxed skill from taking further clicks.
        this.transform.collider.enabled = false;
	    Name.color = new Color(1.0f, 1.0f, 0.0f);
	}
	
	void SetDefaultDesign()
	{
		NGUITools.SetActive(LvlUpSprite, true);

        // Only positive percentages get an explicit "+". Zero shows as "0%", and negative values
        // keep their own minus sign.
        int upgradePercent = sessionPlayer.GetSkillVisualUpgradePercent(skillKind);
		if (upgradePercent > 0)
		{
			Changes.text = "+" + upgradePercent + "%";
		}
		else
		{
	    	Changes.text = "" + upgradePercent + "%";
		}

        Lvl.text =  currentLevel +"/"+maxLevel;
	    transform.collider.enabled = true;
	}
	
	void SetNoPointsDesign()
	{
        NGUITools.SetActive(LvlUpSprite, false);

        int upgradePercent = sessionPlayer.GetSkillVisualUpgradePercent(skillKind);
		if (upgradePercent > 0)
		{
			Changes.text = "[FF0000]+" + upgradePercent + "%[-]";
		}
		else
		{
			Changes.text = "[FF0000]" + upgradePercent + "%[-]";
		}
        Lvl.text = currentLevel +"/"+maxLevel;
	    // With no points left, the level turns red and the collider is disabled, so the button
	    // cannot be clicked.
	    Lvl.color = new Color(1.0f, 0.0f, 0.0f);
	    transform.collider.enabled = false;
	}

    public void Activate(GameObject go)
	{
	    // The skill is upgraded and the session saved before the level is read again, so the
	    // labels show the new level.
	    sessionPlayer.UpgradeSkill(skillKind);
	    Session.SoftSave();
		currentLevel = (int)sessionPlayer.CurrentHeroSkillLevel[skillKind];

		SkillConfig skillConfig = SkillsSetup.GetSkillConfig(sessionPlayer.CurrentCampaign, skillKind);
		if(skillConfig == null)
		{
			Debug.LogError("No such skill " + skillKind + " for campaign: " + sessionPlayer.CurrentCampaign);
			return;
		}
		
		maxLevel = skillConfig.MaxLevel;
        Changes.text = "[FFFF00]" + sessionPlayer.GetSkillValueFromHeroVisual(skillKind) + "[-]";
        Lvl.text = "[FFFF00]" + currentLevel + "[-]/" + maxLevel; 
		// The collider goes off right after the upgrade, so the same button cannot be upgraded
		// twice while the panel redraws or animates.
		transform.collider.enabled = false;
		// The remaining points decide the next step: redraw for another pick, or finish with the
		// exit animation.
		if(sessionPlayer.CurrentSkillPoints>0)
		{
			skillPickPanel.ReDrawSkills();
		}
		else
		{
			this.TerminateUp();
			skillPickPanel.Disable(this);
		}
	}
	
	public void SetPositionIndex(int i)
	{
		// Three slots at x = -300, 0 and 300, wrapping every three; for example, i = 4 gives 4 % 3
		// = 1, so x = 0.
		transform.localPosition = new Vector3(300 * ( i % 3) - 300, 0, -10);
	}

	public void SetSessionPlayer(SessionPlayer player)
	{
		sessionPlayer = player;
	}
	
	public void SetPanel(SkillPickPanel panel )
	{
		skillPickPanel = panel;
	}
	
    const float TerminationTime = 0.7f;
	public void TerminateUp()
	{
        // Over 0.7 seconds, the level label grows, the button moves up 100 and shifts 100 in z,
        // and the button fades out. Destroy waits the same time, and the panel gets that duration
        // so its own animation can match.
        TweenScale.Begin(Lvl.gameObject, TerminationTime, new Vector3(40,40,0));
        TweenPosition.Begin(gameObject, TerminationTime, new Vector3(transform.localPosition.x, transform.localPosition.y + 100, transform.localPosition.z - 100));
        TweenAlpha.Begin(gameObject, TerminationTime, 0.0f);
        Destroy(gameObject, TerminationTime);
	    skillPickPanel.TerminateWithSkillAnimation(this, TerminationTime);
	}

    public void TerminateDown(float terminateTime)
	{
	    TweenAlpha.Begin(gameObject, terminateTime, 0.0f);
        Destroy(gameObject, terminateTime);
	}

    public void Disable()
	{
        TweenAlpha.Begin(gameObject, 0.0f, TerminationTime);
        transform.collider.enabled = false;
    }

    public void Enable()
	{
        // Enable uses the level and max cached by the last SetSkillInfo or Activate. It restores
        // the button only while the skill can still grow and points remain.
        if ( currentLevel < maxLevel &&  sessionPlayer.CurrentSkillPoints > 0 ) 
        {
            TweenAlpha.Begin(gameObject, 0.3f, 1.0f);
            transform.collider.enabled = true;
        }
    }
}
