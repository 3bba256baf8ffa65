/// <summary>
/// Holds the player's profile fields as returned by the server, next to the parameterless request
/// posted to account/playerInfo. ToString prints each field on its own line for logging.
/// </summary>
public class PlayerInfoResponse
{
    public long rating;
    public long leagueId;
    public int division;
    public string nick;
    public string photo;

    public override string ToString()
    {
        return "Player info response:\nNick: " + nick + "\nRating: " + rating + "\nPhoto: " + photo + "\nLeague: " + leagueId + "\nDivision: " + division + " ";
    }
}

class PlayerInfoRequest : Request
{
    public override string url
    {
        get { return "account/playerInfo"; }
    }
}
