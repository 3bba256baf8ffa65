/// <summary>
/// Node kinds: Waypoint is 0 and the default, Camera 1, Other 2.
/// </summary>
public enum NodeKind
{
	Waypoint,
	Camera,
	Other
}
