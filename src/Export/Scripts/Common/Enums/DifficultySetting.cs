/// <summary>
/// Names of difficulty-dependent settings, numbered zero to three in order.
/// </summary>
public enum DifficultySetting
{
	FirstWaveDelay,
	DelayBetweenWaves,
	InitialResources,
	HeroDefaultSpellDelay
}
