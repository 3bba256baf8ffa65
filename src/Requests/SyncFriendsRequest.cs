/*
 * Sends a list of friend records to integration/syncFriends, keeping the caller's list; SyncFriend
 * holds each friend's uid, name, photo and last name.
 */
using System.Collections.Generic;

public class SyncFriendsRequest : Request
{
    public List<SyncFriend> friends;

    public SyncFriendsRequest(List<SyncFriend> friends)
    {
        this.friends = friends;
    }

    public override string url
    {
        get { return "integration/syncFriends"; }
    }
}

/// <summary>
/// Built either empty or from all four values at once; ToString prints each field.
/// </summary>
public class SyncFriend
{
    public string uid;
    public string name;
    public string photo;
    public string lastName;

    public SyncFriend()
    {
    }

    public SyncFriend(string uid, string name, string photo, string lastName)
    {
        this.uid = uid;
        this.name = name;
        this.photo = photo;
        this.lastName = lastName;
    }

    public override string ToString()
    {
        return string.Format("Uid: {0}, Name: {1}, Photo: {2}, LastName: {3}", uid, name, photo, lastName);
    }
}
