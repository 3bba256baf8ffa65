/*
 * Serializable record holding one friend's uid, name and photo URL.
 */
using System;

[Serializable]
public class SyncFriendsResponse
{
    public string uid;
    public string name;
    public string photo;
}
