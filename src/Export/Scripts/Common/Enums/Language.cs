/// <summary>
/// Language choices: None 0, All 1, then four languages valued 2 to 5.
/// </summary>
public enum Language
{
	None,
	All,
	English,
	Russian,
	Chinese,
	Latvian
}
