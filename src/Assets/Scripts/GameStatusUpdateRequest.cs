/// <summary>
/// Reports a game's result, using a URL built from gameId and urlStatus. The constructor replaces
/// the default COMPLETE status with the given one.
/// </summary>
class GameStatusUpdateRequest : Request
{
    public string gameId;
    public string status = "COMPLETE";
    public bool isWinner;
    private string urlStatus;

    public GameStatusUpdateRequest(string gameId, bool isWinner, string status, string urlStatus)
    {
        this.gameId = gameId;
        this.isWinner = isWinner;
        this.status = status;
        this.urlStatus = urlStatus;
    }

    public override string url
    {
        get { return "game/game/" + gameId + "/" + urlStatus; }
    }
}
