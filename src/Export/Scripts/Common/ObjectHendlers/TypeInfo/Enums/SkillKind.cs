/// <summary>
/// Skill kinds: None 0, then MaxHp 1 through Learner 14 in order.
/// </summary>
public enum SkillKind
{
	None,
	MaxHp,
	AutoHealSpeed,
	EnergyRegenSpeed,
	MaxEnergy,
	Armor,
	Speed,
	Vision,
	Luck,
	Wisdom,
	ReloadSpeed,
	ShotPerMinute,
	MaxBullets,
	UpgradeChance,
	Learner
}
