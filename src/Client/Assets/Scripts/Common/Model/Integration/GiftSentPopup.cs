/// <summary>
/// Declares no members of its own, so it behaves exactly as IngamePopup does.
/// </summary>
public class GiftSentPopup : IngamePopup
{
}
