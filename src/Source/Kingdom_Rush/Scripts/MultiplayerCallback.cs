/// <summary>
/// Abstract hooks that a multiplayer script implements for server registration, client
/// registration, cancellation and game end.
/// </summary>
public abstract class MultiplayerCallback : Script
{
    public abstract void OnRegisterGameServerMode(string gameId);

    public abstract void OnRegisterConnectedClientMode(string gameId);

    public abstract void OnMultiplayerCancel();

    public abstract void OnMultiplayerEnded();
}
