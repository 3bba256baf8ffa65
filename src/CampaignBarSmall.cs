/*
 * Draws one campaign's progress bar in a list, covering hero name and face, gold, stars, level,
 * experience and skill points, all read from the player's SessionPlayer. SetCampaign stores the
 * campaign and progress, draws the bar, and makes a click start singleplayer for that campaign.
 */
using UnityEngine;

public class CampaignBarSmall : MonoBehaviour
{
	public UILabel playerName;

	public UISprite playerPic;

	public UILabel gold;

	public UILabel star;

	public UISlider ExpSlider;

	public UILabel Lvl;

	public UILabel ExpCur;

	public UILabel Skills;

	internal Campaign campaign;

	private SessionPlayer progress;

	public void SetCampaign(Campaign campaign, SessionPlayer progress)
	{
		this.progress = progress;
		this.campaign = campaign;
		this.UpdateData();
		// Assigning onClick replaces any earlier handler, so calling SetCampaign again does not
		// stack starts.
		UIEventListener.Get(base.gameObject).onClick = delegate(GameObject a)
		{
			Session.StartSingleplayerWithCampaign(campaign);
		};
	}

	public void UpdateData()
	{
		this.playerName.text = Localization.Localize(CampaignSetup.Campaigns[this.campaign].InitialHumanPlayer.HeroMonster.ToString());
		// A campaign with no gold entry yet shows 0 instead of failing the lookup.
		if (this.progress.Gold.ContainsKey(this.campaign))
		{
			this.gold.text = "[gold] " + this.progress.Gold[this.campaign].GetValue();
		}
		else
		{
			this.gold.text = "[gold] 0";
		}
		this.star.text = this.progress.GetTotalStarsEarnedAndBought(this.campaign) + " / " + this.progress.GetTotalStars(this.campaign) + " [star]";
		this.playerPic.spriteName = CampaignSetup.Campaigns[this.campaign].InitialHumanPlayer.HeroMonster + "-hero-face";
		pint heroLevel = 0;
		// Without a hero level entry, the bar shows an empty state with all values at zero.
		if (this.progress.HeroLevel.TryGetValue(CampaignSetup.Campaigns[this.campaign].InitialHumanPlayer.HeroMonster, out heroLevel))
		{
			this.UpdateExpData((float)((int)this.progress.Experience[CampaignSetup.Campaigns[this.campaign].InitialHumanPlayer.HeroMonster]), (float)ExpSetup.ExpForLevel.GetIntValue((int)heroLevel, DifficultyLevel.None), (float)ExpSetup.ExpForLevel.GetIntValue((int)heroLevel + 1, DifficultyLevel.None), (int)heroLevel, (int)this.progress.SkillPoints[CampaignSetup.Campaigns[this.campaign].InitialHumanPlayer.HeroMonster]);
		}
		else
		{
			this.UpdateExpData(0f, 0f, 0f, 0, 0);
		}
	}

	public void UpdateExpData(float exp, float start, float end, int heroLevel, int skillPoints)
	{
		// Clamping start to exp keeps the fill from going negative. For example, exp 150 with
		// start 100 and end 300 gives (150 - 100) / 200 = 0.25. With exp 80 and start 100, start
		// becomes 80 and the fill is 0.
		start = Mathf.Min(start, exp);
		float value = (exp - start) / (end - start);
		this.ExpSlider.value = value;
		this.Lvl.text = heroLevel.ToString();
		this.ExpCur.text = exp + "/" + end + " [AAAAAA]" + Localization.Localize("Xp") + "[-]";
		// Zero skill points leaves the label blank instead of showing "0".
		if (skillPoints > 0)
		{
			this.Skills.text = skillPoints.ToString();
		}
		else
		{
			this.Skills.text = string.Empty;
		}
	}

	public void SetPosition(int i)
	{
		// Rows are stacked 110 units apart. For example, i = 2 sits at y = -220.
		base.transform.localPosition = new Vector3(-160f, (float)(-110 * i), 0f);
	}
}
