/// <summary>
/// Exposes Campaign.None as the constant GameCampaign.None.
/// </summary>
public static class GameCampaign
{
    public const Campaign None = Campaign.None;
}
