/// <summary>
/// Carries one uid, sent to the integration/referral path.
/// </summary>
public class ReferralRequest : Request
{
    public string uid;

    public ReferralRequest(string uid)
    {
        this.uid = uid;
    }

    public override string url
    {
        get { return "integration/referral"; }
    }
}
