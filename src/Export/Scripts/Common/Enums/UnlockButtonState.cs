/// <summary>
/// Unlock button states numbered None 0 through UnlockNoMoney 7 in order.
/// </summary>
public enum UnlockButtonState
{
	None,
	LockedReqsAll,
	LockedReqs,
	Unlock,
	Upgrade,
	MaxLevel,
	UpgradeNoMoney,
	UnlockNoMoney
}
