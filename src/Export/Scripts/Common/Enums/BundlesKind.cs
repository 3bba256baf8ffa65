/// <summary>
/// Two-state switch: BundlesEnabled is 0 and the default, BundlesDisabled is 1.
/// </summary>
public enum BundlesKind
{
	BundlesEnabled,
	BundlesDisabled
}
