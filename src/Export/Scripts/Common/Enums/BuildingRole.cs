/// <summary>
/// Building roles from None 0 to RallyPoint 5; Unknown shares None's zero.
/// </summary>
public enum BuildingRole
{
	None,
	Main,
	WoodGenerator,
	CrystalGenerator,
	DefenseTower,
	RallyPoint,
	Unknown = None
}
