/// <summary>
/// Random value kinds: None 0, Integer 1, Float 2, Weight 3.
/// </summary>
public enum RandomType
{
	None,
	Integer,
	Float,
	Weight
}
