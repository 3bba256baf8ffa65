/*
 * Sends a list of uids to integration/isFriendsRegistered, keeping the caller's list itself rather
 * than a copy.
 */
using System.Collections.Generic;

public class IsFriendsRegisteredRequest : Request
{
    public List<string> uids;

    public IsFriendsRegisteredRequest(List<string> uids)
    {
        this.uids = uids;
    }

    public override string url
    {
        get { return "integration/isFriendsRegistered"; }
    }
}
