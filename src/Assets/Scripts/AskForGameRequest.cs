// Asks the lobby for a multiplayer game: the answer is a PlayerToken to poll with CheckGame.
class AskForGameRequest : Request
{
    public string gameType;
    public string email;
    public string ip;
    public int protocolVersion;

    public AskForGameRequest(string gameType, string email, string ip, int protocolVersion)
    {
        this.gameType = gameType;
        this.email = email;
        this.ip = ip;
        this.protocolVersion = protocolVersion;
    }

    public override string url
    {
        get { return "game/askForGame"; }
    }

    public override string ToString()
    {
        return string.Format("GameType: {0}, Email: {1}, IP: {2}, Protocol: {3}", gameType, email, ip, protocolVersion);
    }
}
