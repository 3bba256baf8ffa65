// Utils: the players' profiles (apart, as they need the session's classes).
public static partial class Utils
{
	// The local player's profile (the session's when no level runs).
	public static SessionPlayer GetPlayer()
	{
		if (The.Players != null && The.Players.Local != null && The.Players.Local.sessionPlayer != null)
			return The.Players.Local.sessionPlayer;
		return Session.sessionPlayer;
	}

	public static SessionPlayer GetEnemyPlayer()
	{
		if (The.Players == null || The.Players.Local == null || The.Players.Local.Enemy == null)
			return null;
		return The.Players.Local.Enemy.sessionPlayer;
	}
}
