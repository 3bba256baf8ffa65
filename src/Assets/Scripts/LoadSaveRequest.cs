/// <summary>
/// Parameterless request whose only content is the save/load endpoint path.
/// </summary>
class LoadSaveRequest : Request
{
    public override string url
    {
        get { return "save/load"; }
    }
}
