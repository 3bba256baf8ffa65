/// <summary>
/// Tracks one multiplayer session. The game type and callback are set at construction, and the game
/// id, state, queue size, token and opponent are public fields assigned afterwards.
/// </summary>
public class MultiplayerState
{
    public MultiplayerGameType GameType;
    public readonly MultiplayerCallback multiplayerCallback;
    public string gameId;
    public GameState gameState;
    public long queueSize;
    public string playerToken;
    public FriendInfo opponentInfo;

    public MultiplayerState(MultiplayerGameType type, MultiplayerCallback multiplayerCallback)
    {
        this.GameType = type;
        this.multiplayerCallback = multiplayerCallback;
    }
}
