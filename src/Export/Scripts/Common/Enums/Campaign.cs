public enum Campaign
{
	None,
	HumanCampaign,
	NatureCampaign,
	AliensCampaign,
	DemoCampaign
}
