/// <summary>
/// Artifact slots from None 0 to Other 6; _LastDoNotUse is 7.
/// </summary>
public enum ArtifactSlot
{
	None,
	Head,
	Body,
	Legs,
	Weapon,
	Hand,
	Other,
	_LastDoNotUse
}
