/// <summary>
/// Campaign groups: None 0 (the default), SteamDefense 1, Demo 2.
/// </summary>
public enum CampaignGroup
{
	None,
	SteamDefense,
	Demo
}
