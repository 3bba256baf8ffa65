/*
 * A request with no fields, sent to wealth/info on the payments server.
 */
using UnityEngine;

public class GetWealthRequest : Request
{
    public override string url
    {
        get { return "wealth/info"; }
    }
}
