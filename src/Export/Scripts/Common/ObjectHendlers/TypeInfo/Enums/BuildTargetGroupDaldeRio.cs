/// <summary>
/// Build target groups with explicit gaps, so the values 8, 10 and 13 are unused.
/// </summary>
public enum BuildTargetGroupDaldeRio
{
	Unknown,
	Standalone,
	WebPlayer,
	Wii,
	iPhone,
	PS3,
	XBOX360,
	Android,
	GLESEmu = 9,
	NaCl = 11,
	FlashPlayer,
	Metro = 14,
	WP8,
	BB10,
	Tizen
}
