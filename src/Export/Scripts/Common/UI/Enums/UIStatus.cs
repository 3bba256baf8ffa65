/// <summary>
/// UI modes from Null 0 to Popup 9; Null is the default value.
/// </summary>
public enum UIStatus
{
	Null,
	Normal,
	WaitForSpellTarget,
	BuildingMode,
	UpgradeMode,
	ShowSlotsMode,
	ResearchMenu,
	ResearchSpellMenu,
	RemovedGameGui,
	Popup
}
