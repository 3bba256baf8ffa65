/// <summary>
/// Holds two display strings for a save: its date-time text and its device.
/// </summary>
public class SaveNiceDescription
{
	public string DateTime;

	public string Device;
}
