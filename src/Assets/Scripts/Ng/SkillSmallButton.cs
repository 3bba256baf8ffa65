/*
 * Shows one hero skill as a read-only tile. It builds localization and face keys from the skill
 * kind, with the starting race appended for race-specific skills. It reads the current and maximum
 * level and picks an NGUI button state, so the tile looks different when locked, unlearned, partly
 * learned or maxed. SetSessionPlayer must run before SetSkillKind, because SetSkillInfo reads the
 * session player straight away.
 */
using UnityEngine;

public class SkillSmallButton : MonoBehaviour
{
	SkillKind skillKind;

	public UILabel Changes;
	public UILabel Descr;
    public UILabel Lvl;
	public UILabel Name;
	public UITexture Texture;
	
	private SessionPlayer sessionPlayer;

	int currentLevel = 0;
	int maxLevel = 0;
	
	public void SetSkillKind(SkillKind kind)
	{
		skillKind = kind;
		SetSkillInfo();
	}
	
	internal void SetSkillInfo()
	{
		// SkillKind.None marks a locked slot: it shows the locked face, disables the button,
		// clears the texts and hides the level label's parent object.
		if(skillKind == SkillKind.None)
		{
            Texture.mainTexture = PrefabLibrary.GetFace("LockedSkill");
		    Utils.SetState(transform, Utils.NguiButtonState.Disabled);
            Descr.text = "Locked";
            Name.text = string.Empty;
            Lvl.text = string.Empty;
            NGUITools.SetActive(Lvl.transform.parent.gameObject, false);
            Changes.text = string.Empty;
		}
		else
		{
		    string race = string.Empty;
            // With LocalizeByRace set, the initial human player's race name is appended to the
            // skill kind to form the name, face and description keys.
            if (SkillsSetup.GetSkillConfig(sessionPlayer.CurrentCampaign, skillKind).LocalizeByRace)
            {
                race = sessionPlayer.CurrentCampaignConfig.InitialHumanPlayer.Race.ToString();
            }

            Name.text = Localization.Localize(skillKind.ToString() + race);
            Texture.mainTexture = PrefabLibrary.GetFace(skillKind + race);

			SkillConfig skillConfig = SkillsSetup.GetSkillConfig(sessionPlayer.CurrentCampaign, skillKind);
			if(skillConfig == null)
			{
				Debug.LogError("No such skill " + skillKind + " for campaign: " + sessionPlayer.CurrentCampaign);
				return;
			}


			maxLevel =  skillConfig.MaxLevel;
			Descr.text = Localization.Localize("HeroStat" + skillKind + race);
			currentLevel = (int)sessionPlayer.CurrentHeroSkillLevel[skillKind];
			Lvl.text = currentLevel + "/" + maxLevel;
			
			// Below max with a level above zero gives Normal, level zero gives Press, and reaching
			// max gives Hover; for example, level 2 of 5 gives Normal.
			if(currentLevel < maxLevel)
			{
				if(currentLevel > 0)
				{
					SetDefaultDesign();
				}
				else
				{
					SetNotUpgradedDesign();
				}
			}
			else
			{
				SetMaxDesign();	
			}
		}
	}

	void SetMaxDesign()
	{
		Changes.text = GetSkillValueText();
		Utils.SetState(transform, Utils.NguiButtonState.Hover);
	}

	void SetDefaultDesign()
	{
	    Changes.text = GetSkillValueText();
		Utils.SetState(transform, Utils.NguiButtonState.Normal);
	}

	void SetNotUpgradedDesign()
	{
	    Changes.text = GetSkillValueText();
		Utils.SetState(transform, Utils.NguiButtonState.Press);
	}

    private string GetSkillValueText()
	{
		// An artifact bonus above 0.0001 is appended in red with at most two decimals, so value
		// "10" with modifier 1.5 becomes "10[ff7777]+1.5[-]".
		float skillModifier =  sessionPlayer.GetSkillModifierFromArtifacts(skillKind);
		string skillValue = sessionPlayer.GetSkillValueFromHeroVisual(skillKind);
		if (skillModifier > 0.0001f)
		{
			return string.Format("{0}[ff7777]+{1:0.##}[-]", skillValue, skillModifier);
		}
		else
		{
			return string.Format("{0}", skillValue);
		}
	}
	
	public void SetPositionIndex(int i)
	{
		// Lays tiles out in a grid of five columns 193 units apart, with rows 320 units apart
		// going down; i = 7 gives column 2, row 1, so x = 1 and y = -185.
		transform.localPosition = new Vector3(i % 5 * 193 - 385,-(i/5)*320+135, -10);
	}

	public void SetSessionPlayer(SessionPlayer player)
	{
		sessionPlayer = player;
	}
}
