/// <summary>
/// Player control kinds: None 0, Human 1, Computer 2, Network 3.
/// </summary>
public enum PlayerControl
{
	None,
	Human,
	Computer,
	Network
}
