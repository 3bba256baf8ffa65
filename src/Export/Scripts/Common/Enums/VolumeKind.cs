/// <summary>
/// Volume kinds: _3D 0, _2DTwoSided 1, _2DOneSided 2.
/// </summary>
public enum VolumeKind
{
	_3D,
	_2DTwoSided,
	_2DOneSided
}
