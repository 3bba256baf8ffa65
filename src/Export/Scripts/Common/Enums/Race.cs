/// <summary>
/// Races numbered None 0 through Effects 5 in declared order.
/// </summary>
public enum Race
{
	None,
	Human,
	Nature,
	Aliens,
	Neutral,
	Effects
}
