/// <summary>
/// Quality presets ordered from LegacyMobile 0 up to Fantastic 6.
/// </summary>
public enum Quality
{
	LegacyMobile,
	CommonMobile,
	TopMobile,
	Simple,
	Good,
	Beautiful,
	Fantastic
}
