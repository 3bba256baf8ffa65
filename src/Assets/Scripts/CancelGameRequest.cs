// Leaves the lobby queue entered with AskForGameRequest.
class CancelGameRequest : Request
{
    public string playerToken;

    public CancelGameRequest(string playerToken)
    {
        this.playerToken = playerToken;
    }

    public override string url
    {
        get { return "game/cancelGame"; }
    }
}
