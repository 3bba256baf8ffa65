/// <summary>
/// Holds starting data; Clone sets up a new SessionPlayer for the campaign first, then merges this
/// object into it.
/// </summary>
public class InitialProgress
{
	public Race Race;

	public MonsterKind HeroMonster;

	public SessionProgress SessionProgress = new SessionProgress();

	public SessionPlayer Clone(Campaign campaign)
	{
		SessionPlayer sessionPlayer = new SessionPlayer();
		sessionPlayer.SetupForCampaign(campaign);
		sessionPlayer.Merge(this);
		return sessionPlayer;
	}
}
