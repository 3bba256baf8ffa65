/// <summary>
/// Reports a reached level with source and data strings, sent to the integration/shareLevel path.
/// </summary>
public class ShareLevelRequest : Request
{
    public int level;
    public string source;
    public string data;

    public ShareLevelRequest(int level, string source, string data)
    {
        this.level = level;
        this.source = source;
        this.data = data;
    }

    public override string url
    {
        get { return "integration/shareLevel"; }
    }
}
