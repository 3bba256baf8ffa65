/// <summary>
/// Message display kinds: Centred 0 (the default), SubCentred 1, Tool 2.
/// </summary>
public enum MessageKind
{
	Centred,
	SubCentred,
	Tool
}
