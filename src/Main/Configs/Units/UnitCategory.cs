using System;

/**
 * Категории юнитов/зданий
 */
[Flags]
public enum UnitCategory
{
	/// <summary>
	/// Each single category is its own bit, and a unit may carry several.
	/// </summary>
	None = 0x0,
	Ground = 0x1,
	/** Летающий юнит. @see UnitType.Flying */
	Flying = 0x2,
	Biological = 0x4,
	Mechanical = 0x8,
	Average = 0x10,
	Massive = 0x20,
	Invul = 0x40,
	Armored = 0x80,
	Wooden = 0x100,
	Hero = 0x200,
	/**
	 * Юнит - здание
	 * @see UnitType.Building
	 */
	Building = 0x400,
	MainBuilding = 0x800,
	/// <summary>
	/// 0x401 is Building plus Ground (0x1).
	/// </summary>
	HumanBuilding = 0x401,
	/// <summary>
	/// 0xFFF covers all twelve single flags, from 0x1 to 0x800.
	/// </summary>
	All = 0xFFF
}
