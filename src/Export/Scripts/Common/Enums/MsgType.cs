/// <summary>
/// Message types start at Msg 1, so a zero value matches no member.
/// </summary>
public enum MsgType
{
	Msg = 1,
	Join,
	MGame,
	GArt,
	LWin,
	CDone,
	UUnlock,
	SUnlock,
	BUnlock
}
