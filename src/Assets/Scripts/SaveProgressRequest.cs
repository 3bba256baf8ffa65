/// <summary>
/// Request posted to save, carrying the serialized data, a description, two save hashes and a
/// format number.
/// </summary>
class SaveProgressRequest : Request
{
	public string data;
	public string desc;
	public string currentSaveHash;
	public string lastSaveHash;
    public int format;

    public override string url
    {
        get { return "save"; }
    }
}
