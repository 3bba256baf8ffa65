// Polls the lobby for the state of the game asked for with AskForGameRequest: the answer is a LobbyStatus.
class CheckGame : Request
{
    public string playerToken;

    public override string url
    {
        get { return "game/checkGame"; }
    }

    public override string ToString()
    {
        return string.Format("PlayerToken: {0}", playerToken);
    }
}
