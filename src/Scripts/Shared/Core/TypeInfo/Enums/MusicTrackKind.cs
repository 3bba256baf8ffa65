/// <summary>
/// Music track kinds numbered None 0 through Starring 13 in declared order.
/// </summary>
public enum MusicTrackKind
{
	None,
	Human,
	Nature,
	Aliens,
	Winner,
	Loser,
	UpgradeScreen,
	HumanSmallest,
	HumanMedium,
	Initial,
	LevelUp,
	Human2,
	Versus,
	Starring
}
