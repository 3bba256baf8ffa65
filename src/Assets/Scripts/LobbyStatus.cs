// The lobby's answer to CheckGame: "WAITING" with the queue size until "MATCHED_READY" names the game, the host and the opponent.
public class LobbyStatus
{
    public string state;
    public string gameId;
    public bool isHost;
    public long queueSize;
    public OpponentInfoResponse opponentInfo;

    public override string ToString()
    {
        return string.Format("State: {0}, GameId: {1}, IsHost: {2}, QueueSize: {3}, Opponent: {4}", state, gameId, isHost, queueSize, opponentInfo);
    }
}
