/*
 * Reply shapes for a success flag and for a list of registered uids.
 */
using System;
using System.Collections.Generic;

public class ChangeUidResponse
{
    public bool success;
}

[Serializable]
public class IsFriendsRegisteredResponse
{
    public List<string> uids;
}
