/// <summary>
/// Direction along a graph: Left is 0 and the default, Right is 1.
/// </summary>
public enum GraphDirection
{
	Left,
	Right
}
