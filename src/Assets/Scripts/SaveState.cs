/*
 * Defines the parameterless request posted to save/info and the record describing a stored save:
 * its description, hash, creation time and format number. UnknownPaymentService decodes the
 * save-info reply into this record.
 */
using JsonFx.Json;

public class SaveInfoRequest : Request
{
    public override string url
    {
        get { return "save/info"; }
    }
}

/// <summary>
/// Info about saved progress
/// </summary>
public class SaveLogInfo
{
	public string description;
	public string saveHash;
	public long createdAt;
	public int format;

	public override string ToString()
	{
		return string.Format("Description: {0}, SaveHash: {1}, CreatedAt: {2}, Format: {3}", description, saveHash, createdAt, format);
	}
}
