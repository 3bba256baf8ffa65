/// <summary>
/// Two-valued choice between _2D (0, the default) and _3D (1).
/// </summary>
public enum GameDimenstion
{
	_2D,
	_3D
}
