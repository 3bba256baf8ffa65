// The names of the game's scenes.
public static class SceneManager
{
	public const string Loader = "Loader";
	public const string Loading = "Loading";
	public const string MainMenu = "MainMenu";
}
