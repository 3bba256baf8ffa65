/// <summary>
/// A request with no fields of its own, sent to integration/isFriendsOnline.
/// </summary>
public class IsFriendsOnlineRequest : Request
{
    public override string url
    {
        get { return "integration/isFriendsOnline"; }
    }
}
