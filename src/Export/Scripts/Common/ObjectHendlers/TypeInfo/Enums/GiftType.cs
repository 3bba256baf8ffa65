/// <summary>
/// A single gift type, LIFE, which is zero and the default value.
/// </summary>
public enum GiftType
{
	LIFE
}
