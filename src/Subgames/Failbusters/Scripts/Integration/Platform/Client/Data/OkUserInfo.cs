/// <summary>
/// Plain record that GetOkUserInfos fills from each users.getInfo entry; age stays 0 when the entry
/// has none.
/// </summary>
public class OkUserInfo
{
	public string uid;

	public string first_name;

	public string last_name;

	public string pic_5;

	public string sex;

	public int age;
}
