/// <summary>
/// Sends the player's own name, photo, gender, age and language to the integration/syncMyInfo path.
/// </summary>
public class SyncMyInfoRequest : Request
{
    public string name;
    public string photo;
    public string gender;
    public int age;
    public string lang;

    public SyncMyInfoRequest(string name, string photo, string gender, int age, string lang)
    {
        this.name = name;
        this.photo = photo;
        this.gender = gender;
        this.age = age;
        this.lang = lang;
    }

    public override string url
    {
        get { return "integration/syncMyInfo"; }
    }
}
