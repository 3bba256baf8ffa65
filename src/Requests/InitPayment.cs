/// <summary>
/// Payment request naming item type and source, with the language current at construction, sent to
/// the payment path.
/// </summary>
public class InitPayment : Request
{
    public string type;
    public string source;
    public string lang;

    public InitPayment(string source)
    {
        this.source = source;
        this.lang = Localization.instance.currentLanguage;
    }

    public override string url
    {
        get { return "payment"; }
    }
}
