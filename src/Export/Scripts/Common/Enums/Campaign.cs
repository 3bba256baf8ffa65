/// <summary>
/// Campaign identifiers numbered from zero, None first, in declared order.
/// </summary>
public enum Campaign
{
	None,
	HumanCampaign,
	NatureCampaign,
	AliensCampaign,
	DemoCampaign,
	Tutorial, Human, HumanComputer, Nature, Evil, TraderCampaign1, TraderCampaign2, PlayerCampaign3
}
