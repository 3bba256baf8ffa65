/*
 * Holds the uid list parsed from the friends.getAppUsers reply in SyncMyFriends.
 */
using System.Collections.Generic;

public class OkFriendsResponse
{
	public List<string> uids;
}
