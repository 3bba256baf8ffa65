/// <summary>
/// Range kinds: Border is 0 and the default value, Center is 1.
/// </summary>
public enum RangeKind
{
	Border,
	Center
}
