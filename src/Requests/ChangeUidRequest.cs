/// <summary>
/// Carries a uid and a data string, sent to the account/changeUid path.
/// </summary>
public class ChangeUidRequest : Request
{
    public string uid;
    public string data;

    public ChangeUidRequest(string uid, string data)
    {
        this.uid = uid;
        this.data = data;
    }

    public override string url
    {
        get { return "account/changeUid"; }
    }
}
