/// <summary>
/// Building types numbered in blocks of hundreds, e.g. HumanMain 100, Lumbermill 101; Unknown
/// equals None (0).
/// </summary>
public enum BuildingKind
{
	None,
	HumanMain = 100,
	Lumbermill,
	CrystalMine,
	Boiler,
	Bastion = 104,
	NatureMain = 200,
	BloomingWood,
	CrystalTemple,
	PredatorFlower,
	ElfCamp = 204,
	InvadersMain = 300,
	WoodPowerStation,
	PrismaticEnergiser,
	PrismaticTower,
	WarpGate,
	Cage = 500,
	Unknown = None
}
