/// <summary>
/// Message severities ordered from Debug 1 to Fatal 4; None is 0.
/// </summary>
public enum ErrorKind
{
	None,
	Debug,
	Warning,
	Error,
	Fatal
}
