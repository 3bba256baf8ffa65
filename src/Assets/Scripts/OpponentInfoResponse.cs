// The opponent the lobby matched (LobbyStatus.opponentInfo), shown through FriendInfo.
public class OpponentInfoResponse
{
    public string name;
    public string photo;
    public int rating = 1200;

    public override string ToString()
    {
        return string.Format("Name: {0}, Photo: {1}, Rating: {2}", name, photo, rating);
    }
}
