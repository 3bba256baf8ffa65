/// <summary>
/// Carries source and data strings for an unlock, sent to integration/unlock.
/// </summary>
public class ShareUnlockRequest : Request
{
    public string source;
    public string data;

    public ShareUnlockRequest(string source, string data)
    {
        this.source = source;
        this.data = data;
    }

    public override string url
    {
        get { return "integration/unlock"; }
    }
}
